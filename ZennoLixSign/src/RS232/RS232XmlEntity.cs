namespace ZennoLix.Sign.RS232
{
    using System.Xml.Serialization;

    /// <summary>
    /// The &lt;rs-232&gt; block: global defaults and the protocols. Used for the settings file and
    /// for Defaults/RS232.builtIn.specific.xml.
    /// </summary>
    [XmlRoot("rs-232")]
    public class RS232XmlEntity
    {
        public RS232XmlEntity()
        {
            GlobalSetting = new RS232GlobalSetting();
            Protocols = new RS232Protocol[0];
        }

        [XmlElement("global")]
        public RS232GlobalSetting GlobalSetting { get; set; }

        [XmlElement("protocol")]
        public RS232Protocol[] Protocols { get; set; }
    }

    public class RS232GlobalSetting
    {
        [XmlElement("baudrate")]
        public RS232_BaudRate Baudrate { get; set; }
        [XmlElement("repeatCount")]
        public int RepeatCount { get; set; }
        [XmlElement("repeatInterval")]
        public int RepeatInterval { get; set; }
    }
}
