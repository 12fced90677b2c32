/*
 * Builds meta entries for the SMIL head: a refresh entry holding a duration, and two renderer
 * entries that differ only in their fixed content value. Name or HttpEquiv left unset stays null,
 * and XmlSerializer leaves null string attributes out of the XML.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Meta
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("http-equiv")]
        public string HttpEquiv { get; set; }
        [XmlAttribute("content")]
        public string Content { get; set; }

        public static Smil_Meta CreateRefreshMeta(int duration)
        {
            // Invariant culture keeps the number free of locale formatting, e.g. 600 becomes
            // "600".
            return new Smil_Meta() { HttpEquiv = "refresh", Content = duration.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        public static Smil_Meta CreateWidgetMeta()
        {
            return new Smil_Meta() { Name = "adapi:renderer", Content = "6d33fe72-05fa-11dd-b015-000000010004" };
        }

        public static Smil_Meta CreateDefaultMeta()
        {
            return new Smil_Meta() { Name = "adapi:renderer", Content = "6d33fe72-05fa-11dd-b015-000000010003" };
        }
    }
}
