using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    //Specifies the type of transition effect to apply when rendering media objects at the beginning or end of the active duration.
    public enum Smil_TransitionType
    {
        /// <summary>
        /// Fade is the default value; the XmlEnum names are the SMIL type spellings.
        /// </summary>
        [XmlEnum("fade")]
        Fade,
        [XmlEnum("barWipe")]
        BarWipe
    }

}
