// Stand-in for a signage player (a device on the LAN). It listens on 127.0.0.1 only, serves its UPnP
// description (/upnphost/desc.xml, /xmpdesc.xml, /nmpdesc.xml), answers SSDP searches on a UDP port
// when asked to, and serves the driver protocol of the stand-in driver (stubs/ZennoLix.Device, paths /driver/…). A folder is its storage; it keeps a password, a name,
// what it plays, and a copy of each firmware package it receives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace StandInPlayer
{
    public class Player
    {
        private HttpListener _listener;
        private UdpClient _ssdp;
        private Thread _thread;
        private readonly Dictionary<string, long> _declaredSize = new Dictionary<string, long>();
        private DateTime _rebootUntil = DateTime.MinValue;
        private DateTime _applyAt = DateTime.MaxValue;

        public int Port { get; private set; }
        public string Storage { get; private set; }
        public Guid Uuid { get; set; }
        public string Model { get; set; }
        public string Firmware { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        /// <summary>Path of what it plays, null when stopped.</summary>
        public string Playing { get; private set; }
        public bool WanMode { get; private set; }
        public int RebootCount { get; private set; }
        public TimeSpan RebootTime { get; set; }
        /// <summary>Copy of the last firmware package (__update.pkg) taken to apply, or null.</summary>
        public string ReceivedFirmware { get; private set; }

        public Player(int port, string storage, Guid uuid, string model, string firmware, string name, string password)
        {
            Port = port;
            Storage = storage;
            Uuid = uuid;
            Model = model;
            Firmware = firmware;
            Name = name;
            Password = password ?? string.Empty;
            RebootTime = TimeSpan.FromSeconds(2);
            Directory.CreateDirectory(storage);
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture) + "/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "StandInPlayer " + Port };
            _thread.Start();
        }

        /// <summary>
        /// Answers SSDP searches (M-SEARCH for upnp:rootdevice or ssdp:all) sent to 127.0.0.1:port, 0 for
        /// any free port, with the LOCATION of its description. Returns the port.
        /// </summary>
        public int AnswerSearches(int port)
        {
            var udp = _ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string[] search;
                    try { search = Encoding.ASCII.GetString(udp.Receive(ref from)).Split(new[] { "\r\n" }, StringSplitOptions.None); }
                    catch (Exception) { return; }
                    var st = search.Where(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(3).Trim()).FirstOrDefault();
                    if (!search[0].StartsWith("M-SEARCH ") || (st != "upnp:rootdevice" && st != "ssdp:all")) continue;
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: http://127.0.0.1:"
                        + Port.ToString(CultureInfo.InvariantCulture) + "/upnphost/desc.xml\r\nSERVER: StandInPlayer UPnP/1.0\r\nST: upnp:rootdevice\r\nUSN: uuid:"
                        + Uuid + "::upnp:rootdevice\r\n\r\n");
                    try { udp.Send(answer, answer.Length, from); }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true, Name = "StandInPlayer SSDP " + Port }.Start();
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        public void Stop()
        {
            if (_ssdp != null) _ssdp.Close();
            var l = _listener;
            _listener = null;
            if (l != null)
            {
                try { l.Stop(); l.Close(); } catch (Exception) { }
            }
        }

        private void Loop()
        {
            var l = _listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { break; }
                new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string text = string.Empty;
            try
            {
                lock (this)
                {
                    status = Handle(ctx.Request, out text);
                }
            }
            catch (Exception e)
            {
                status = 500;
                text = e.Message;
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        private int Handle(HttpListenerRequest req, out string text)
        {
            text = string.Empty;
            var path = req.Url.AbsolutePath;
            if (_applyAt != DateTime.MaxValue && DateTime.Now >= _applyAt)
            {
                _applyAt = DateTime.MaxValue;
                Reboot();
            }
            if (DateTime.Now < _rebootUntil)
            {
                return 503;
            }
            if (path == "/upnphost/desc.xml" || path == "/xmpdesc.xml" || path == "/nmpdesc.xml")
            {
                text = Description();
                return 200;
            }
            if (!path.StartsWith("/driver/"))
            {
                return 404;
            }
            if (Uri.UnescapeDataString(req.Headers["X-Password"] ?? string.Empty) != Password)
            {
                return 401;
            }
            var q = req.QueryString;
            switch (path.Substring("/driver/".Length))
            {
                case "login":
                    return 200;
                case "settings":
                    if (req.HttpMethod == "POST")
                    {
                        foreach (var kv in BodyLines(req).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2))
                        {
                            if (kv[0].Equals("playername", StringComparison.OrdinalIgnoreCase) || kv[0] == "info.playerName") Name = kv[1];
                            if (kv[0].Equals("password", StringComparison.OrdinalIgnoreCase)) Password = kv[1];
                        }
                        return 200;
                    }
                    text = "info.playerName\t" + Name + "\ninfo.firmwareVersion\t" + Firmware + "\ninfo.model\t" + Model;
                    return 200;
                case "sysinfo":
                    text = "serial\t" + Uuid.ToString("N").Substring(20) + "\nfirmware\t" + Firmware + "\npcb\tSTANDIN\npcbRevision\t1\nfactoryDefaults\t";
                    return 200;
                case "files":
                    text = string.Join("\n", ListFiles(q["dir"] ?? string.Empty, q["recursive"] == "1"));
                    return 200;
                case "file":
                    return Receive(req);
                case "delete":
                    // path, size, modified time (UTC ticks, 0 for any version)
                    foreach (var f in BodyLines(req).Select(l => l.Split('\t')))
                    {
                        var local = Local(f[0]);
                        if (File.Exists(local) && (f[2] == "0" || (ListedSize("/" + f[0].Trim('/'), local) == long.Parse(f[1], CultureInfo.InvariantCulture)
                            && File.GetLastWriteTimeUtc(local).Ticks == long.Parse(f[2], CultureInfo.InvariantCulture))))
                            File.Delete(local);
                    }
                    return 200;
                case "play":
                    if (!File.Exists(Local(q["path"]))) return 404;
                    Playing = q["path"];
                    if (Playing.EndsWith("__update.smil") && File.Exists(Local("__update.pkg")))
                    {
                        // Takes the package now and applies it a little later, restarting then.
                        ReceivedFirmware = Path.Combine(Path.GetDirectoryName(Storage.TrimEnd(Path.DirectorySeparatorChar)), "firmware-" + (RebootCount + 1) + ".pkg");
                        File.Copy(Local("__update.pkg"), ReceivedFirmware, true);
                        _applyAt = DateTime.Now + TimeSpan.FromSeconds(3);
                    }
                    return 200;
                case "stop":
                    Playing = null;
                    return 200;
                case "reboot":
                    Reboot();
                    return 200;
                case "wan":
                    WanMode = true;
                    return 200;
            }
            return 404;
        }

        private string Description()
        {
            Func<string, string> x = s => SecurityElement.Escape(s ?? string.Empty);
            return "<?xml version=\"1.0\"?>\n<root xmlns=\"urn:schemas-upnp-org:device-1-0\">"
                + "<specVersion><major>1</major><minor>0</minor></specVersion><device>"
                + "<deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType>"
                + "<friendlyName>" + x(Name) + "</friendlyName><manufacturer>Stand-in</manufacturer>"
                + "<modelDescription>Stand-in player " + x(Model) + "</modelDescription>"
                + "<modelName>" + x(Model) + "</modelName><modelNumber>" + x(Firmware) + "</modelNumber>"
                + "<UDN>uuid:" + Uuid + "</UDN><IANickname>" + x(Name) + "</IANickname>"
                + "</device></root>";
        }

        private string Local(string devicePath)
        {
            var rel = (devicePath ?? string.Empty).Replace('\\', '/').Trim('/');
            if (rel.Split('/').Any(p => p == "..")) throw new ArgumentException("path");
            return Path.Combine(Storage, rel.Replace('/', Path.DirectorySeparatorChar));
        }

        private static string[] BodyLines(HttpListenerRequest req)
        {
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8))
                return r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private IEnumerable<string> ListFiles(string dir, bool recursive)
        {
            var root = Local(dir);
            if (!Directory.Exists(root)) return new string[0];
            return Directory.GetFiles(root, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(f =>
            {
                var rel = f.Substring(Storage.Length).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
                int cut = rel.LastIndexOf('/');
                var info = new FileInfo(f);
                return string.Join("\t", "/" + (cut < 0 ? "" : rel.Substring(0, cut)), rel.Substring(cut + 1),
                    ListedSize("/" + rel, f).ToString(CultureInfo.InvariantCulture), info.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture),
                    info.Length.ToString(CultureInfo.InvariantCulture));
            }).ToArray();
        }

        /// <summary>The size a file is listed with: the size declared by its upload, else its length.</summary>
        private long ListedSize(string devicePath, string local)
        {
            long size;
            return _declaredSize.TryGetValue(devicePath, out size) ? size : new FileInfo(local).Length;
        }

        private int Receive(HttpListenerRequest req)
        {
            var q = req.QueryString;
            var devicePath = "/" + q["path"].Trim('/');
            var local = Local(devicePath);
            long offset = long.Parse(q["offset"], CultureInfo.InvariantCulture);
            long size = long.Parse(q["size"], CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (var fs = new FileStream(local, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (fs.Length < offset) return 409;
                fs.SetLength(offset);
                fs.Seek(offset, SeekOrigin.Begin);
                req.InputStream.CopyTo(fs);
            }
            _declaredSize[devicePath] = size;
            if (new FileInfo(local).Length >= size)
            {
                File.SetLastWriteTimeUtc(local, new DateTime(long.Parse(q["mtime"], CultureInfo.InvariantCulture), DateTimeKind.Utc));
            }
            return 200;
        }

        private void Reboot()
        {
            RebootCount++;
            Playing = null;
            _rebootUntil = DateTime.Now + RebootTime;
        }
    }
}
