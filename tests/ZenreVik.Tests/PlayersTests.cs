/*
 * Exercises the player managers from the outside: LAN players are added by address, found by
 * search, given passwords, renamed, upgraded and followed as they go online, idle or missing,
 * using StandInPlayer.Player instances on loopback. PlayersLan holds the shared setup: it
 * registers the profiles from SignConfig.xml, starts the LAN manager once per process, and offers
 * polling and status helpers that the tests call in that order. PlayersScenarios runs inside a
 * ManagersTestDomain so that the player list, passwords and playlist groups can be checked across
 * a restart. PlayersWanTests pairs players through a WeblibServer and checks that cloud and LAN
 * entries are merged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Configuration;
using ZennoLix.Sign.Model;
using ZennoLix.Utility;
using ZennoLix.Weblib;

namespace ZenreVik.Tests
{
    /// <summary>The LAN manager as the program sets it up (PlayerManager.Configuration), against stand-in players.</summary>
    internal static class PlayersLan
    {
        /// <summary>
        /// Guards _started so that only one caller configures and starts the process-wide LAN
        /// manager, even when test classes run in parallel.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _started;

        /// <summary>
        /// Each call opens a new resource stream, and the caller disposes it, so each reader gets
        /// its own stream positioned at the start.
        /// </summary>
        public static Stream SignConfig()
        {
            return Assembly.Load("ZenreVik").GetManifestResourceStream("ZenreVik.SignConfig.xml");
        }

        /// <summary>Registers the player profiles of SignConfig.xml the way PlayerManager.Configuration does.</summary>
        public static void Configure(LANPlayerManager lan)
        {
            using (var s = SignConfig())
            {
                // Starts from None and ORs in each profile's InternalType, so the model filter
                // ends up as the union of every registered type; with no profiles it stays None.
                var flag = DeviceType.None;
                foreach (var p in PlayerProfilePool.GetProfilePool(s).Profiles.Select(x => x.Profile))
                {
                    // Both version bounds are passed as 0.0 for every profile.
                    lan.AddPlayerProfile(p.InternalType, p.FamilyUuid, p.FamilyUuidPrefixByteCount, new List<string>(p.CompatibleModels),
                        DeviceVersion.Parse("0.0"), DeviceVersion.Parse("0.0"));
                    flag |= p.InternalType;
                }
                lan.SetModelFilter(flag);
            }
        }

        /// <summary>
        /// Returns the singleton and, on the first call only, configures it and calls Startup.
        /// </summary>
        public static LANPlayerManager Shared()
        {
            lock (Gate)
            {
                var lan = LANPlayerManager.GetInstance();
                if (!_started)
                {
                    Configure(lan);
                    lan.Startup();
                    // This is set only after Startup returns, so if Configure or Startup throws,
                    // the next caller tries again.
                    _started = true;
                }
                return lan;
            }
        }

        public static StandInPlayer.Player StartPlayer(string name, string password, string model = "EchoG1")
        {
            // Binding to port 0 lets the OS pick a free loopback port, which is read back and then
            // released so that the player can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // A fresh temp folder per player keeps storage from different tests and runs apart.
            var dir = Path.Combine(Path.GetTempPath(), "players-" + Guid.NewGuid().ToString("N"));
            // Only the last 12 hex digits are random, so each player has a unique id while sharing
            // the same leading 10 bytes.
            var uuid = new Guid("6d33fe72-05fc-11dd-b015-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var player = new StandInPlayer.Player(port, Path.Combine(dir, "storage"), uuid, model, "2.0.1", name, password);
            player.Start();
            return player;
        }

        /// <summary>
        /// Polls every 200 ms until the deadline passes, then checks one last time, so a condition
        /// that becomes true during the final sleep still counts; with 20 seconds that is roughly
        /// 100 polls plus the last check.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        /// <summary>
        /// Returns null when the LAN manager has no status for that id.
        /// </summary>
        public static LANPlayerStatus Status(LANPlayerManager lan, Guid id)
        {
            return lan.PlayerStatus.FirstOrDefault(s => s.Uuid == id);
        }

        public static LANPlayerStatus Add(LANPlayerManager lan, StandInPlayer.Player player)
        {
            // Blocks on the task, and the assertion carries the manager's error text into the test
            // failure.
            var result = lan.AddPlayerAsync("127.0.0.1", player.Port, null).Result;
            Assert.False(result.IsFault, result.Error);
            return result.Status;
        }

        /// <summary>The player manager of the UI over the shared LAN manager; adds the player as the main page does.</summary>
        public static PlayerManager Players(StandInPlayer.Player player, out PlayerStatus2 status)
        {
            // Makes sure the LAN manager is configured and started before the UI-level manager
            // adds a LAN player through it.
            Shared();
            var pm = PlayerManager.GetInstance();
            var result = pm.AddLanPlayerAsync("127.0.0.1", player.Port, null).Result;
            Assert.False(result.IsFault, result.Error);
            // The status returned is the object the manager keeps updating, which is why callers
            // poll its fields instead of fetching it again.
            Assert.True(pm.GetPlayerStatus(player.Uuid, out status));
            return pm;
        }
    }

    public class PlayersLanTests
    {
        [Fact]
        public void AddByAddress_ComesOnlineWithIdModelNameAndFirmwareFromDescription()
        {
            var player = PlayersLan.StartPlayer("Hall", "");
            try
            {
                PlayerStatus2 status;
                PlayersLan.Players(player, out status);
                Assert.Equal(PlayerCategory.LAN, status.Category);
                Assert.Equal("EchoG1", status.LanStatus.Model);
                Assert.Equal(DeviceType.EchoG1, status.DeviceType);
                // Online state and firmware arrive after the add, so both are polled together; the
                // model and type asserted above are already set when the add returns.
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online && status.FirmwareVersion == "2.0.1", 20));
                Assert.Equal("Hall", status.Name);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Refresh_FindsAPlayerNeverAdded_ByItsSearchAnswer_AndItComesOnline()
        {
            var player = PlayersLan.StartPlayer("Found", "");
            try
            {
                var pm = PlayerManager.GetInstance();
                PlayersLan.Shared();
                PlayerStatus2 status;
                // Confirms the player is unknown before the refresh, so only the search can have
                // added it.
                Assert.False(pm.GetPlayerStatus(player.Uuid, out status));
                Assert.Equal("127.0.0.1", ZennoLix.Net.UpnpDiscoverManager.SearchAddress);   // the run's SSDP_ADDRESS
                // Points discovery at the port where the player answers search requests, so
                // RefreshPlayer's search reaches this player and no other.
                ZennoLix.Net.UpnpDiscoverManager.SearchPort = player.AnswerSearches(0);

                // Wait returns false on a 30-second timeout, which fails the test instead of
                // hanging it.
                Assert.True(pm.RefreshPlayer().Wait(30000));
                Assert.True(pm.GetPlayerStatus(player.Uuid, out status));
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 20));
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void AddByAddress_NothingThere_Fails()
        {
            var lan = PlayersLan.Shared();
            var player = PlayersLan.StartPlayer("Gone", "");
            // Stopping right away leaves a port that nothing listens on, so the add must fail and
            // give no status.
            player.Stop();
            var result = lan.AddPlayerAsync("127.0.0.1", player.Port, null).Result;
            Assert.True(result.IsFault);
            Assert.Null(result.Status);
        }

        [Fact]
        public void AddByAddress_ModelOfNoProfile_IsNotSupported()
        {
            var lan = PlayersLan.Shared();
            // The model belongs to no registered profile, so the add is refused and no status
            // entry is created for it.
            var player = PlayersLan.StartPlayer("Other", "", "SomeOtherModel");
            try
            {
                var result = lan.AddPlayerAsync("127.0.0.1", player.Port, null).Result;
                Assert.True(result.IsFault);
                Assert.DoesNotContain(lan.PlayerStatus, s => s.Uuid == player.Uuid);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Password_WrongIsInvalid_RightGoesOnline_SilentPlayerGoesMissing()
        {
            var player = PlayersLan.StartPlayer("Locked", "secret");
            try
            {
                PlayerStatus2 status;
                var pm = PlayersLan.Players(player, out status);
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.InvalidPassword, 20));

                // Refused while the first look at the player is still queued, as when typed too soon.
                Assert.True(PlayersLan.WaitFor(() => pm.SetLanPlayerPassword(player.Uuid, "secret"), 10));
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 20));

                // The player stops answering; its last contact is made two minutes old, so the
                // online monitor's next look finds it missing rather than idle.
                player.Stop();
                // The time fields have non-public setters, so they are written through reflection.
                SetInternal(status.LanStatus, "LastOnlineTime", DateTime.Now.AddMinutes(-3));
                SetInternal(status.LanStatus, "LastMoniterTime", DateTime.Now.AddMinutes(-2));
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Missing && status.IsOffline, 30));
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void SilentPlayerSeenLately_IsIdleNotMissing()
        {
            var lan = PlayersLan.Shared();
            var player = PlayersLan.StartPlayer("Nap", "");
            try
            {
                PlayersLan.Add(lan, player);
                // Status is looked up again on each poll because it may be null until the add has
                // registered the player.
                Assert.True(PlayersLan.WaitFor(() => PlayersLan.Status(lan, player.Uuid).OnlineState == OnlineState.Online, 20));
                player.Stop();
                var status = PlayersLan.Status(lan, player.Uuid);
                // The monitor looks at a player once a minute; a look while the add's locate is still running adds
                // no job, so the last look is set back until the silent player is seen.
                Assert.True(PlayersLan.WaitFor(() =>
                {
                    if (status.OnlineState == OnlineState.Idle) return true;
                    SetInternal(status, "LastMoniterTime", DateTime.Now.AddMinutes(-2));
                    return false;
                }, 30), status.OnlineState.ToString());
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Rename_ConfigureJobRenamesThePlayerAndTheListShowsIt()
        {
            var player = PlayersLan.StartPlayer("Old name", "");
            // Guarded by a lock because the handler may fire on another thread while the test
            // reads the list.
            var seen = new List<string>();
            PlayerManager.PlayerStatusChangeEventHandler h = (s, e) =>
            {
                // The main page's list takes Add, Update and Remove.
                if (e.PlayerID == player.Uuid && e.Mode == PlayerChangeMode.Update) lock (seen) seen.Add(e.Status.Name);
            };
            PlayerManager.GetInstance().PlayerStatusChanged += h;
            try
            {
                PlayerStatus2 status;
                var pm = PlayersLan.Players(player, out status);
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 20));

                // The configure job takes key/value settings; here it sets only the player's name.
                Assert.True(pm.LanJobConfigure(player.Uuid, new Dictionary<string, string> { { "playername", "Lobby" } }));
                Assert.True(PlayersLan.WaitFor(() => status.Name == "Lobby", 20));
                // Checks that the name reached the player itself and not just the manager's view.
                Assert.Equal("Lobby", player.Name);
                lock (seen) Assert.Contains("Lobby", seen);
            }
            finally
            {
                // The manager is a singleton, so the handler is removed here; otherwise it would
                // keep firing in later tests.
                PlayerManager.GetInstance().PlayerStatusChanged -= h;
                player.Stop();
            }
        }

        /// <summary>Starts the upgrade as the player status dialog does, once the player is online, and
        /// returns the job's Done states once there is one.</summary>
        static List<JobState> Upgrade(StandInPlayer.Player player, string firmware, int seconds, out PlayerStatus2 status)
        {
            var done = new List<JobState>();
            PlayerManager.PlayerStatusChangeEventHandler h = (s, e) =>
            {
                // What the player status dialog waits for.
                if (e.PlayerID == player.Uuid && e.Mode == PlayerChangeMode.Done) lock (done) done.Add(e.Status.JobStatus);
            };
            PlayerManager.GetInstance().PlayerStatusChanged += h;
            try
            {
                var pm = PlayersLan.Players(player, out status);
                // A lambda cannot capture an out parameter, so the status is copied to a local
                // before it is polled.
                var s2 = status;
                Assert.True(PlayersLan.WaitFor(() => s2.OnlineStatus == OnlineState.Online, 20));

                Assert.True(pm.LanJobUpgrade(player.Uuid, firmware));
                // The caller chooses the timeout: 170 seconds for a full transfer and reboot, 60
                // for a package that fails.
                Assert.True(PlayersLan.WaitFor(() => { lock (done) return done.Count > 0; }, seconds));
                // Returns a copy taken under the lock, so later events cannot change the list the
                // test inspects.
                lock (done) return done.ToList();
            }
            finally
            {
                PlayerManager.GetInstance().PlayerStatusChanged -= h;
            }
        }

        [Fact]
        public void Upgrade_SendsTheFirmwareFile_PlayerRebootsAndJobCompletes()
        {
            var player = PlayersLan.StartPlayer("Fw", "");
            var firmware = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pkg");
            // 300000 bytes of varying content, where each byte is i*7 truncated, e.g. i=37 gives
            // 259, which becomes 3, so a byte-for-byte comparison can catch reordered or dropped
            // data.
            File.WriteAllBytes(firmware, Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray());
            try
            {
                PlayerStatus2 status;
                var done = Upgrade(player, firmware, 170, out status);
                Assert.True(done.Contains(JobState.Completed), status.LanStatus.Log);
                Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(player.ReceivedFirmware));
                Assert.Equal(1, player.RebootCount);
                // The player's temporary package file must not be left in its storage after the
                // upgrade.
                Assert.False(File.Exists(Path.Combine(player.Storage, "__update.pkg")));
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Upgrade_PackageMovedAfterItWasPicked_JobFails()
        {
            var player = PlayersLan.StartPlayer("Moved", "");
            try
            {
                PlayerStatus2 status;
                // The path is never created, so the job is started with a package that no longer
                // exists.
                var done = Upgrade(player, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pkg"), 60, out status);
                Assert.Equal(JobState.Failed, Assert.Single(done));
                // A failed job must not reboot the player.
                Assert.Equal(0, player.RebootCount);
            }
            finally { player.Stop(); }
        }

        /// <summary>
        /// GetProperty finds only public properties, while GetSetMethod(true) also returns a
        /// private or internal setter; an unknown property name throws a NullReferenceException.
        /// </summary>
        internal static void SetInternal(object target, string property, object value)
        {
            target.GetType().GetProperty(property).GetSetMethod(true).Invoke(target, new[] { value });
        }
    }

    /// <summary>
    /// Code run in ZenreVik.Tests.EntryHost.exe, where Settings finds the product and its data
    /// folder (see ManagersTestDomain); PLAYER_PORT and PLAYER_ID name the stand-in player.
    /// </summary>
    public static class PlayersScenarios
    {
        /// <summary>
        /// Both values are read from the environment on each access, and an unset variable throws.
        /// </summary>
        static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("PLAYER_PORT")); } }
        static Guid Id { get { return Guid.Parse(Environment.GetEnvironmentVariable("PLAYER_ID")); } }

        /// <summary>ManagerService's order for the managers the players need.</summary>
        static PlayerManager Start()
        {
            var s = Settings.GetInstance();
            var pm = PlayerManager.GetInstance();
            pm.Configuration();
            PlaylistManager.GetInstance().Startup(s.PlaylistDir);
            pm.Startup();
            PlayerGroupManager.GetInstance().Startup();
            return pm;
        }

        static void Close()
        {
            // Closes in the reverse of the start order.
            PlayerGroupManager.GetInstance().Close();
            PlaylistManager.GetInstance().Close();
            PlayerManager.GetInstance().Close();
        }

        public static void AddWithPassword()
        {
            var pm = Start();
            Assert.False(pm.AddLanPlayerAsync("127.0.0.1", Port, null).Result.IsFault);
            // Retried for up to 10 seconds because the password is refused while the first look at
            // the player is still queued.
            Assert.True(PlayersLan.WaitFor(() => pm.SetLanPlayerPassword(Id, "pw1"), 10));
            PlayerStatus2 status;
            Assert.True(pm.GetPlayerStatus(Id, out status));
            Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 20));
            Close();
        }

        /// <summary>
        /// Starts the managers again with no add, so the player must come back from what the
        /// earlier run left in the data folder.
        /// </summary>
        public static void ListedAfterRestart()
        {
            var pm = Start();
            PlayerStatus2 status;
            Assert.True(pm.GetPlayerStatus(Id, out status));
            // The password is back in clear in memory even though the stored file does not hold it
            // as plain element text.
            Assert.Equal("pw1", status.LanStatus.Password);
            Assert.Equal("Kept", status.Name);
            Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 30));
            Close();
        }

        public static void AssignMovesPlayerBetweenPlaylists()
        {
            Start();
            var playlists = PlaylistManager.GetInstance();
            var groups = PlayerGroupManager.GetInstance();
            var a = playlists.CreatePlaylist("A", PlaylistFuncFilter.NoFuncFilter);
            var b = playlists.CreatePlaylist("B", PlaylistFuncFilter.NoFuncFilter);
            // A random id is enough here: groups track ids only, and no player is contacted.
            var player = Guid.NewGuid();
            var moves = new List<Tuple<Guid, Guid>>();
            groups.PlayerGroupChanged += (o, e) => { if (e.PlayerID == player) moves.Add(Tuple.Create(e.From, e.To)); };

            playlists.AddPlayer(a.GUID, player);
            Assert.Equal(a.GUID, groups.GetGroupID(player));
            // Adding to B while the player is in A takes it out of A first, which is recorded as a
            // move from A to empty and then from empty to B.
            playlists.AddPlayer(b.GUID, player);
            Assert.Equal(b.GUID, groups.GetGroupID(player));
            Assert.Empty(groups.GetAssignedPlayersByID(a.GUID));
            Assert.Equal(new[] { player }, groups.GetAssignedPlayersByID(b.GUID));
            Assert.Contains(Tuple.Create(a.GUID, Guid.Empty), moves);
            Assert.Equal(Tuple.Create(Guid.Empty, b.GUID), moves.Last());

            // Removing a playlist unassigns its players instead of moving them elsewhere.
            playlists.RemovePlaylist(b.GUID);
            Assert.Equal(Guid.Empty, groups.GetGroupID(player));
            Assert.DoesNotContain(player, groups.GetAllAssignedPlayersID());
            Close();
        }
    }

    public class PlayersHistoryTests
    {
        [Fact]
        public void PlayerList_SurvivesRestart_WithPasswordStoredEncrypted()
        {
            var player = PlayersLan.StartPlayer("Kept", "pw1");
            // The scenarios read these variables inside the domain to find the player.
            Environment.SetEnvironmentVariable("PLAYER_PORT", player.Port.ToString());
            Environment.SetEnvironmentVariable("PLAYER_ID", player.Uuid.ToString());
            try
            {
                using (var d = new ManagersTestDomain())
                {
                    d.Run(PlayersScenarios.AddWithPassword);
                    // The first Run has finished, so the files it left under the domain's data
                    // folder can be inspected.
                    var text = File.ReadAllText(Path.Combine(d.DataHome, "ZenreVik", "players"));
                    Assert.Contains(player.Uuid.ToString(), text);
                    // The password must not appear as the plain text content of an XML element.
                    Assert.DoesNotContain(">pw1<", text);
                    // Players added by address are also listed in a file of their own.
                    Assert.Contains(player.Uuid.ToString(), File.ReadAllText(Path.Combine(d.DataHome, "ZenreVik", "ManualAddPlayers")));

                    // A second Run starts the managers again in the same domain, which acts as the
                    // restart.
                    d.Run(PlayersScenarios.ListedAfterRestart);
                }
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void PlayerGroups_AssigningToAPlaylistTakesThePlayerOffAnother()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(PlayersScenarios.AssignMovesPlayerBetweenPlaylists);
            }
        }

        [Fact]
        public void ProductProfile_ListsTheModelsOfItsPlayerTypes_UnknownProductGetsNone()
        {
            PlayerProfilePool pool;
            // GetProfilePool reads the stream, so a new stream is opened for each later read.
            using (var s = PlayersLan.SignConfig()) pool = PlayerProfilePool.GetProfilePool(s);
            using (var s = PlayersLan.SignConfig())
            {
                var product = ProductProfileFactory.GetProfile(s, "ZenreVik", pool);
                Assert.Contains(product.PlayerProfiles, p => p.Name == "EchoG1" && p.DeviceType == DeviceType.EchoG1);
            }
            using (var s = PlayersLan.SignConfig())
            {
                var none = ProductProfileFactory.GetProfile(s, "NoSuchProduct", pool);
                Assert.Empty(none.PlayerProfiles);
                // An unknown product yields an empty profile with no players and an empty upgrade
                // code.
                Assert.Equal(Guid.Empty, none.UpgradeCode);
            }
        }
    }
}

namespace ZenreVik.Tests
{
    /// <summary>
    /// The collection shares one WeblibServer across its tests, and tests in the same collection do
    /// not run in parallel.
    /// </summary>
    [Collection("Weblib")]
    public class PlayersWanTests
    {
        readonly WeblibServer _s;

        public PlayersWanTests(WeblibServer s)
        {
            _s = s;
            // Sends the cloud client's requests to this server's port.
            WeblibServer.PointAt(s.Port);
        }

        /// <summary>Turns the cloud service on for the network, as the Tools menu does.</summary>
        void Enable(string network)
        {
            var svc = SAGoogleServiceManager.GetInstance();
            // Disabling first makes each Enable a fresh sign-in, which the test relies on when it
            // calls Enable a second time.
            svc.Disable();
            SAWebConstants.NetworkName = network;
            SAWebConstants.NetworkPassword = "pw";
            SAWebConstants.DriveAccount = "a@test";
            Assert.True(svc.Enable());
            Assert.True(PlayersLan.WaitFor(() => svc.ServiceStatus.IsEnabled && svc.ServiceStatus.IsConnect, 15));
        }

        [Fact]
        public void WanPlayers_PairedByCode_MergedWithLanOnes_CloudNamesFollowLanNames()
        {
            var player = PlayersLan.StartPlayer("Lobby", "");
            try
            {
                PlayerStatus2 status;
                var pm = PlayersLan.Players(player, out status);
                Assert.True(PlayersLan.WaitFor(() => status.OnlineStatus == OnlineState.Online, 20));

                var network = "net-" + Guid.NewGuid().ToString("N");
                // Creates the network on the server and takes its uuid, which the drive and AUTH
                // calls below need.
                var net = (string)Newtonsoft.Json.Linq.JObject.Parse(_s.Call(System.Net.Http.HttpMethod.Post, "/v2dev/networks", "name", network, "password", "pw"))["data"]["uuid"];
                var drive = (string)Newtonsoft.Json.Linq.JObject.Parse(_s.Call(System.Net.Http.HttpMethod.Post, "/v2dev/networks/" + net + "/drives", "account", "a@test", "type", "google"))["data"];
                _s.Call(System.Net.Http.HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + drive + "/AUTH");
                Enable(network);

                // The LAN player and a player seen only by the cloud, both paired by their codes.
                var cloudOnly = Guid.NewGuid();
                _s.Server.AddDevice(player.Uuid, "314159");
                _s.Server.AddDevice(cloudOnly, "271828");
                pm.Pair("314159");
                pm.Pair("271828");
                PlayerStatus2 cloud = null;
                Assert.True(PlayersLan.WaitFor(() => pm.GetPlayerStatus(cloudOnly, out cloud) && cloud.Category == PlayerCategory.WAN, 30));
                Assert.Null(cloud.LanStatus);
                // The LAN player switches to the WAN category once paired but keeps its LAN
                // status, so it is one merged entry.
                Assert.True(PlayersLan.WaitFor(() => status.Category == PlayerCategory.WAN && status.WanStatus != null, 30));
                Assert.NotNull(status.LanStatus);
                // One entry for each id, so pairing did not duplicate the LAN player.
                Assert.Equal(2, pm.Players.Count(p => p.ID == player.Uuid || p.ID == cloudOnly));

                // Before the next sign-in, the cloud name has not yet taken the LAN name.
                Assert.NotEqual("Lobby", status.WanStatus.PlayerName);

                // At the next sign-in the network's players are listed again and the cloud takes
                // the name the player has on the LAN.
                Enable(network);
                Assert.True(PlayersLan.WaitFor(() => WANPlayerManager.GetInstance().PlayerStatus.Any(p => p.PlayerID == player.Uuid && p.PlayerName == "Lobby"), 30));
                Assert.Equal("Lobby", status.Name);
            }
            finally { player.Stop(); }
        }
    }
}
