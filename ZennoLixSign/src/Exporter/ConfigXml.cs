// The player's config.xml (ZennoLix.Adapi library, not in the repo): only what ExportToUsbJob sets,
// the password the player takes from the root of a USB drive.
using System.Xml.Serialization;

namespace ZennoLix.Adapi
{
    [XmlRoot("config")]
    public class ConfigXml
    {
        public ConfigXml()
        {
            Security = new SecurityConfig();
        }

        [XmlElement("security")]
        public SecurityConfig Security { get; set; }

        public class SecurityConfig
        {
            [XmlElement("password")]
            public string Password { get; set; }
        }
    }
}
