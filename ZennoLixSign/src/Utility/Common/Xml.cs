using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Utility
{
    public static class Xml
    {
        /// <summary>Writes the object with XmlSerializer to the file (UTF-8), replacing it.</summary>
        public static void SerializeToXml(object obj, string path)
        {
            SerializeToXml(obj, path, null);
        }

        /// <summary>As above, with the default namespace of the root given.</summary>
        public static void SerializeToXml(object obj, string path, string defaultNamespace)
        {
            var serializer = new XmlSerializer(obj.GetType(), defaultNamespace);
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, defaultNamespace ?? string.Empty);
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings() { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                serializer.Serialize(writer, obj, ns);
            }
        }

        /// <summary>The values of one attribute on every node the XPath selects in the file.</summary>
        public static string[] QuickGetNodesAttribute(string path, string xpath, string attributeName)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc.SelectNodes(xpath).OfType<XmlNode>()
                .Select(n => n.Attributes == null ? null : n.Attributes[attributeName])
                .Where(a => a != null)
                .Select(a => a.Value)
                .ToArray();
        }
    }
}
