using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Synchronizer;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Export to LAN players (stand-in players) through ContentSynchronizer, called as MainWindow
    /// calls it: Synchronize(playlist, players, callback), CancelPlaylistExport, RetryFailExport.
    /// </summary>
    [Collection("Export")]
    public class ExportLanTests
    {
        [Fact]
        public void Lan_FilesLandOnThePlayer_ItPlaysIndex_StatusEndsInSuccess()
        {
            // The player gets the default model EchoG1.
            var player = ExportLanEnv.StartOnline("Lobby");
            try
            {
                var plst = ExportTestEnv.MakePlaylist();
                var seen = ExportLanEnv.Record(plst.GUID, () =>
                    ExportTestEnv.Synchronizer.Synchronize(plst, new[] { player.Uuid }, null));

                // The last recorded status must be success, and a processing status must have been
                // recorded on the way.
                Assert.Equal(ProcessingStatus.export_success, seen.Last());
                Assert.Contains(ProcessingStatus.export_processing, seen);
                // index.smil lands at the storage root and the media files under a media folder.
                Assert.True(File.Exists(Path.Combine(player.Storage, "index.smil")));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(player.Storage, "media")));
                // Playing holds the FullName-style path the player was last told to play.
                Assert.Equal("/index.smil", player.Playing);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Lan_EchoG2_SecondPlaylistSentAfterTheFirst_ItsIndexStaysOnThePlayer()
        {
            // EchoG2 players take the new files, play them, then delete what was there before.
            var player = ExportLanEnv.StartOnline("Echo", "EchoG2");
            try
            {
                // Path of the index on the player's storage, compared after each send.
                var index = Path.Combine(player.Storage, "index.smil");
                // The second holds one more image, so its index.smil differs in size: the job keeps a file of the
                // same size and second on the player, and two index files may be written in one second.
                var more = Path.Combine(ModelTestEnv.NewDir("media"), "more.jpg");
                // A 32 by 18 image, added as a 5-second item so the second playlist differs from
                // the first.
                ModelTestEnv.SaveImage(more, 32, 18);
                var second = new ZennoLix.Sign.Model.Playloops.ImagePlayitem { FilePath = new Uri(more).AbsoluteUri, Duration = 5 };
                // Two sends in order: a plain playlist, then one with the extra image.
                foreach (var plst in new[] { ExportTestEnv.MakePlaylist(), ExportTestEnv.MakePlaylist(second) })
                {
                    var seen = ExportLanEnv.Record(plst.GUID, () => ExportTestEnv.Synchronizer.Synchronize(plst, new[] { player.Uuid }, null));
                    Assert.Equal(ProcessingStatus.export_success, seen.Last());
                    // The index.smil the program built for this playlist sits in
                    // DataDir/Sync/<cache folder>; Single also asserts there is exactly one.
                    var sent = Directory.GetFiles(Path.Combine(Settings.GetInstance().DataDir, "Sync", plst.GetPlaylistCacheFolderName()),
                        "index.smil", SearchOption.AllDirectories).Single();
                    Assert.True(File.Exists(index));
                    // After the second send the player's index must match the second playlist's,
                    // so deleting the earlier files did not remove the new index.
                    Assert.Equal(File.ReadAllText(sent), File.ReadAllText(index));
                }
                Assert.Equal("/index.smil", player.Playing);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Lan_CancelStopsARunningJob_RetrySendsItAgain()
        {
            var player = ExportLanEnv.StartOnline("Hall");
            try
            {
                // The player is assigned to the playlist through PlaylistManager before the send.
                var plst = ExportLanEnv.MakeAssignedPlaylist(player.Uuid);
                var sync = ExportTestEnv.Synchronizer;
                List<ProcessingStatus> seen;
                // The player answers nothing while the test holds it, so the job stays running.
                Monitor.Enter(player);
                try
                {
                    // Record calls this action on the test thread, which holds the monitor the
                    // whole time, so the job cannot finish before the cancel.
                    seen = ExportLanEnv.Record(plst.GUID, () =>
                    {
                        sync.Synchronize(plst, new[] { player.Uuid }, null);
                        // The cancel waits for export_processing, so it hits a running job rather
                        // than a queued one.
                        Assert.True(PlayersLan.WaitFor(() => ExportLanEnv.State(plst.GUID) == ProcessingStatus.export_processing, 30));
                        sync.CancelPlaylistExport(plst.GUID);
                    });
                }
                finally { Monitor.Exit(player); }
                Assert.Equal(ProcessingStatus.cancel, seen.Last());
                // A cancelled job ends in cancel, with no failure reported on the way.
                Assert.DoesNotContain(ProcessingStatus.export_fail, seen);
                // Playing is still null: the player was never told to play.
                Assert.Null(player.Playing);

                // The monitor is released by now, so the player answers and the retried job can
                // complete.
                seen = ExportLanEnv.Record(plst.GUID, () => sync.RetryFailExport(plst.GUID, null));
                Assert.Equal(ProcessingStatus.export_success, seen.Last());
                Assert.Equal("/index.smil", player.Playing);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Lan_SyncAskedWhileAUsbExportRuns_IsQueuedAndBothFinish()
        {
            var player = ExportLanEnv.StartOnline("Side");
            try
            {
                var onUsb = ExportTestEnv.MakePlaylist();
                var onPlayer = ExportTestEnv.MakePlaylist();
                string usb = ModelTestEnv.NewDir("usb");
                // The first export goes to an empty folder, so no overwrite question is asked; it
                // only fills the folder for the next export.
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(onUsb, usb, null, null));

                // while the USB job waits for the overwrite answer, the user sends another playlist to a player
                var queued = ProcessingStatus.Unknown;
                // Exporting to the same folder again raises the overwrite question, which is
                // answered with the callback below.
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(onUsb, usb, null, (o, e) =>
                {
                    ExportTestEnv.Synchronizer.Synchronize(onPlayer, new[] { player.Uuid }, null);
                    queued = ExportLanEnv.State(onPlayer.GUID);
                    // Setting Cancel to false lets the overwrite go on, so the USB job finishes
                    // with success.
                    e.Cancel = false;
                }));
                // The LAN send asked for while the USB job was running was read as pending right
                // away, without having started.
                Assert.Equal(ProcessingStatus.pending, queued);
                // The queued send must still finish on its own, within 120.
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.WaitFinal(onPlayer.GUID, 120));
                Assert.Equal("/index.smil", player.Playing);
            }
            finally { player.Stop(); }
        }

        [Fact]
        public void Lan_PlayerGoesOfflineMidExport_JobFails()
        {
            var player = ExportLanEnv.StartOnline("Gone");
            var plst = ExportTestEnv.MakePlaylist();
            List<ProcessingStatus> seen;
            // The monitor holds the player's answers back, so the job stays in export_processing
            // until the player is stopped.
            Monitor.Enter(player);
            try
            {
                seen = ExportLanEnv.Record(plst.GUID, () =>
                {
                    ExportTestEnv.Synchronizer.Synchronize(plst, new[] { player.Uuid }, null);
                    Assert.True(PlayersLan.WaitFor(() => ExportLanEnv.State(plst.GUID) == ProcessingStatus.export_processing, 30));
                    player.Stop();
                    // Start runs synchronously on this thread in Record, so the monitor can be
                    // released here, once the player is stopped and can no longer answer.
                    Monitor.Exit(player);
                });
            }
            finally
            {
                // Releases the monitor only if the lambda failed before its own Exit, and stops
                // the player in case the lambda never reached Stop.
                if (Monitor.IsEntered(player)) Monitor.Exit(player);
                player.Stop();
            }
            Assert.Equal(ProcessingStatus.export_fail, seen.Last());
        }
    }

    /// <summary>The player side as the program sets it up: the LAN manager with SignConfig's profiles, PlayerManager, groups.</summary>
    internal static class ExportLanEnv
    {
        /// <summary>
        /// Guards s_groups, so PlayerGroupManager.Startup runs once for the process even when
        /// several callers reach Players.
        /// </summary>
        private static readonly object s_lock = new object();
        private static bool s_groups;

        public static PlayerManager Players()
        {
            // Called only so that the Synchronizer getter runs before the LAN setup; the string is
            // thrown away.
            ExportTestEnv.Synchronizer.ToString();
            PlayersLan.Shared();
            lock (s_lock)
            {
                var pm = PlayerManager.GetInstance();
                if (!s_groups)
                {
                    PlayerGroupManager.GetInstance().Startup();
                    s_groups = true;
                }
                return pm;
            }
        }

        public static StandInPlayer.Player StartOnline(string name, string model = "EchoG1")
        {
            var pm = Players();
            // The second argument is passed as an empty string.
            var player = PlayersLan.StartPlayer(name, "", model);
            PlayersLan.Add(LANPlayerManager.GetInstance(), player);
            PlayerStatus2 status = null;
            // GetPlayerStatus fills status on each poll; the test fails if PlayerManager does not
            // report the player online within 30.
            Assert.True(PlayersLan.WaitFor(() => pm.GetPlayerStatus(player.Uuid, out status) && status.OnlineStatus == OnlineState.Online, 30));
            return player;
        }

        /// <summary>A playlist with the player assigned to it, as the main page does it.</summary>
        public static ZennoLix.Sign.Model.Playlist MakeAssignedPlaylist(Guid playerID)
        {
            var plst = ExportTestEnv.MakePlaylist();
            PlaylistManager.GetInstance().AddPlayer(plst.GUID, playerID);
            return plst;
        }

        public static ProcessingStatus State(Guid playlistID)
        {
            ProcessingState state;
            // Gives Unknown when the synchronizer holds no state for the playlist.
            return ExportTestEnv.Synchronizer.GetContentState(playlistID, out state) ? state.Status : ProcessingStatus.Unknown;
        }

        /// <summary>Runs start, then the statuses the synchronizer reports for the playlist until one is final.</summary>
        public static List<ProcessingStatus> Record(Guid playlistID, Action start)
        {
            // Every access to seen is made under lock(seen), both in the handler and in the copy
            // at the end.
            var seen = new List<ProcessingStatus>();
            var sync = ExportTestEnv.Synchronizer;
            EventHandler<SynchronizerStatusChangedEventArgs> h = (s, e) =>
            {
                // Records State(playlistID) at the time the handler runs, not a value from the
                // event, so two events close together may both record the later status.
                if (e.SourceID == playlistID)
                    lock (seen) seen.Add(State(playlistID));
            };
            sync.StatusChanged += h;
            try
            {
                start();
                // The result of WaitFinal is ignored; callers judge the outcome from the last
                // status in the list.
                ExportTestEnv.WaitFinal(playlistID, 120);
                // the job ends when no player has a LAN job left; it leaves the queue right after
                PlayersLan.WaitFor(() => !PlayerManager.GetInstance().Players.Any(p => p.JobStatus == JobState.Pending || p.JobStatus == JobState.Executing), 60);
                // Events raised during this half second still land in seen, because the handler is
                // removed only in finally.
                Thread.Sleep(500);
            }
            finally { sync.StatusChanged -= h; }
            // Returns a copy, so a late event cannot change the list the caller checks.
            lock (seen) return seen.ToList();
        }
    }
}
