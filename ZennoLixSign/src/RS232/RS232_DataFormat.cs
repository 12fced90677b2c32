/*
 * Serial payload format, written as "ascii" or "binary"; ASCII is the default.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232_DataFormat
    {
        [XmlEnum("ascii")]
        [Description("ASCII")]
        ASCII,
        [XmlEnum("binary")]
        [Description("binary")]
        Binary
    }
}
