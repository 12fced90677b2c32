/*
 * Serial port baud rates; XmlEnum sets the XML text and Description the display text, both the
 * plain number.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    // Summary:
    //     Baud rate
    public enum RS232_BaudRate
    {
        /// <summary>
        /// Values are ordinals, not rates: Rate_1800 is 0 and Rate_9600 is 3, so casting to int
        /// never yields the baud rate.
        /// </summary>
        [XmlEnum("1800")]
        [Description("1800")]
        Rate_1800,
        [XmlEnum("2400")]
        [Description("2400")]
        Rate_2400,
        [Description("4800")]
        [XmlEnum("4800")]
        Rate_4800,
        [XmlEnum("9600")]
        [Description("9600")]
        Rate_9600,
        [XmlEnum("19200")]
        [Description("19200")]
        Rate_19200,
        [XmlEnum("38400")]
        [Description("38400")]
        Rate_38400,
        [XmlEnum("57600")]
        [Description("57600")]
        Rate_57600,
        [Description("115200")]
        [XmlEnum("115200")]
        Rate_115200
    }
}
