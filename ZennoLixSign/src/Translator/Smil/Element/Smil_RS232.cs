/*
 * Models the x-rs232 metadata block: a default baud rate, default repeat count and interval, and a
 * list of control commands. Repeat settings are held as typed attributes and written as text
 * elements through string wrapper properties. Each control converts its command to space-separated
 * hex bytes and appends the chosen line ending when it is constructed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.RS232;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_RS232
    {
        /// <summary>
        /// Backs Commands; Add appends here, so controls are written in the order they were added.
        /// </summary>
        private List<Smil_RS232_Control> m_controls = new List<Smil_RS232_Control>();

        [XmlIgnore]
        public Smil_Attr_RepeatCount DefaultRepeatCout { get; set; }
        [XmlIgnore]
        public Smil_Attr_RepeatInterval DefaultRepeatInterval { get; set; }

        [XmlElement("baudrate", typeof(RS232_BaudRate))]
        public RS232_BaudRate DefaultBaudrate { get; set; }

        /// <summary>
        /// XmlSerializer only writes public read-write properties, so this needs a setter; the
        /// setter drops its input, so reading XML back leaves DefaultRepeatCout unset.
        /// </summary>
        [XmlElement("repeatCount", typeof(string))]
        public string DefaultRepeatCoutText
        {
            get
            {
                return DefaultRepeatCout.ToString();
            }
            set
            {  }
        }

        [XmlElement("repeatInterval", typeof(string))]
        public string DefaultRepeatIntervalText
        {
            get 
            { 
                return DefaultRepeatInterval.ToString(); 
            }
            set 
            { }
        }

        /// <summary>
        /// The getter returns a copy, so changing the returned array leaves the list alone; the
        /// setter replaces the whole list with the given items.
        /// </summary>
        [XmlElement("control", typeof(Smil_RS232_Control))]
        public Smil_RS232_Control[] Commands
        {
            get { return m_controls.ToArray(); }
            set { m_controls = new List<Smil_RS232_Control>(value); }
        }

        public void Add(Smil_RS232_Control control)
        {
            this.m_controls.Add(control);
        }
    }

    public class Smil_RS232_Control
    {
        [XmlIgnore]
        public Smil_Attr_RepeatCount RepeatCount { get; set; }
        [XmlIgnore]
        public Smil_Attr_RepeatInterval RepeatInterval { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("command")]
        public string Command { get; set; }

        [XmlElement("repeatCount", typeof(string))]
        public string RepeatCountText
        {
            get
            {
                return RepeatCount.ToString();
            }
            set
            {  }
        }

        [XmlElement("repeatInterval", typeof(string))]
        public string RepeatIntervalText
        {
            get 
            { 
                return RepeatInterval.ToString(); 
            }
            set 
            { }
        }

        internal Smil_RS232_Control()
        { }

        /// <summary>
        /// Worked example: command "AB" in a non-binary format with CR_AND_LF gives "41 42 0D 0A".
        /// </summary>
        internal Smil_RS232_Control(string id, string command, RS232_DataFormat dataFormat, RS232_EOL sendEol, Smil_Attr_RepeatCount count, Smil_Attr_RepeatInterval interval)
        {
            Id = id;

            if (dataFormat == RS232_DataFormat.Binary)
            {
                // Binary input only has its dashes turned into spaces, e.g. "01-A0-FF" becomes "01
                // A0 FF"; the text is not otherwise checked.
                Command = command.Replace('-', ' ');
            }
            else
            {
                // Each character is encoded as ASCII and printed as two uppercase hex digits;
                // characters outside ASCII come out as 3F, the byte for '?'.
                var data = System.Text.Encoding.ASCII.GetBytes(command);
                Command = string.Join(" ", System.Linq.Enumerable.Select(data, (byte b) => { return b.ToString("X2"); }));
            }     
            
            // Values other than CR, LF and CR_AND_LF add no line-ending bytes.
            switch (sendEol)
            {
                case RS232_EOL.CR:
                    Command += " 0D"; break;
                case RS232_EOL.CR_AND_LF:
                    Command += " 0D 0A"; break;
                case RS232_EOL.LF:
                    Command += " 0A"; break;
            }
            RepeatCount = count;
            RepeatInterval = interval;
        }
    }
}
