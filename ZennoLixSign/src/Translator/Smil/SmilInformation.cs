/*
 * Builds the fixed skeleton of a SMIL playlist and hands out its branches for callers to fill. The
 * constructor puts a par root under the body and adds, in this order, an excl root, an LED
 * playlist par, a repeating par holding a seq with Duration 300 and a prefetch seq, a GPIO par, an
 * audience excl and a light-off seq. MediaID and MediaUsageID are derived from MediaCount, which
 * callers advance themselves.
 */
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Smil
{
    public class SmilInformation
    {
        // parent container of default parameters
        private SmilData m_smil_root = new SmilData();
        public SmilData Root { get { return m_smil_root; } }

        // parent container of Main list and led list
        private Smil_TimeContainer_Base m_par_root = new Smil_TimeContainer_Par();
        public Smil_TimeContainer_Base ParRoot { get { return m_par_root; } }

        // parent container of video which can be replaced by stream
        private Smil_TimeContainer_Base m_excl_root = new Smil_TimeContainer_Excl();
        public Smil_TimeContainer_Base ExclRoot { get { return m_excl_root; } }

        private Smil_TimeContainer_Base m_prefetch_files;
        public Smil_TimeContainer_Base Prefetch { get { return m_prefetch_files; } }

        private Smil_TimeContainer_Base m_definition_gpio;
        public Smil_TimeContainer_Base Definition_GPIO { get { return m_definition_gpio; } }

        private Smil_TimeContainer_Base m_definition_audience;
        public Smil_TimeContainer_Base Definition_Audience { get { return m_definition_audience; } }

        private Smil_TimeContainer_Base m_trigger_lightoff;
        public Smil_TimeContainer_Base Trigger_LightOff { get { return m_trigger_lightoff; } }

        private Smil_TimeContainer_Base m_led_playlist;
        public Smil_TimeContainer_Base LED_Playlist { get { return m_led_playlist; } }

        private int _mediaCount = 0;

        public int MediaCount
        {
            get { return _mediaCount; }
            set { _mediaCount = value; }
        }

        public string MediaID
        {
            // Pads the count to at least three digits: 7 gives "__url007", 1234 gives "__url1234".
            get { return "__url" + _mediaCount.ToString("000"); }
        }

        public string MediaUsageID
        {
            // Wraps MediaID in braces, e.g. "{__url007}"; nothing here increments MediaCount, so
            // repeated reads return the same id.
            get { return "{" + MediaID + "}"; }
        }

        public SmilInformation()
        {
            // The body's first time child is the par root, so every branch below is nested inside
            // it.
            m_smil_root.Body.Add(this.m_par_root);

            // The excl root starts at 0, repeats indefinitely and becomes the par root's first
            // child.
            m_excl_root.Begin.Add(0);
            m_excl_root.RepeatCount = Smil_RepeatCountType.Indefinite;
            m_par_root.Add(m_excl_root);

            Smil_TimeContainer_Base m_subLedRoot = new Smil_TimeContainer_Par() { RepeatCount = Smil_RepeatCountType.Indefinite };
            // The value 300 reaches the typed duration through an implicit conversion from int and
            // is written as dur on this seq.
            Smil_TimeContainer_Base m_duration_keeper = new Smil_TimeContainer_Seq() { Duration = 300 };
            m_duration_keeper.Begin.Add(0);

            m_prefetch_files = new Smil_TimeContainer_Seq();
            m_prefetch_files.Begin.Add(0);

            // The keeper seq and the prefetch seq both begin at 0 inside the indefinitely
            // repeating par.
            m_subLedRoot.Add(m_duration_keeper);
            m_subLedRoot.Add(m_prefetch_files);

            m_definition_gpio = new Smil_TimeContainer_Par() { Duration = Smil_DurationType.Indefinite };

            m_definition_audience = new Smil_TimeContainer_Excl() { RepeatCount = Smil_RepeatCountType.Indefinite, Restart = Smil_RestartType.WhenNotActive };

            m_trigger_lightoff = new Smil_TimeContainer_Seq();

            m_led_playlist = new Smil_TimeContainer_Par();

            // Add order fixes the serialized order of these par-root children.
            m_par_root.Add(m_led_playlist);
            m_par_root.Add(m_subLedRoot);
            m_par_root.Add(m_definition_gpio);
            m_par_root.Add(m_definition_audience);
            m_par_root.Add(m_trigger_lightoff);
        }
    }
}
