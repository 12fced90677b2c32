using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Export to the web service (its stand-in) through ContentSynchronizer.SynchronizeToServer,
    /// as MainWindow's UploadServer command calls it when the cloud service is on.
    /// </summary>
    [Collection("Export")]
    public class ExportWanTests
    {
        [Fact]
        public void Wan_UploadsPlaylist_PointsPlayerAtIt_ThenMergesTheNextOne()
        {
            using (var web = new WeblibServer())
            {
                var svc = SAGoogleServiceManager.GetInstance();
                var sync = ExportTestEnv.Synchronizer;
                var pm = ExportLanEnv.Players();
                string net = Enable(web);

                // a player paired by its code, as the main page does
                var id = Guid.NewGuid();
                web.Server.AddDevice(id, "482913");
                pm.Pair("482913");
                PlayerStatus2 status = null;
                Assert.True(PlayersLan.WaitFor(() => pm.GetPlayerStatus(id, out status) && status.Category == PlayerCategory.WAN, 30));

                // first playlist: uploaded, and the player (no channel yet) is pointed at its index.smil;
                // a player the program doesn't know (removed meanwhile) is passed over
                var first = ExportTestEnv.MakePlaylist();
                var progress = new System.Collections.Generic.List<string>();
                EventHandler<SynchronizerStatusChangedEventArgs> h = (o, e) =>
                {
                    ProcessingState st;
                    if (sync.GetContentState(first.GUID, out st) && st.Progress != null) lock (progress) progress.Add(st.Progress);
                };
                sync.StatusChanged += h;
                sync.SynchronizeToServer(first, new[] { Guid.NewGuid(), id }, null);
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.WaitFinal(first.GUID, 120));
                sync.StatusChanged -= h;
                // the upload's progress reaches the playlist's state as "done/total"
                Assert.Contains(progress, p => p.Contains("/"));
                string root1 = "SignageDrive/" + first.GetPlaylistCacheFolderName() + "/SMIL/";
                Assert.NotNull(web.Server.GetFile(svc.DriveID, root1 + "index.smil"));
                Assert.True(PlayersLan.WaitFor(() => Channel(web, net, id).EndsWith(root1 + "index.smil"), 30));

                // second playlist: uploaded, and merged into the player's SMIL, which then names its media
                var second = ExportTestEnv.MakePlaylist();
                sync.SynchronizeToServer(second, new[] { id }, null);
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.WaitFinal(second.GUID, 120));
                var media = ExportTestEnv.Translated(second).ContentFiles.Select(f => f.TransedValue).ToList();
                Assert.NotEmpty(media);
                foreach (var m in media)
                    Assert.NotNull(web.Server.GetFile(svc.DriveID, "SignageDrive/" + second.GetPlaylistCacheFolderName() + "/SMIL/media/" + m));
                Assert.EndsWith(root1 + "index_" + id + ".smil", Channel(web, net, id));
                var merged = Encoding.UTF8.GetString(web.Server.GetFile(svc.DriveID, root1 + "index_" + id + ".smil"));
                Assert.Contains(svc.GetMediaWebPath(second.GetPlaylistCacheFolderName(), media[0]), merged);

                // a third whose background (its own file) is gone when the upload starts: the upload throws, the export
                // fails and the player leaves its transition, as when the upload returns false
                var third = ExportTestEnv.MakePlaylist();
                EventHandler<SynchronizerStatusChangedEventArgs> gone = (o, e) =>
                {
                    ProcessingState st;
                    if (e.SourceID == third.GUID && sync.GetContentState(third.GUID, out st) && st.Progress != null)
                        foreach (var f in ExportTestEnv.Translated(third).ContentFiles.Where(f => f.TransedValue.Contains(".bg")))
                            File.Delete(f.SourceFile);
                };
                sync.StatusChanged += gone;
                sync.SynchronizeToServer(third, new[] { id }, null);
                Assert.Equal(ProcessingStatus.export_fail, ExportTestEnv.WaitFinal(third.GUID, 60));
                Assert.True(pm.GetPlayerStatus(id, out status));
                Assert.NotEqual(PlayerCategory.Transition, status.Category);
                sync.StatusChanged -= gone;
            }
        }

        /// <summary>Turns the service on for a new network whose drive is authorised.</summary>
        static string Enable(WeblibServer web)
        {
            var svc = SAGoogleServiceManager.GetInstance();
            var name = "net-" + Guid.NewGuid().ToString("N");
            var net = (string)JObject.Parse(web.Call(HttpMethod.Post, "/v2dev/networks", "name", name, "password", "pw"))["data"]["uuid"];
            var drive = (string)JObject.Parse(web.Call(HttpMethod.Post, "/v2dev/networks/" + net + "/drives", "account", "a@test", "type", "google"))["data"];
            web.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/drives/" + drive + "/AUTH");
            svc.Disable();
            SAWebConstants.NetworkName = name;
            SAWebConstants.NetworkPassword = "pw";
            SAWebConstants.DriveAccount = "a@test";
            Assert.True(svc.Enable());
            Assert.True(PlayersLan.WaitFor(() => svc.ServiceStatus.IsEnabled && svc.ServiceStatus.IsConnect && svc.NetworkID == net, 15));
            return net;
        }

        static string Channel(WeblibServer web, string net, Guid id)
        {
            return (string)JObject.Parse(web.Call(HttpMethod.Get, "/v2dev/networks/" + net + "/players/" + id))["data"]["channel_index"] ?? "";
        }
    }
}
