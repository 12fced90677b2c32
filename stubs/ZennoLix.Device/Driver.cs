// Stand-in for the player driver library (ZennoLix.Device): the driver interface, its return codes,
// the XMP driver and the player's system info. The wire protocol is this stand-in's own plain HTTP,
// served by stubs/StandInPlayer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZennoLix.Device
{
    public enum ReturnCode { Success, Unauthorized, NonTcpConnect, Failed }

    public interface IDeviceDriver
    {
        ReturnCode Login(string password);
        void Logout();
        bool Upload(string localPath, DeviceFile target, Func<bool> abort);
        bool DeleteFiles(DeviceFile[] files);
        /// <summary>Flat key/value pairs: key, value, key, value…</summary>
        string[] GetSettings();
        Uri UpnpDescriptionUri();
        bool Reboot();
        /// <summary>Files under the directory of pattern; null when the player's storage can't be read.</summary>
        DeviceFile[] FindFile(DeviceFile pattern, bool recursive);
    }

    public class PlayerSystemInfo
    {
        public class Factory { public string SerialNumber; public string[] FactoryDefaults; }
        public class Firmware { public string FirmwareVersion; }
        public class Model { public string PCB; public string PCBRevision; }
        public Factory FactoryInfo;
        public Firmware FirmwareInfo;
        public Model ModelInfo;
    }

    /// <summary>The HTTP session shared by both drivers.</summary>
    public abstract class DriverBase : IDeviceDriver
    {
        protected readonly string Host;
        protected readonly int Port;
        private string _password = string.Empty;

        protected DriverBase(string host, int port)
        {
            Host = host;
            Port = port;
        }

        protected HttpWebResponse Send(string method, string path, byte[] body, out int status)
        {
            status = 0;
            try
            {
                var req = (HttpWebRequest)WebRequest.Create("http://" + Host + ":" + Port.ToString(CultureInfo.InvariantCulture) + path);
                req.Method = method;
                req.Timeout = 10000;
                req.Proxy = null;
                req.Headers["X-Password"] = Uri.EscapeDataString(_password ?? string.Empty);
                if (body == null && method != "GET")
                {
                    body = new byte[0];
                }
                if (body != null)
                {
                    req.ContentLength = body.Length;
                    using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                var resp = (HttpWebResponse)req.GetResponse();
                status = (int)resp.StatusCode;
                return resp;
            }
            catch (WebException e)
            {
                var resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    status = (int)resp.StatusCode;
                    resp.Close();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected bool Call(string method, string path, byte[] body = null)
        {
            int status;
            var resp = Send(method, path, body, out status);
            if (resp != null) resp.Close();
            return status == 200;
        }

        protected string[] GetLines(string path)
        {
            int status;
            using (var resp = Send("GET", path, null, out status))
            {
                if (resp == null || status != 200) return null;
                using (var r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        protected static string Q(string s) { return Uri.EscapeDataString(s ?? string.Empty); }

        protected static byte[] Lines(IEnumerable<string> lines) { return Encoding.UTF8.GetBytes(string.Join("\n", lines)); }

        public ReturnCode Login(string password)
        {
            _password = password ?? string.Empty;
            int status;
            var resp = Send("POST", "/driver/login", new byte[0], out status);
            if (resp != null) resp.Close();
            if (status == 200) return ReturnCode.Success;
            if (status == 401) return ReturnCode.Unauthorized;
            return status == 0 ? ReturnCode.NonTcpConnect : ReturnCode.Failed;
        }

        public void Logout()
        {
        }

        public bool Upload(string localPath, DeviceFile target, Func<bool> abort)
        {
            return Upload(localPath, target, 1 << 20, abort);
        }

        /// <summary>Sends the file in chunks; resumes after what the player already holds of it. False when the file is missing.</summary>
        public bool Upload(string localPath, DeviceFile target, int chunk, Func<bool> abort)
        {
            var info = new FileInfo(localPath);
            if (!info.Exists) return false;
            long offset = 0;
            var onPlayer = FindFile(new DeviceFile(target.Directory, string.Empty, FileType.Media), false);
            var same = onPlayer == null ? null : onPlayer.FirstOrDefault(f => f.Name == target.Name);
            if (same != null && same.Size == info.Length && same.TransferedSize < same.Size)
                offset = same.TransferedSize;
            using (var fs = info.OpenRead())
            {
                fs.Seek(offset, SeekOrigin.Begin);
                var buf = new byte[Math.Max(1, chunk)];
                do
                {
                    if (abort != null && abort()) return false;
                    int n = fs.Read(buf, 0, buf.Length);
                    var part = new byte[n];
                    Array.Copy(buf, part, n);
                    if (!Call("PUT", "/driver/file?path=" + Q(target.FullName) + "&offset=" + offset + "&size=" + info.Length
                        + "&mtime=" + info.LastWriteTimeUtc.Ticks, part))
                        return false;
                    offset += n;
                } while (offset < info.Length);
            }
            return true;
        }

        /// <summary>Deletes each file only while it is still the version named (size and modified time, as FindFile gave them);
        /// a file named without a modified time is deleted whatever its version.</summary>
        public bool DeleteFiles(DeviceFile[] files)
        {
            return Call("POST", "/driver/delete", Lines(files.Select(f => f.FullName + "\t" + f.Size.ToString(CultureInfo.InvariantCulture)
                + "\t" + f.ModifiedTime.Ticks.ToString(CultureInfo.InvariantCulture))));
        }

        public string[] GetSettings()
        {
            var lines = GetLines("/driver/settings");
            if (lines == null) return new string[0];
            return lines.SelectMany(l => l.Split(new[] { '\t' }, 2)).ToArray();
        }

        public Uri UpnpDescriptionUri()
        {
            return new Uri("http://" + Host + ":" + Port.ToString(CultureInfo.InvariantCulture) + "/upnphost/desc.xml");
        }

        public bool Reboot()
        {
            return Call("POST", "/driver/reboot");
        }

        public DeviceFile[] FindFile(DeviceFile pattern, bool recursive)
        {
            var lines = GetLines("/driver/files?dir=" + Q(pattern.Directory) + "&recursive=" + (recursive ? "1" : "0"));
            if (lines == null) return null;
            return lines.Select(l => l.Split('\t')).Select(p => new DeviceFile(p[0], p[1], FileType.Media)
            {
                Size = long.Parse(p[2], CultureInfo.InvariantCulture),
                ModifiedTime = new DateTime(long.Parse(p[3], CultureInfo.InvariantCulture), DateTimeKind.Utc),
                TransferedSize = long.Parse(p[4], CultureInfo.InvariantCulture)
            }).ToArray();
        }

        protected bool PlayFile(DeviceFile file, bool background)
        {
            return Call("POST", "/driver/play?path=" + Q(file.FullName) + "&background=" + (background ? "1" : "0"));
        }
    }

    /// <summary>Driver of XMP players.</summary>
    public class XmpApi : DriverBase
    {
        /// <summary>Where the player sees its own storage, for URIs written into files it reads.</summary>
        public static string LocalContentBaseUri = "http://localhost/content/";

        private XmpApi(string host, int port) : base(host, port) { }

        public static XmpApi Create(string host, int port)
        {
            return new XmpApi(host, port);
        }

        public bool Play(DeviceFile file)
        {
            return PlayFile(file, false);
        }

        public bool Play(DeviceFile file, bool background)
        {
            return PlayFile(file, background);
        }

        public bool Stop()
        {
            return Call("POST", "/driver/stop");
        }
    }
}
