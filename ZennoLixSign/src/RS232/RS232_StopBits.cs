/*
 * Serial stop bits; values equal the count, so Stop_2 casts to 2, but default 0 matches no member.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232_StopBits
    {
        [Description("1")]
        [XmlEnum("1")]
        Stop_1 = 1,
        [Description("2")]
        [XmlEnum("2")]
        Stop_2 = 2
    }
}
