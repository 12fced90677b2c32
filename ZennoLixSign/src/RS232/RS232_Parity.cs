/*
 * Serial parity options with lowercase XML and display text; None, value 0, is the default.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    // Summary:
    //     Parity
    public enum RS232_Parity
    {
        [XmlEnum("none")]
        [Description("none")]
        None,
        [Description("odd")]
        [XmlEnum("odd")]
        Odd,
        [Description("even")]
        [XmlEnum("even")]
        Even
    }
}
