/*
 * Serializes a metadata element with an id attribute and, when X_RS232 is set, an x-rs232 child
 * built from Smil_RS232.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Metadata
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        internal Smil_Metadata()
        { }

        internal Smil_Metadata(string id)
        {
            Id = id;
        }

        // <Metadata> <x-rs232>....</x-rs232> </Metadata>
         [XmlElement("x-rs232", typeof(Smil_RS232))]
         public Smil_RS232 X_RS232 { get; set; }
    }
}
