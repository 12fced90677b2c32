// Stand-in for the signage web service (networks, drives, players, playlists) and the file-upload
// host behind it, written from what weblib's adapters send and parse. Everything is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace SignageWebService
{
    /// <summary>
    /// Serves the network, drive, player, SMIL and upload routes from in-memory lists. A background
    /// thread accepts each HTTP request and queues it to the thread pool, where _route runs under
    /// one shared lock, so no handler sees another's changes half done. A handler returns an
    /// anonymous object, which is serialized as JSON, or a string or raw bytes, and it sets the
    /// status through its ref argument; any exception becomes a 500 API_FAIL reply. Start must run
    /// before any request is served, and AddDevice before a player can be paired by code or MAC.
    /// Each drive keeps its items in a case-insensitive dictionary keyed by path, where a folder is
    /// an item with no data.
    /// </summary>
    public class SignageServer : IDisposable
    {
        const string NetUri = "/v2dev/networks", DriveUri = "/v2dev/drives", PlaylistStart = "/v2dev/playlists/START",
            SwapUri = "/v2dev/swap.html", UploadUri = "/upload/drive/v2/files", FilesUri = "/drive/v2/files";

        class Network { public string Id, Name, Password; public bool TokenExpired; public List<Drive> Drives = new List<Drive>(); public List<Player> Players = new List<Player>(); }
        class Drive { public string Id, Account, Type, Token; public bool Authorized; public Dictionary<string, Item> Items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase); }
        class Item { public string Id, ETag; public byte[] Data; public bool IsFolder { get { return Data == null; } } }
        class Player { public Guid Uuid; public string Name, Channel = "", PrepareChannel = "", HeartBeat; }

        readonly object _lock = new object();
        readonly List<Network> _networks = new List<Network>();
        readonly Dictionary<string, Guid> _devices = new Dictionary<string, Guid>();
        HttpListener _listener;
        Thread _thread;

        public int Port { get; private set; }

        public void Start(int port)
        {
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(_loop) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener != null) { _listener.Close(); _listener = null; }
        }

        /// <summary>A player that has called in and shows this pairing code.</summary>
        public void AddDevice(Guid uuid, string pairingCode)
        {
            lock (_lock) _devices[pairingCode] = uuid;
        }

        /// <summary>The network's access token runs out: its calls answer 402 until the drive is authorised again.</summary>
        public void ExpireToken(string networkID)
        {
            lock (_lock) _networks.First(n => n.Id == networkID).TokenExpired = true;
        }

        /// <summary>Content of a file on a drive, null when there is none.</summary>
        public byte[] GetFile(string driveID, string path)
        {
            lock (_lock) return GetFileUnlocked(driveID, path.Trim('/'));
        }

        void _loop()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => _serve(ctx));
            }
        }

        void _serve(HttpListenerContext ctx)
        {
            int status = 200;
            string type = "application/json";
            byte[] body;
            try
            {
                object reply;
                lock (_lock) reply = _route(ctx.Request, ref status, ref type);
                body = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
            }
            catch (Exception e)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { response = "API_FAIL", message = e.Message }));
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        static object Ok(object data = null, string message = null) { return new { response = "API_OK", message = message, data = data }; }
        static object Fail(ref int status, int code, string message) { status = code; return new { response = "API_FAIL", message = message }; }

        object _route(HttpListenerRequest req, ref int status, ref string type)
        {
            var path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimEnd('/');
            var post = req.HttpMethod == "POST";
            var seg = path.Split('/');

            if (path == SwapUri) { type = "text/html"; return "<html><body></body></html>"; }
            if (path == PlaylistStart) return _smil(req.QueryString["uuid"], ref status, ref type);
            if (path.StartsWith(UploadUri) || path.StartsWith(FilesUri)) return _files(req, path, ref status);
            if (path.StartsWith(DriveUri + "/")) return _item(req, seg[3], string.Join("/", seg.Skip(5)), ref status);
            if (!path.StartsWith(NetUri)) return Fail(ref status, 404, "not found");

            var form = post ? _form(req) : new Dictionary<string, string>();
            if (seg.Length == 3 && post) return _addNetwork(form, ref status);
            if (seg.Length >= 6 && seg[3] == "ALL" && seg[4] == "players" && seg.Length == 7 && seg[6] == "DELETE" && post)
            {
                Guid id;
                var owner = Guid.TryParse(seg[5], out id) ? _networks.FirstOrDefault(n => n.Players.Any(p => p.Uuid == id)) : null;
                if (owner == null) return Fail(ref status, 404, "player not found");
                owner.Players.RemoveAll(p => p.Uuid == id);
                return Ok();
            }

            var net = _networks.FirstOrDefault(n => n.Id == seg[3]);
            if (net == null) return Fail(ref status, 404, "network not found");
            if (seg.Length == 7 && seg[4] == "drives" && seg[6] == "AUTH")
            {
                var d = net.Drives.FirstOrDefault(x => x.Id == seg[5]);
                if (d == null) return Fail(ref status, 404, "drive not found");
                d.Authorized = true;
                net.TokenExpired = false;
                type = "text/html";
                return "<html><body>The drive of " + WebUtility.HtmlEncode(d.Account) + " is authorized.</body></html>";
            }
            if (net.TokenExpired) return Fail(ref status, 402, "token expired");

            if (seg.Length == 5 && seg[4] == "drives")
            {
                if (!post) return Ok(net.Drives.Select(_driveJson).ToArray());
                string account;
                if (!form.TryGetValue("account", out account) || account == "") return Fail(ref status, 400, "account missing");
                var d = net.Drives.FirstOrDefault(x => string.Equals(x.Account, account, StringComparison.OrdinalIgnoreCase));
                if (d == null)
                {
                    string t;
                    d = new Drive { Id = _newId(), Account = account, Type = form.TryGetValue("type", out t) ? t : "", Token = _newId() };
                    net.Drives.Add(d);
                }
                return Ok(d.Id, d.Authorized ? "drive ready" : "drive need auth");
            }
            if (seg.Length == 6 && seg[4] == "drives" && !post)
            {
                var d = net.Drives.FirstOrDefault(x => x.Id == seg[5]);
                return d == null ? Fail(ref status, 404, "drive not found") : Ok(_driveJson(d));
            }
            if (seg.Length == 5 && seg[4] == "players")
            {
                if (post) return _postPlayer(net, req, form, ref status);
                return net.Players.Count == 0 ? Fail(ref status, 404, "no players") : Ok(net.Players.Select(_playerJson).ToArray());
            }
            if (seg.Length == 6 && seg[4] == "players" && !post)
            {
                var p = net.Players.FirstOrDefault(x => x.Uuid.ToString() == seg[5]);
                return p == null ? Fail(ref status, 404, "player not found") : Ok(_playerJson(p));
            }
            return Fail(ref status, 404, "not found");
        }

        object _addNetwork(Dictionary<string, string> form, ref int status)
        {
            string name, password;
            if (!form.TryGetValue("name", out name) || name == "") return Fail(ref status, 400, "name missing");
            form.TryGetValue("password", out password);
            var net = _networks.FirstOrDefault(n => n.Name == name);
            if (net == null)
                _networks.Add(net = new Network { Id = _newId(), Name = name, Password = password ?? "" });
            else if (net.Password != (password ?? ""))
                return Fail(ref status, 401, "wrong password");
            return Ok(new { uuid = net.Id });
        }

        /// <summary>Adds a player (by uuid, MAC of a waiting device or pairing code) or updates one by uuid.</summary>
        object _postPlayer(Network net, HttpListenerRequest req, Dictionary<string, string> form, ref int status)
        {
            Guid uuid = Guid.Empty;
            string code = req.QueryString["pairing_code"], mac = req.QueryString["player_id"], v;
            if (req.QueryString["player_uuid"] != null && !Guid.TryParse(req.QueryString["player_uuid"], out uuid))
                return Fail(ref status, 400, "bad player_uuid");
            if (code != null && !_devices.TryGetValue(code, out uuid))
                return Fail(ref status, 404, "pairing code not found");
            if (mac != null)
                uuid = _devices.Values.FirstOrDefault(g => g.ToString().EndsWith("-" + mac, StringComparison.OrdinalIgnoreCase));
            if (uuid == Guid.Empty) return Fail(ref status, 404, "player not found");
            if (_networks.Any(n => n != net && n.Players.Any(p => p.Uuid == uuid))) return Fail(ref status, 403, "player belongs to another network");

            var player = net.Players.FirstOrDefault(p => p.Uuid == uuid);
            if (player == null)
            {
                net.Players.Add(player = new Player { Uuid = uuid, Name = uuid.ToString() });
                if (code != null) _devices.Remove(code);
            }
            player.HeartBeat = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
            if (form.TryGetValue("name", out v) && !string.IsNullOrEmpty(v)) player.Name = v;
            if (form.TryGetValue("channel_index", out v)) player.Channel = v;
            if (form.TryGetValue("prepare_channel_index", out v)) player.PrepareChannel = v;
            return Ok(_playerJson(player));
        }

        /// <summary>The SMIL the player's channel points at, as it is stored on the drive.</summary>
        object _smil(string uuid, ref int status, ref string type)
        {
            var player = _networks.SelectMany(n => n.Players).FirstOrDefault(p => p.Uuid.ToString() == uuid);
            if (player == null || !player.Channel.StartsWith(DriveUri + "/")) return Fail(ref status, 404, "no channel");
            var seg = player.Channel.Split('/');
            var data = GetFileUnlocked(seg[3], string.Join("/", seg.Skip(5)));
            if (data == null) return Fail(ref status, 404, "file not found");
            type = "application/smil";
            return data;
        }

        byte[] GetFileUnlocked(string driveID, string path)
        {
            Item item;
            var d = _drive(driveID);
            return d != null && d.Items.TryGetValue(path, out item) ? item.Data : null;
        }

        /// <summary>Items of a drive by path: exists (GET), DELETE, RENAME, MKDIRS.</summary>
        object _item(HttpListenerRequest req, string driveID, string path, ref int status)
        {
            var d = _drive(driveID);
            if (d == null) return Fail(ref status, 404, "drive not found");
            var op = req.QueryString["op"];
            if (req.HttpMethod == "GET")
                return d.Items.ContainsKey(path) ? Ok(path) : Fail(ref status, 404, "file not found");
            if (op == "MKDIRS")
            {
                var parts = path.Split('/');
                for (int i = 1; i <= parts.Length; i++)
                {
                    var p = string.Join("/", parts.Take(i));
                    if (!d.Items.ContainsKey(p)) d.Items[p] = new Item { Id = _newId() };
                }
                return Ok(new { id = d.Items[path].Id, access_token = d.Token });
            }
            var under = d.Items.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList();
            if (under.Count == 0) return Fail(ref status, 404, "file not found");
            if (op == "DELETE")
            {
                foreach (var k in under) d.Items.Remove(k);
                return Ok();
            }
            if (op == "RENAME")
            {
                string name;
                if (!_form(req).TryGetValue("name", out name) || name == "") return Fail(ref status, 400, "name missing");
                var to = path.Contains("/") ? path.Substring(0, path.LastIndexOf('/') + 1) + name : name;
                foreach (var k in under)
                {
                    var item = d.Items[k];
                    d.Items.Remove(k);
                    d.Items[to + k.Substring(path.Length)] = item;
                }
                return Ok();
            }
            return Fail(ref status, 400, "unknown op");
        }

        /// <summary>Upload host: multipart upload into a folder, file info, copy. Needs the drive's bearer token.</summary>
        object _files(HttpListenerRequest req, string path, ref int status)
        {
            var auth = req.Headers["Authorization"] ?? "";
            var d = _networks.SelectMany(n => n.Drives).FirstOrDefault(x => auth == "Bearer " + x.Token);
            if (d == null) return Fail(ref status, 401, "invalid token");

            if (path == UploadUri && req.HttpMethod == "POST")
            {
                var parts = _multipart(req);
                if (parts.Count < 2) return Fail(ref status, 400, "multipart body expected");
                return _store(d, JsonConvert.DeserializeObject<Meta>(Encoding.UTF8.GetString(parts[0])), parts[1], ref status);
            }
            var seg = path.Substring(FilesUri.Length).Trim('/').Split('/');
            var file = d.Items.FirstOrDefault(kv => kv.Value.Id == seg[0] && !kv.Value.IsFolder);
            if (file.Value == null) return Fail(ref status, 404, "file not found");
            if (seg.Length == 1 && req.HttpMethod == "GET") return new { id = file.Value.Id, etag = file.Value.ETag };
            if (seg.Length == 2 && seg[1] == "copy" && req.HttpMethod == "POST")
            {
                string json;
                using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) json = r.ReadToEnd();
                return _store(d, JsonConvert.DeserializeObject<Meta>(json), file.Value.Data, ref status);
            }
            return Fail(ref status, 404, "not found");
        }

        class Meta { public string title; public ParentRef[] parents; }
        class ParentRef { public string id; }

        object _store(Drive d, Meta meta, byte[] data, ref int status)
        {
            var folder = meta == null || meta.parents == null || meta.parents.Length == 0 ? null
                : d.Items.FirstOrDefault(kv => kv.Value.IsFolder && kv.Value.Id == meta.parents[0].id).Key;
            if (folder == null || string.IsNullOrEmpty(meta.title)) return Fail(ref status, 404, "folder not found");
            string etag;
            using (var md5 = MD5.Create()) etag = "\"" + BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant() + "\"";
            var item = new Item { Id = _newId(), Data = data, ETag = etag };
            d.Items[folder + "/" + meta.title] = item;
            return new { id = item.Id, etag = item.ETag };
        }

        static List<byte[]> _multipart(HttpListenerRequest req)
        {
            var parts = new List<byte[]>();
            var ct = req.ContentType ?? "";
            var bi = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (bi < 0) return parts;
            var boundary = Encoding.ASCII.GetBytes("--" + ct.Substring(bi + 9).Trim('"', ' '));
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            var at = _indexOf(body, boundary, 0);
            while (at >= 0)
            {
                var start = at + boundary.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                var headEnd = _indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var next = _indexOf(body, boundary, start);
                if (headEnd < 0 || next < 0) break;
                var from = headEnd + 4;
                var len = next - 2 - from;
                parts.Add(body.Skip(from).Take(Math.Max(len, 0)).ToArray());
                at = next;
            }
            return parts;
        }

        static int _indexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static Dictionary<string, string> _form(HttpListenerRequest req)
        {
            string text;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
            var form = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return form;
        }

        Drive _drive(string id)
        {
            return _networks.SelectMany(n => n.Drives).FirstOrDefault(x => x.Id == id);
        }

        static object _driveJson(Drive d) { return new { uuid = d.Id, account = d.Account, type = d.Type, authorized = d.Authorized }; }

        static object _playerJson(Player p)
        {
            return new
            {
                uuid = p.Uuid,
                lanid = p.Uuid.ToString().Substring(24),
                name = p.Name,
                channel_url = "",
                channel_index = p.Channel,
                prepare_channel_index = p.PrepareChannel,
                screenshot_url = NetUri.Replace("networks", "players") + "/" + p.Uuid + "/screenshot",
                heartbeat = p.HeartBeat
            };
        }

        static string _newId() { return Guid.NewGuid().ToString("N"); }
    }
}
