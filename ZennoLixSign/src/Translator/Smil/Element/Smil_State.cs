/*
 * Builds a state element whose data child writes arbitrary key/value pairs as child elements,
 * using a hand-written IXmlSerializable writer instead of attribute mapping. Smil_State creates
 * its Data on construction, so callers can add pairs at once.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_State
    {
        [XmlElement("data", typeof(Data))]
        public Data Data { get; set; }

        internal Smil_State()
        {
            Data = new Data();
        }
    }

    // <data><test1>123</test1></data>
    public class Data : IXmlSerializable
    {
        // 讓外部可以輕鬆的 Add (ex. Data.Add("test1","123") => <test1>123</test1>
        private Dictionary<string, string> m_vars= new Dictionary<string, string>();
        public void Add(string key, string value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each tag name appears
            // once.
            m_vars.Add(key, value);
        }

        #region Implemented a XML Writer for saving a xml file
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Each key becomes an element name, so keys must be valid XML names or the writer
            // throws; Add("volume","50") writes <volume>50</volume>.
            foreach (KeyValuePair<string, string> var in m_vars)
            {
                writer.WriteStartElement(var.Key);    // <tag></tag>
                writer.WriteString(var.Value);        // <tag>content</tag>
                writer.WriteEndElement();             // ex:<test>123</test>
            }
        }
        #endregion

        #region Empty method
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
        }

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }
        #endregion
    }
}
