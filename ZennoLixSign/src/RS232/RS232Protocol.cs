/*
 * Describes one RS-232 protocol in a form XmlSerializer can read and write, with the names as
 * attributes and the serial settings, repeat values, commands and bindings as elements. The
 * constructor fills in defaults, namely 9600 baud, 8 data bits, no parity and 1 stop bit, sending
 * each command once at a 1000 ms interval. These defaults remain whenever the XML omits an
 * element. Commands builds a fresh dictionary on each read, and Clone returns a copy with its own
 * BindTargets object.
 */
namespace ZennoLix.Sign.RS232
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// One named RS-232 display-control protocol: the serial settings, the command strings the
    /// player sends to its display, and the playlists/players bound to it. A new protocol is
    /// named "New" until it is saved under a name of its own.
    /// </summary>
    public class RS232Protocol : ICloneable
    {
        public static readonly RS232_BaudRate DEFAULT_BAUDRATE = RS232_BaudRate.Rate_9600;
        public static readonly int DEFAULT_REPEAT_COUNT = 1;
        /// <summary>Milliseconds between two sends of a command.</summary>
        public static readonly int DEFAULT_REPEAT_INTERVAL = 1000;

        public RS232Protocol()
        {
            DisplayName = "New";
            // Name starts empty while DisplayName reads "New"; Name stays empty until something
            // assigns it.
            Name = string.Empty;
            BaudRate = DEFAULT_BAUDRATE;
            DataBits = RS232_DataBits.DATA_8;
            Parity = RS232_Parity.None;
            StopBits = RS232_StopBits.Stop_1;
            RepeatCount = DEFAULT_REPEAT_COUNT;
            RepeatInterval = DEFAULT_REPEAT_INTERVAL;
            Command_Display_On = string.Empty;
            Command_Display_Off = string.Empty;
            // Clone relies on BindTargets being non-null; if it is set to null, Clone throws
            // NullReferenceException.
            BindTargets = new RS232BindTarget();
        }

        [XmlAttribute("displayName")]
        public string DisplayName { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("baudrate")]
        public RS232_BaudRate BaudRate { get; set; }
        [XmlElement("dataBits")]
        public RS232_DataBits DataBits { get; set; }
        [XmlElement("parity")]
        public RS232_Parity Parity { get; set; }
        [XmlElement("stopBits")]
        public RS232_StopBits StopBits { get; set; }
        [XmlElement("dataFormat")]
        public RS232_DataFormat DataFormat { get; set; }
        [XmlElement("eol")]
        public RS232_EOL SendEOL { get; set; }
        [XmlElement("repeatCount")]
        public int RepeatCount { get; set; }
        [XmlElement("repeatInterval")]
        public int RepeatInterval { get; set; }

        [XmlElement("displayOn")]
        public string Command_Display_On { get; set; }
        [XmlElement("displayOff")]
        public string Command_Display_Off { get; set; }

        [XmlElement("bindTargets")]
        public RS232BindTarget BindTargets { get; set; }

        /// <summary>The commands by category, built from the command strings.</summary>
        [XmlIgnore]
        public Dictionary<RS232_CommandCategory, RS232Command> Commands
        {
            get
            {
                // A new dictionary is built on every read, so editing it does not change the
                // protocol; the command strings have to be edited instead.
                var commands = new Dictionary<RS232_CommandCategory, RS232Command>();
                // The dictionary has only the ScreenPower entry, whose on and off commands come
                // straight from Command_Display_On and Command_Display_Off.
                commands[RS232_CommandCategory.ScreenPower] = new RS232Command(RS232_CommandCategory.ScreenPower)
                {
                    Cmd_On = Command_Display_On,
                    Cmd_Off = Command_Display_Off
                };
                return commands;
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies the strings, numbers and enums as they are. BindTargets is
            // then replaced with the result of RS232BindTarget.Clone, so the clone does not share
            // that reference with the original.
            RS232Protocol clone = (RS232Protocol)MemberwiseClone();
            clone.BindTargets = (RS232BindTarget)BindTargets.Clone();
            return clone;
        }
    }
}
