/*
 * Serial data bits 5 to 8, serialized and shown as digits; members are ordinals, so DATA_8 casts
 * to 3, not 8.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232_DataBits
    {
        [XmlEnum("5")]
        [Description("5")]
        DATA_5,
        [XmlEnum("6")]
        [Description("6")]
        DATA_6,
        [Description("7")]
        [XmlEnum("7")]
        DATA_7,
        [XmlEnum("8")]
        [Description("8")]
        DATA_8
    }
}
