using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    //Specifies the direction of a transition effect (forward (default) or reverse)
    public enum Smil_TransitionDirection
    {
        /// <summary>
        /// Forward is the default value.
        /// </summary>
        [XmlEnum("forward")]
        Forward,
        [XmlEnum("reverse")]
        Reverse
    }
}
