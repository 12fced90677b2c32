using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    //Specifies the variant of the transition type of a transition effect.
    public enum Smil_TransitionSubType
    {
        /// <summary>
        /// Each subtype pairs only with the transition type given in its trailing comment.
        /// </summary>
        [XmlEnum("crossfade")]
        Crossfade,//for fade
        [XmlEnum("leftToRight")]
        LeftToRight,//for barwipe
        [XmlEnum("topToBottom")]
        TopToBottom,//for barwipe
        /// <summary>
        /// FadeFromColor has no trailing comment naming a transition type.
        /// </summary>
        [XmlEnum("fadeFromColor")]
        FadeFromColor
    }
}
