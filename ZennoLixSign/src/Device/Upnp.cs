using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ZennoLix.Sign.Manager;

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
    /// Finds players on the network by SSDP: Detect sends an M-SEARCH for root devices and reads the
    /// description at the LOCATION of each answer. The search goes to the SSDP group; the environment
    /// variables SSDP_ADDRESS and SSDP_PORT (or the setters) point it at another address, such as
    /// 127.0.0.1 for stand-in players.
    /// </summary>
    public class UpnpDiscoverManager
    {
        public delegate void UpnpDiscoverDeviceFoundEventHandler(object sender, SAUpnpDeviceDescription desc);

        public event UpnpDiscoverDeviceFoundEventHandler UpnpDiscoverDeviceFound;

        public static string SearchAddress { get; set; }
        public static int SearchPort { get; set; }

        /// <summary>Seconds the players may take to answer (MX).</summary>
        const int AnswerSeconds = 2;

        static UpnpDiscoverManager()
        {
            SearchAddress = Environment.GetEnvironmentVariable("SSDP_ADDRESS") ?? "239.255.255.250";
            int port;
            SearchPort = int.TryParse(Environment.GetEnvironmentVariable("SSDP_PORT"), out port) ? port : 1900;
        }

        private Timer _timer;

        public bool IsAutoDetect { get; set; }

        /// <summary>Searches now and again every AUTO_SCAN_INTERVAL seconds while IsAutoDetect is set.</summary>
        public void StartAutoDetect()
        {
            lock (this)
            {
                if (_timer == null)
                    _timer = new Timer(_ => { if (IsAutoDetect) Detect(); }, null, 0, LANPlayerConstant.AUTO_SCAN_INTERVAL * 1000);
            }
        }

        /// <summary>Sends one search and raises UpnpDiscoverDeviceFound for each device that answers; ends when the answers are read.</summary>
        public Task Detect()
        {
            return Task.Factory.StartNew(() =>
            {
                var reads = new List<Task>();
                var seen = new HashSet<string>();
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    try
                    {
                        var search = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: " + SearchAddress + ":" + SearchPort
                            + "\r\nMAN: \"ssdp:discover\"\r\nMX: " + AnswerSeconds + "\r\nST: upnp:rootdevice\r\n\r\n");
                        udp.Send(search, search.Length, new IPEndPoint(IPAddress.Parse(SearchAddress), SearchPort));
                        var end = DateTime.UtcNow.AddSeconds(AnswerSeconds + 1);
                        while (DateTime.UtcNow < end)
                        {
                            udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                            IPEndPoint from = null;
                            var answer = Encoding.ASCII.GetString(udp.Receive(ref from)).Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var location = answer.Where(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => l.Substring(9).Trim()).FirstOrDefault();
                            Uri uri;
                            if (location != null && seen.Add(location) && Uri.TryCreate(location, UriKind.Absolute, out uri))
                            {
                                reads.Add(Task.Factory.StartNew(() => _found(UpnpDeviceParser.Parse(uri))));
                            }
                        }
                    }
                    catch (SocketException)
                    {
                        // the wait for answers is over, or the network can't be reached
                    }
                }
                Task.WaitAll(reads.ToArray());
            });
        }

        public void Stop()
        {
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void _found(SAUpnpDeviceDescription desc)
        {
            var handler = UpnpDiscoverDeviceFound;
            if (desc != null && handler != null)
                handler(this, desc);
        }
    }
}
