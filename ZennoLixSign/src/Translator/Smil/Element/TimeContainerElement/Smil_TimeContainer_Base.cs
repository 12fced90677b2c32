/*
 * Base for SMIL time containers: holds child containers and media in two lists and exposes
 * duration, repeat, begin, end and restart as attribute text. The serializer picks each child's
 * element name from its runtime type using the XmlElement lists, so nesting seq, par, excl and
 * priorityClass builds the timing tree. Begin and End are created with the object and have no
 * setter; callers add values to them, as SmilInformation does with Begin.Add(0).
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    public class Smil_TimeContainer_Base
    {
        /// <summary>
        /// Time children and media are kept apart, so the output lists the time containers as one
        /// group and the media as another, whatever order Add was called in.
        /// </summary>
        private List<Smil_TimeContainer_Base> m_timeItems = new List<Smil_TimeContainer_Base>();
        private List<Smil_Media_Base> m_mediaItems = new List<Smil_Media_Base>();

        public void Add(Smil_TimeContainer_Base element)
        {
            this.m_timeItems.Add(element);
        }

        public void Add(Smil_Media_Base element)
        {
            this.m_mediaItems.Add(element);
        }

        /// <summary>
        /// A child whose type is not listed, such as a plain Smil_TimeContainer_Base, cannot be
        /// serialized here; a Smil_TimeContainer_Seq, for example, is written as &lt;seq&gt;.
        /// </summary>
        [XmlElement("priorityClass", typeof(Smil_TimeContainer_PriorityClass))]
        [XmlElement("seq", typeof(Smil_TimeContainer_Seq))]
        [XmlElement("par", typeof(Smil_TimeContainer_Par))]
        [XmlElement("excl", typeof(Smil_TimeContainer_Excl))]
        public Smil_TimeContainer_Base[] TimeItems
        {
            get { return m_timeItems.ToArray(); }
            set { }
        }

        [XmlElement("audio", typeof(Smil_Media_Audio))]
        [XmlElement("text", typeof(Smil_Media_Text))]
        [XmlElement("ref", typeof(Smil_Media_Ref))]
        [XmlElement("textstream", typeof(Smil_Media_TextStream))]
        [XmlElement("video", typeof(Smil_Media_Video))]
        [XmlElement("img", typeof(Smil_Media_Image))]
        [XmlElement("prefetch", typeof(Smil_Prefetch))]
        [XmlElement("animation", typeof(Smil_Media_Animation))]
        public Smil_Media_Base[] Medias
        {
            get { return m_mediaItems.ToArray(); }
            set { }
        }

        [XmlIgnore]
        public Smil_Attr_Duration Duration { get; set; }
        [XmlIgnore]
        public Smil_Attr_RepeatCount RepeatCount { get; set; }
        [XmlIgnore]
        public Smil_Attr_Timing Begin
        {
            get { return m_Begin; }
        }
        [XmlIgnore]
        public Smil_Attr_Timing End
        {
            get { return m_End; }
        }
        [XmlIgnore]
        public Smil_RestartType Restart { get; set; }
        [XmlAttribute("xml:id")]
        public string Id { get; set; }
        [XmlAttribute("dur")]
        public string DurationText
        {
            get
            {
                // The cast to object makes this a reference check, so any == operator on the
                // duration type is bypassed; a null Duration leaves dur out.
                if ((object)Duration == null) return null;
                return Duration.ToString();
            }
            set { }
        }
        [XmlAttribute("begin")]
        public string BeginText
        {
            get { return m_Begin.ToString(); }
            set { }
        }
        [XmlAttribute("end")]
        public string EndText
        {
            get { return m_End.ToString(); }
            set { }
        }
        [XmlAttribute("repeatCount")]
        public string RepeatCountText
        {
            get
            {
                if (RepeatCount == null) return null;
                return RepeatCount.ToString();
            }
            set { }
        }
        [XmlAttribute("restart")]
        public string RestartText
        {
            get
            {
                // Enum values other than the three listed return null, so no restart attribute is
                // written.
                switch (Restart)
                {
                    case Smil_RestartType.Always:
                        return "always";
                    case Smil_RestartType.Never:
                        return "never";
                    case Smil_RestartType.WhenNotActive:
                        return "whenNotActive";
                    default:
                        return null;
                }
            }
            set
            { }
        }

        /// <summary>
        /// Assigned only here, so Begin, End, BeginText and EndText never see a null reference.
        /// </summary>
        private Smil_Attr_Timing m_Begin = new Smil_Attr_Timing();
        private Smil_Attr_Timing m_End = new Smil_Attr_Timing();
    }
}
