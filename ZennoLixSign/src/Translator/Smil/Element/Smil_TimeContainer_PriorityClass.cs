/*
 * Models a priorityClass time container with higher, lower and peer rules as attributes and the
 * child containers and media it inherits from the base.
 */
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_TimeContainer_PriorityClass : Smil_TimeContainer_Base
    {
        [XmlAttribute("higher")]
        public Smil_PriorityHigherType Higher { get; set; }
        [XmlAttribute("lower")]
        public Smil_PriorityLowerType Lower { get; set; }
        [XmlAttribute("peer")]
        public Smil_PriorityPeerType Peer { get; set; }

        internal Smil_TimeContainer_PriorityClass()
        { }

        /// <summary>
        /// Peer stays at its enum default, which is still written because enum attributes are value
        /// types.
        /// </summary>
        internal Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType higher, Smil_PriorityLowerType lower)
        {
            Higher = higher;
            Lower = lower;
        }

        internal Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType higher, Smil_PriorityLowerType lower, Smil_PriorityPeerType peer)
        {
            Higher = higher;
            Lower = lower;
            Peer = peer;
        }

        /// <summary>
        /// Returns higher="stop" holding one seq with an indefinite duration that begins at 0;
        /// Lower and Peer keep their enum defaults and are written as such.
        /// </summary>
        public static Smil_TimeContainer_PriorityClass CreateDefaultPriorityInExclElement()
        {
            Smil_TimeContainer_PriorityClass p = new Smil_TimeContainer_PriorityClass() { Higher = Smil_PriorityHigherType.Stop };
            Smil_TimeContainer_Base s = new Smil_TimeContainer_Seq() { Duration = Smil_DurationType.Indefinite };
            s.Begin.Add(0);
            p.Add(s);
            return p;
        }
    }
}
