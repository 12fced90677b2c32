/*
 * Describes SMIL media objects for XmlSerializer. Base properties map to attributes and to param
 * child elements, and subclasses add fit, transition or ref attributes. Values with no plain text
 * form, the duration and the fit, sit in ignored properties. String proxies write them, and their
 * getters return null when unset, which XmlSerializer leaves out.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;

namespace ZennoLix.Sign.Translator.Smil.Element.MediaElement
{
    /// <summary>
    /// Base of every SMIL media object. The subclass picks the element name in the parent time
    /// container (img, video, audio, ref, ...); unset values are left out of the XML.
    /// </summary>
    public class Smil_Media_Base
    {
        /// <summary>
        /// Holds the parameters in the order added; they are written through the Parameters array.
        /// </summary>
        private List<Smil_Parameter> m_params = new List<Smil_Parameter>();

        [XmlAttribute("xml:id")]
        public string ID { get; set; }
        [XmlAttribute("region")]
        public string Region { get; set; }
        [XmlAttribute("src")]
        public string Source { get; set; }
        [XmlIgnore]
        public Smil_Attr_Duration Duration { get; set; }
        /// <summary>
        /// The proxy needs a setter because XmlSerializer writes only public read-write properties.
        /// The empty setter means XML read back loses the duration.
        /// </summary>
        [XmlAttribute("dur")]
        public string DurationText
        {
            get
            {
                // Compared as object, so the overloaded == is not called. No duration gives null
                // and no dur attribute.
                if ((object)Duration == null) return null;
                return Duration.ToString();
            }
            set { }
        }
        /// <summary>SMIL State condition (expr) under which the element plays.</summary>
        [XmlAttribute("expr")]
        public string Condition { get; set; }

        /// <summary>
        /// Each item is written as its own param element with no wrapper. The getter returns a
        /// fresh array, so changing it leaves the list as it was; use Add instead.
        /// </summary>
        [XmlElement("param", typeof(Smil_Parameter))]
        public Smil_Parameter[] Parameters
        {
            get { return m_params.ToArray(); }
            set { }
        }

        public void Add(Smil_Parameter parameter)
        {
            m_params.Add(parameter);
        }
    }

    public class Smil_Media_Image : Smil_Media_Base
    {
        [XmlIgnore]
        public Smil_FitType Fit { get; set; }
        [XmlAttribute("fit")]
        public string FitText
        {
            // Fit None maps to null, so no fit attribute is written.
            get { return Smil_Media_Fit.ToText(Fit); }
            set { }
        }
        /// <summary>xml:id of a transition in the head.</summary>
        [XmlAttribute("transIn")]
        public string TransitionInId { get; set; }
        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the property name. Returning false also drops
        /// an empty id, which would otherwise be written as transIn="".
        /// </summary>
        public bool ShouldSerializeTransitionInId()
        {
            return !string.IsNullOrEmpty(TransitionInId);
        }
    }

    public class Smil_Media_Video : Smil_Media_Base
    {
        [XmlIgnore]
        public Smil_FitType Fit { get; set; }
        [XmlAttribute("fit")]
        public string FitText
        {
            get { return Smil_Media_Fit.ToText(Fit); }
            set { }
        }
    }

    public class Smil_Media_Audio : Smil_Media_Base
    {
    }

    public class Smil_Media_Ref : Smil_Media_Base
    {
        [XmlAttribute("systemComponent")]
        public string SystemComponent { get; set; }
        [XmlAttribute("type")]
        public string MediaType { get; set; }
    }

    public class Smil_Media_Text : Smil_Media_Base
    {
    }

    public class Smil_Media_TextStream : Smil_Media_Base
    {
    }

    public class Smil_Media_Animation : Smil_Media_Base
    {
    }

    internal static class Smil_Media_Fit
    {
        /// <summary>The SMIL spelling of a fit value; None leaves the attribute out.</summary>
        internal static string ToText(Smil_FitType fit)
        {
            switch (fit)
            {
                case Smil_FitType.Fill: return "fill";
                case Smil_FitType.Hidden: return "hidden";
                case Smil_FitType.Meet: return "meet";
                case Smil_FitType.MeetBest: return "meetBest";
                case Smil_FitType.Scroll: return "scroll";
                case Smil_FitType.Slice: return "slice";
                // Covers None and any value not listed above.
                default: return null;
            }
        }
    }
}
