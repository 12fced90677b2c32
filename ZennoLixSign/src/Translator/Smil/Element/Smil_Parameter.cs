/*
 * Holds one name/value parameter; the Content property maps to the value attribute, so the
 * constructor's data argument is written as value.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Parameter
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("value")]
        public string Content { get; set; }

        internal Smil_Parameter()
        { }

        internal Smil_Parameter(string name, string data)
        {
            this.Name = name;
            this.Content = data;
        }
    }
}
