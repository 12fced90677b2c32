/*
 * Runs WANPlayerManager and SAGoogleServiceManager against a local SignageServer. WeblibServer is
 * shared by every class in the Weblib collection. It starts the server on a free loopback port,
 * makes a temp folder, and points the static SAWebConstants signage and upload settings at it. The
 * test class re-points the signage settings in its constructor because one test moves them. Each
 * test first enables the service on a new network through EnableOnNewNetwork, then drives the
 * singleton managers and checks both the events raised and the server's state over direct HTTP
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SignageWebService;
using Xunit;
using ZennoLix.Weblib;

namespace ZenreVik.Tests
{
    /// <summary>The signage web service stand-in on 127.0.0.1, with weblib's settings pointed at it.</summary>
    public sealed class WeblibServer : IDisposable
    {
        public readonly SignageServer Server = new SignageServer();
        /// <summary>
        /// Picked before Start, which runs in the constructor and listens on this number.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "weblib-" + Guid.NewGuid().ToString("N"));

        public WeblibServer()
        {
            Server.Start(Port);
            Directory.CreateDirectory(Dir);
            PointAt(Port);
            // The upload settings point at the same server; later tests move only the signage
            // address.
            SAWebConstants.UploadScheme = "http";
            SAWebConstants.UploadAddress = "127.0.0.1";
            SAWebConstants.UploadPort = Port;
            // Five seconds by default; the hang test lowers it to one and restores it.
            SAWebConstants.DefaultWebRequestTimeout = 5;
        }

        /// <summary>
        /// Only the signage address and port move; upload settings stay on the fixture server.
        /// </summary>
        public static void PointAt(int port)
        {
            SAWebConstants.SignageAddress = "127.0.0.1";
            SAWebConstants.SignagePort = port;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped at once and
            // only the number is kept.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// form is a flat list of names and values: with four entries, indices 0,1 and 2,3 become
        /// two fields, and an odd last entry is dropped by the integer division.
        /// </summary>
        public string Call(HttpMethod method, string path, params string[] form)
        {
            using (var c = new HttpClient())
            {
                var req = new HttpRequestMessage(method, "http://127.0.0.1:" + Port + path);
                if (form.Length > 0)
                    req.Content = new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2)
                        .Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1])));
                // The body is read as text whatever the status code, so error bodies such as
                // "player not found" can be checked.
                return c.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
            }
        }

        public void Dispose()
        {
            // The service is turned off before the server is disposed and its folder deleted.
            SAGoogleServiceManager.GetInstance().Disable();
            Server.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds one WeblibServer for all classes in this collection and does not run them in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("Weblib")]
    public class WeblibCollection : ICollectionFixture<WeblibServer> { }

    [Collection("Weblib")]
    public class WeblibServiceTests
    {
        readonly WeblibServer _s;
        /// <summary>
        /// Both managers are process-wide singletons, so each test works on a new network instead
        /// of counting on a clean manager.
        /// </summary>
        readonly SAGoogleServiceManager _svc = SAGoogleServiceManager.GetInstance();
        readonly WANPlayerManager _wan = WANPlayerManager.GetInstance();

        public WeblibServiceTests(WeblibServer s)
        {
            _s = s;
            // Sets the signage settings back to the fixture server in case a previous test left
            // them elsewhere.
            WeblibServer.PointAt(s.Port);
        }

        /// <summary>Turns the service on for a new network whose drive was authorised earlier.</summary>
        string EnableOnNewNetwork(Action<string> beforeEnable = null)
        {
            // A new unique name per call, so no test sees another's network or players.
            var name = "net-" + Guid.NewGuid().ToString("N");
            // The network's uuid is read from data.uuid of the JSON reply; in the drive reply,
            // data is the drive id itself.
            var net = (string)Newtonsoft.Json.Linq.JObject.Parse(_s.Call(HttpMethod.Post, "/v2dev/networks", "name", name, "password", "pw"))["data"]["uuid"];
            var drive = (string)Newtonsoft.Json.Linq.JObject.Parse(_s.Call(HttpMethod.Post, "/v2dev/networks/" + net + "/drives", "account", "a@test", "type", "google"))["data"];
            // The GET on AUTH marks the drive authorised, as the user's browser would, so Enable
            // does not wait for it.
            _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + drive + "/AUTH");
            // Lets a test put state on the server, such as players, before the login.
            if (beforeEnable != null) beforeEnable(net);
            _enable(name, "a@test", () => { });
            // Enable finds the network by name, so its NetworkID must be the one created here.
            Assert.Equal(net, _svc.NetworkID);
            return net;
        }

        /// <summary>Turns the service on and waits for the player list refresh that the program's PlayerManager starts at login.</summary>
        void _enable(string network, string account, Action whileWaiting)
        {
            // The PlayerManager singleton is created first; the HeartBeat wait below depends on
            // the refresh it starts when the service comes on.
            ZennoLix.Sign.Manager.PlayerManager.GetInstance();
            // The service is turned off first, so the name, password and account set next take
            // effect on Enable.
            _svc.Disable();
            SAWebConstants.NetworkName = network;
            SAWebConstants.NetworkPassword = "pw";
            SAWebConstants.DriveAccount = account;
            var on = new ManualResetEventSlim();
            var refreshed = new ManualResetEventSlim();
            // Both handlers go on before Enable so no event raised during it is missed: one waits
            // for enabled and connected, the other for a finished HeartBeat job.
            SAWebServiceManager.SAServiceStatusChangedEventHandler h = (o, e) => { if (e.CurrentStatus.IsEnabled && e.CurrentStatus.IsConnect) on.Set(); };
            WebRequestJob.JobStatusChangedHandler r = (o, e) => { if (e.Category == WebRequestJobCategory.HeartBeat && e.IsFinished) refreshed.Set(); };
            _svc.SAServiceStatusChanged += h;
            _wan.WanPlayerJobStatusChanged += r;
            try
            {
                Assert.True(_svc.Enable());
                // whileWaiting runs after Enable returns but before either wait, so a test can act
                // while login is pending, for example by authorising a new drive.
                whileWaiting();
                Assert.True(on.Wait(15000), "service did not come on");
                Assert.True(refreshed.Wait(15000), "no player list refresh at login");
            }
            finally
            {
                _svc.SAServiceStatusChanged -= h;
                _wan.WanPlayerJobStatusChanged -= r;
            }
        }

        /// <summary>Runs one WANPlayerManager operation and returns the last status report of its job, of the category given.</summary>
        WebRequestJobStatusChangeEventArgs Run(WebRequestJobCategory category, Func<System.Threading.Tasks.Task> op)
        {
            WebRequestJobStatusChangeEventArgs last = null;
            // last is overwritten by every report of the category, so the returned value is the
            // final one, or null if none came.
            WebRequestJob.JobStatusChangedHandler h = (o, e) => { if (e.Category == category) last = e; };
            _wan.WanPlayerJobStatusChanged += h;
            // Sixty seconds for the operation; the handler is removed in finally either way.
            try { Assert.True(op().Wait(60000)); }
            finally { _wan.WanPlayerJobStatusChanged -= h; }
            return last;
        }

        Guid Pair(string name = null)
        {
            var id = Guid.NewGuid();
            // A random six-digit code registered for the device id; PairAsync sends only the code,
            // and the server maps it to this id.
            var code = new Random().Next(100000, 999999).ToString();
            _s.Server.AddDevice(id, code);
            Assert.Equal(WebRequestJobStatus.Success, Run(WebRequestJobCategory.PairByPairingCode, () => _wan.PairAsync(code)).Status);
            if (name != null)
                Assert.Equal(WebRequestJobStatus.Success, Run(WebRequestJobCategory.Rename, () => _wan.RenameAsync(id, name)).Status);
            return id;
        }

        string TempFile(string name, string text)
        {
            // Each file gets its own subfolder, so tests can reuse names like x.smil.
            var dir = Path.Combine(_s.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Service_EnableAndDisable_RaiseStatusChanges()
        {
            EnableOnNewNetwork();
            Assert.True(_svc.ServiceStatus.IsEnabled && _svc.ServiceStatus.IsConnect);
            Assert.Equal("a@test", _svc.Account);

            WebServiceStatus seen = null;
            SAWebServiceManager.SAServiceStatusChangedEventHandler h = (o, e) => seen = e.CurrentStatus;
            _svc.SAServiceStatusChanged += h;
            // seen is checked right after Disable with no wait, so the status event has to be
            // raised before Disable returns.
            _svc.Disable();
            _svc.SAServiceStatusChanged -= h;
            Assert.NotNull(seen);
            Assert.False(seen.IsEnabled || seen.IsConnect);
        }

        [Fact]
        public void Service_NewAccount_CreatesDriveAndWaitsUntilUserAuthorises()
        {
            string net = null, drive = null;
            // No drive exists for new@test on this network, so Enable creates one and then waits
            // for the user to authorise it.
            _enable("net-" + Guid.NewGuid().ToString("N"), "new@test", () =>
            {
                // Polls the server for up to ten seconds until a drive for new@test with the
                // service's DriveID appears.
                SpinWait.SpinUntil(() =>
                {
                    var d = Newtonsoft.Json.Linq.JObject.Parse(_s.Call(HttpMethod.Get, "/v2dev/networks/" + _svc.NetworkID + "/drives"))["data"];
                    return d != null && d.Type == Newtonsoft.Json.Linq.JTokenType.Array && d.Any(x => (string)x["account"] == "new@test" && (string)x["uuid"] == _svc.DriveID);
                }, 10000);
                net = _svc.NetworkID;
                drive = _svc.DriveID;
                Thread.Sleep(500);
                // Half a second later the service is still off, because the drive is not
                // authorised yet.
                Assert.False(_svc.ServiceStatus.IsEnabled);      // still waiting for the user
                _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + drive + "/AUTH"); // the user's browser
            });
            Assert.Equal("new@test", _svc.Account);
            // The server records the drive as authorised after the AUTH call.
            Assert.Contains("\"authorized\":true", _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + drive));
        }

        [Fact]
        public void Players_PairByCode_AddsPlayerToList()
        {
            EnableOnNewNetwork();
            var added = new List<WanPlayerStatusChangeEvent>();
            WANPlayerManager.WanPlayerStatusChangeEventHandler h = (o, e) => added.Add(e);
            _wan.WanPlayerStatusChanged += h;
            var id = Pair();
            _wan.WanPlayerStatusChanged -= h;

            // Pairing raises an Add event carrying the new player's id.
            Assert.Contains(added, e => e.Mode == PlayerChangeMode.Add && e.Status.PlayerID == id);
            var status = _wan.PlayerStatus.Single(p => p.PlayerID == id);
            Assert.Equal(WanPlayerOnlineState.Online, status.OnlineStatus);
            // A paired player with no channel assigned yet reports NullChannel.
            Assert.Equal(WANPlayerManager.NullChannel, _wan.GetChannelIndex(id));
        }

        [Fact]
        public void Players_AddByID_SetsChannelAndNameWithoutQuotes()
        {
            EnableOnNewNetwork();
            var id = Guid.NewGuid();
            // Adds a player by id with a drive-relative SMIL path and a name.
            var job = Run(WebRequestJobCategory.ConfigWAN, () => _wan.SetToWANAsync(id, "SignageDrive/PL/SMIL/index.smil", "Lobby's"));
            Assert.Equal(WebRequestJobStatus.Success, job.Status);

            // The channel index is the drive's root path plus the relative path given:
            // SignageDrive/PL/SMIL/index.smil becomes
            // /v2dev/drives/<drive>/root/SignageDrive/PL/SMIL/index.smil.
            Assert.Equal("/v2dev/drives/" + _svc.DriveID + "/root/SignageDrive/PL/SMIL/index.smil", _wan.GetChannelIndex(id));
            Assert.Equal("Lobbys", _wan.PlayerStatus.Single(p => p.PlayerID == id).PlayerName);   // no single quotes on the service
        }

        [Fact]
        public void Players_Rename_ChangesNameOnServer()
        {
            var net = EnableOnNewNetwork();
            var id = Pair("Hall");
            Assert.Equal("Hall", _wan.PlayerStatus.Single(p => p.PlayerID == id).PlayerName);
            // The new name is also stored on the server.
            Assert.Contains("\"name\":\"Hall\"", _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/players/" + id));
        }

        [Fact]
        public void Players_Unpair_RemovesPlayer()
        {
            var net = EnableOnNewNetwork();
            var id = Pair();
            var modes = new List<PlayerChangeMode>();
            WANPlayerManager.WanPlayerStatusChangeEventHandler h = (o, e) => { if (e.Status.PlayerID == id) modes.Add(e.Mode); };
            _wan.WanPlayerStatusChanged += h;
            var job = Run(WebRequestJobCategory.Unpair, () => _wan.UnpairAsync(id));
            _wan.WanPlayerStatusChanged -= h;

            Assert.Equal(WebRequestJobStatus.Success, job.Status);
            // Unpairing raises a Remove event for the player and drops it from the list.
            Assert.Contains(PlayerChangeMode.Remove, modes);
            Assert.DoesNotContain(_wan.PlayerStatus, p => p.PlayerID == id);
            // The server no longer knows the player.
            Assert.Contains("player not found", _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/players/" + id));
        }

        [Fact]
        public void Players_ListNetwork_ReadsEveryPlayer()
        {
            var a = Guid.NewGuid();
            var b = Guid.NewGuid();
            // The players are there before the login, so the refresh a login starts in the program's
            // PlayerManager sees the same list as this one.
            EnableOnNewNetwork(net =>
            {
                // Each player is posted directly, named P plus the first four characters of its
                // id, with an empty channel.
                foreach (var id in new[] { a, b })
                    _s.Call(HttpMethod.Post, "/v2dev/networks/" + net + "/players?player_uuid=" + id, "name", "P" + id.ToString().Substring(0, 4), "channel_index", "");
            });

            var job = Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync());
            Assert.Equal(WebRequestJobStatus.Success, job.Status);
            // Listing belongs to no single player, so the job's PlayerID is empty.
            Assert.Equal(Guid.Empty, job.PlayerID);
            // Compared without regard to order.
            Assert.Equal(new[] { a, b }.OrderBy(x => x), _wan.PlayerStatus.Select(p => p.PlayerID).OrderBy(x => x));
        }

        [Fact]
        public void Players_EmptyList404_IsSuccessAndDropsStalePlayers()
        {
            EnableOnNewNetwork();
            var id = Pair();
            // Deleting through the ALL path leaves the network with no players, so the next list
            // is answered with 404.
            _s.Call(HttpMethod.Post, "/v2dev/networks/ALL/players/" + id + "/DELETE");   // removed by another client

            var job = Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync());
            Assert.Equal(WebRequestJobStatus.Success, job.Status);
            // The 404 clears the previously paired player from the list.
            Assert.Empty(_wan.PlayerStatus);
        }

        [Fact]
        public void Errors_TokenExpired402_FailsUntilAuthorisedAgain()
        {
            var net = EnableOnNewNetwork();
            // The server answers this network's requests with 402 until the drive is authorised
            // again.
            _s.Server.ExpireToken(net);

            var job = Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync());
            Assert.Equal(WebRequestJobStatus.Fail, job.Status);
            // The error type sits on the job's sub-task result, not on the job itself.
            Assert.Equal(WebRequestJobErrorType.TokenExpired, job.SubTask.JobResult.ErrorType);

            // Authorising the drive again is enough for the next list to succeed.
            _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + _svc.DriveID + "/AUTH");
            Assert.Equal(WebRequestJobStatus.Success, Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync()).Status);
        }

        [Fact]
        public void Errors_ServerHangsOrDown_FailWithTimeoutOrUnknown()
        {
            EnableOnNewNetwork();
            // A started listener takes connections but never answers, so with the timeout at one
            // second the request times out.
            var hang = new TcpListener(IPAddress.Loopback, 0);
            hang.Start();
            var timeout = SAWebConstants.DefaultWebRequestTimeout;
            try
            {
                SAWebConstants.DefaultWebRequestTimeout = 1;
                WeblibServer.PointAt(((IPEndPoint)hang.LocalEndpoint).Port);
                var job = Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync());
                Assert.Equal(WebRequestJobStatus.Fail, job.Status);
                Assert.Equal(WebRequestJobErrorType.ServerQueryTimeout, job.SubTask.JobResult.ErrorType);

                // Nothing listens on a newly freed port, so the connection is refused, and this is
                // reported as Unknown.
                WeblibServer.PointAt(WeblibServer.FreePort());
                job = Run(WebRequestJobCategory.HeartBeat, () => _wan.GetPlayersAsync());
                Assert.Equal(WebRequestJobStatus.Fail, job.Status);
                Assert.Equal(WebRequestJobErrorType.Unknown, job.SubTask.JobResult.ErrorType);
            }
            finally
            {
                // The timeout and the signage port are restored so later tests in the collection
                // reach the fixture server.
                SAWebConstants.DefaultWebRequestTimeout = timeout;
                WeblibServer.PointAt(_s.Port);
                hang.Stop();
            }
        }

        [Fact]
        public void Upload_FilesLandOnDrive_AndMediaWebPathNamesThem()
        {
            EnableOnNewNetwork();
            // Script files go to the SMIL folder and media files to its media subfolder.
            var entity = new SAWebUploadFileEntity("SignageDrive/PL1/SMIL", "SignageDrive/PL1/SMIL/media");
            // The local x.smil is uploaded as index.smil; the null id and etag mark it as a new
            // file.
            entity.AddScriptFile(TempFile("x.smil", "<smil>one</smil>"), new SAWebUploadFileInfo("index.smil", null, null));
            entity.AddMediaFile(TempFile("photo.png", "PNG"), new SAWebUploadFileInfo("a.png", null, null));
            var done = new List<SAWebFileUploadStateChangeEventArgs>();
            // The handler locks because the upload events may come from other threads.
            SAWebServiceManager.SAWebFileUploadStateChangeEventHandler h = (o, e) => { lock (done) done.Add(e); };
            _svc.SAWebFileUploadStatusChanged += h;
            try { Assert.True(_svc.UploadFile(entity, new CancellationTokenSource())); }
            finally { _svc.SAWebFileUploadStatusChanged -= h; }

            Assert.DoesNotContain(done, e => e.IsFault);
            // Events with an UploadFileID are the finished files, script first and then media, and
            // SourceFilePath holds the uploaded name, not the local path.
            Assert.Equal(new[] { "index.smil", "a.png" }, done.Where(e => e.UploadFileID != "" && e.UploadFileID != null).Select(e => e.SourceFilePath));
            Assert.Equal("<smil>one</smil>", Encoding.UTF8.GetString(_s.Server.GetFile(_svc.DriveID, "SignageDrive/PL1/SMIL/index.smil")));

            // GetMediaWebPath gives a URL on the server whose path, after the drive's root prefix,
            // is where the media file can be fetched.
            var url = new Uri(_svc.GetMediaWebPath("PL1", "a.png"));
            Assert.Equal("127.0.0.1", url.Host);
            var prefix = "/v2dev/drives/" + _svc.DriveID + "/root/";
            Assert.StartsWith(prefix, url.AbsolutePath);
            Assert.Equal("PNG", Encoding.UTF8.GetString(_s.Server.GetFile(_svc.DriveID, url.AbsolutePath.Substring(prefix.Length))));
        }

        [Fact]
        public void Upload_Again_ReplacesOldFolderAndCopiesUnchangedFiles()
        {
            EnableOnNewNetwork();
            var smil = TempFile("x.smil", "<smil>one</smil>");
            var png = TempFile("b.png", "PNG");
            var ids = new Dictionary<string, SAWebFileUploadStateChangeEventArgs>();
            var steps = new List<string>();
            SAWebServiceManager.SAWebFileUploadStateChangeEventHandler h = (o, e) =>
            {
                // Keeps the last event with an id for each uploaded name; steps records every
                // description.
                if (!string.IsNullOrEmpty(e.UploadFileID)) ids[e.SourceFilePath] = e;
                steps.Add(e.Description);
            };
            _svc.SAWebFileUploadStatusChanged += h;
            try
            {
                var first = new SAWebUploadFileEntity("SignageDrive/PL2/SMIL", "SignageDrive/PL2/SMIL/media");
                first.AddScriptFile(smil, new SAWebUploadFileInfo("index.smil", null, null));
                first.AddMediaFile(png, new SAWebUploadFileInfo("b.png", null, null));
                Assert.True(_svc.UploadFile(first, new CancellationTokenSource()));

                File.WriteAllText(smil, "<smil>two</smil>");
                // Clearing steps leaves only the second upload's steps to check.
                steps.Clear();
                var again = new SAWebUploadFileEntity("SignageDrive/PL2/SMIL", "SignageDrive/PL2/SMIL/media");
                // A changed file comes without its old ID (as ExportDataProvider hands it over); an unchanged one with it.
                again.AddScriptFile(smil, new SAWebUploadFileInfo("index.smil", null, null));
                // The unchanged PNG carries the id and etag from the first upload.
                again.AddMediaFile(png, new SAWebUploadFileInfo("b.png", ids["b.png"].UploadFileID, ids["b.png"].UploadFileEtag));
                Assert.True(_svc.UploadFile(again, new CancellationTokenSource()));
            }
            finally { _svc.SAWebFileUploadStatusChanged -= h; }

            Assert.Equal("<smil>two</smil>", Encoding.UTF8.GetString(_s.Server.GetFile(_svc.DriveID, "SignageDrive/PL2/SMIL/index.smil")));
            Assert.Equal("PNG", Encoding.UTF8.GetString(_s.Server.GetFile(_svc.DriveID, "SignageDrive/PL2/SMIL/media/b.png")));
            // The changed script is uploaded again under its local name, while the PNG's upload
            // step is absent.
            Assert.Contains("Upload the file: \"x.smil\"", steps);
            Assert.DoesNotContain("Upload the file: \"b.png\"", steps);     // copied on the server
        }

        [Fact]
        public void Merge_PlayerSmilGetsNewMediaAndPlayerIsRepaired()
        {
            var net = EnableOnNewNetwork();
            // A player SMIL whose state data holds __url001, referenced by a prefetch.
            var playerSmil =
                "<smil><head><layout><root-layout/></layout><state><data><__url001>x</__url001></data></state></head>\n" +
                "<body><par><seq><prefetch src=\"{__url001}\"/></seq></par></body></smil>";
            var a = new SAWebUploadFileEntity("SignageDrive/CH/SMIL", "SignageDrive/CH/SMIL/media");
            a.AddScriptFile(TempFile("a.smil", playerSmil), new SAWebUploadFileInfo("index.smil", null, null));
            Assert.True(_svc.UploadFile(a, new CancellationTokenSource()));
            var id = Guid.NewGuid();
            // Assigns a new player to the player SMIL under the name Shop.
            Assert.Equal(WebRequestJobStatus.Success, Run(WebRequestJobCategory.ConfigWAN, () => _wan.SetToWANAsync(id, "SignageDrive/CH/SMIL/index.smil", "Shop")).Status);

            var b = new SAWebUploadFileEntity("SignageDrive/PL3/SMIL", "SignageDrive/PL3/SMIL/media");
            b.AddScriptFile(TempFile("b.smil", "<smil/>"), new SAWebUploadFileInfo("index.smil", null, null));
            b.AddMediaFile(TempFile("c.png", "PNG"), new SAWebUploadFileInfo("c.png", null, null));
            Assert.True(_svc.UploadFile(b, new CancellationTokenSource()));

            // Merges playlist b's media into the player's SMIL for this player id and name.
            Assert.True(_svc.MergeFile(b, id, "Shop", new CancellationTokenSource()));

            // The merged file is written next to the player SMIL as index_ plus the player id.
            var merged = Encoding.UTF8.GetString(_s.Server.GetFile(_svc.DriveID, "SignageDrive/CH/SMIL/index_" + id + ".smil"));
            // The new media URL goes under __urlNew001, the prefetch points at it, and a
            // swap_region region is added.
            Assert.Contains("<__urlNew001>" + _svc.GetMediaWebPath("PL3", "c.png") + "</__urlNew001></data>", merged);
            Assert.Contains("<prefetch src=\"{__urlNew001}\"", merged);
            Assert.Contains("region=\"swap_region\"", merged);
            var player = _s.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/players/" + id);
            // The player is pointed at the merged file and keeps its name.
            Assert.Contains("SignageDrive/CH/SMIL/index_" + id + ".smil\"", player);
            Assert.Contains("\"name\":\"Shop\"", player);
        }
    }
}
