/*
 * Serial command categories; only screen power, shown as "Screen on/off".
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232_CommandCategory
    {
        [XmlEnum("ScreenPower")]
        [Description("Screen on/off")]
        ScreenPower
    }
}
