using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ZennoLix.Net
{
    /// <summary>What the program reads of a player's UPnP device description.</summary>
    public class SAUpnpDeviceDescription
    {
        public class DeviceInfo
        {
            public string UDN = string.Empty;
            public string ModelName = string.Empty;
            public string ModelDescription = string.Empty;
            public string ModelNumber = string.Empty;
        }

        public DeviceInfo Device = new DeviceInfo();
        /// <summary>The player's name, vendor element IANickname.</summary>
        public string IANickname = string.Empty;
        public string Host = string.Empty;
        public int Port;
    }

    public static class UpnpDeviceParser
    {
        /// <summary>Fetches and reads the description; null when it can't be had or has no device.</summary>
        public static SAUpnpDeviceDescription Parse(Uri location)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(location);
                req.Timeout = 5000;
                req.Proxy = null;
                XDocument doc;
                using (var resp = req.GetResponse())
                using (var s = resp.GetResponseStream())
                {
                    doc = XDocument.Load(s);
                }
                var device = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "device");
                if (device == null)
                {
                    return null;
                }
                Func<XElement, string, string> text = (parent, name) =>
                    (parent.Descendants().FirstOrDefault(e => e.Name.LocalName == name) ?? new XElement("x", "")).Value.Trim();
                var d = new SAUpnpDeviceDescription { Host = location.Host, Port = location.Port };
                d.Device.UDN = text(device, "UDN");
                d.Device.ModelName = text(device, "modelName");
                d.Device.ModelDescription = text(device, "modelDescription");
                d.Device.ModelNumber = text(device, "modelNumber");
                d.IANickname = text(doc.Root, "IANickname");
                return d;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Finds players on the network. The SSDP multicast search is not made here: players are added by
    /// address (UpnpDeviceParser), so Detect finds nothing new.
    /// </summary>
    public class UpnpDiscoverManager
    {
        public delegate void UpnpDiscoverDeviceFoundEventHandler(object sender, SAUpnpDeviceDescription desc);

        public event UpnpDiscoverDeviceFoundEventHandler UpnpDiscoverDeviceFound;

        public bool IsAutoDetect { get; set; }

        public void StartAutoDetect()
        {
        }

        public Task Detect()
        {
            return Task.FromResult(0);
        }

        public void Stop()
        {
        }
    }
}
