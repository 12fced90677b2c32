/*
 * Root written as <smil>; its head and body exist from construction, the body being a plain base
 * container written as <body>.
 */
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil
{
    [XmlRootAttribute("smil")]
    public class SmilData
    {
        [XmlElement("head")]
        public Smil_Header Header = new Smil_Header();

        [XmlElement("body")]
        public Smil_TimeContainer_Base Body = new Smil_TimeContainer_Base();
    }
}
