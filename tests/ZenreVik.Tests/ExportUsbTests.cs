/*
 * Tests the USB export through the shared ContentSynchronizer singleton. ExportTestEnv builds a
 * playlist whose one zone shows an image and any extra items, calls Synchronize, then polls that
 * playlist's state until it is export_success, export_fail or cancel. An Answer object is attached
 * to ProcessWarning for a single export only; it counts the prompts and sets Cancel to match the
 * user's choice. Some tests lock or delete the cached index.smil under DataDir/Sync before a
 * second export, so they depend on that export's cache already being there. The shared "Export"
 * collection keeps these tests from running in parallel with each other, since they share the
 * singleton and its events.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Synchronizer;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Export to a USB folder through ContentSynchronizer, called as MainWindow calls it
    /// (Synchronize(playlist, folder, password), warnings answered through ProcessWarning).
    /// </summary>
    [Collection("Export")]
    public class ExportUsbTests
    {
        [Fact]
        public void Usb_WritesSmilMediaAndConfig()
        {
            // The default playlist has a single zone that shows one generated image.
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");

            // With a null answer no ProcessWarning handler is attached, so the export must finish
            // without a prompt for the user.
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, "s3cret", null));

            Assert.True(File.Exists(Path.Combine(usb, "SMIL", "index.smil")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(usb, "SMIL", "media")));
            // The password given to Synchronize has to reach the player's config.xml at the root
            // of the folder.
            Assert.Contains("s3cret", File.ReadAllText(Path.Combine(usb, "config.xml")));
        }

        [Fact]
        public void Usb_ZoneWithVideoAndScrollTicker_ShipsTheVideoAndTheTickerWidget()
        {
            string dir = ModelTestEnv.NewDir("media");
            string video = Path.Combine(dir, "clip.mp4");
            // These bytes need not form a playable video, because the test only compares the
            // shipped copy with this file byte for byte.
            File.WriteAllBytes(video, new byte[] { 0, 0, 0, 24 });
            string text = Path.Combine(dir, "news.txt");
            File.WriteAllText(text, "Opening hours\nSale today");
            // the editor's "Scroll" effect scrolls down
            var plst = ExportTestEnv.MakePlaylist(new VideoPlayitem { FilePath = new Uri(video).AbsoluteUri },
                new TickerPlayitem { FilePath = text, Duration = 10, Effect = SignTextEffect.Scroll, Direction = ScrollDirection.Down });
            string usb = ModelTestEnv.NewDir("usb");

            // A null password is accepted; this test checks only the SMIL and the media.
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, null));

            var smil = XDocument.Load(Path.Combine(usb, "SMIL", "index.smil")).Descendants().ToList();
            // Assert.Single fails on zero matches and on two or more, so the video must appear
            // exactly once.
            Assert.Single(smil, e => e.Name == "video");
            // The ticker is expected as a widget ref, not as a text element; Single throws if
            // there is no such ref or more than one.
            var ticker = smil.Single(e => e.Name == "ref" && (string)e.Attribute("type") == "application/widget");
            // ScrollDirection.Down must be passed to the widget as the param "direction" with the
            // value "down".
            Assert.Contains(ticker.Elements("param"), p => (string)p.Attribute("name") == "direction" && (string)p.Attribute("value") == "down");
            // Media files are compared by their content, so the test does not depend on the names
            // the export gives them.
            var media = Directory.GetFiles(Path.Combine(usb, "SMIL", "media")).Select(File.ReadAllBytes).ToList();
            string shipped = ZennoLix.Sign.Manager.Settings.GetInstance().InternalContentDir;
            Assert.Contains(media, m => m.SequenceEqual(File.ReadAllBytes(video)));
            // The ticker widget is a file shipped with the program, so it has to be copied into
            // media along with the user's own files.
            Assert.Contains(media, m => m.SequenceEqual(File.ReadAllBytes(Path.Combine(shipped, "textTicker.wgt"))));
        }

        [Fact]
        public void Usb_ExistingExport_AsksBeforeOverwrite_AndFollowsTheAnswer()
        {
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, null));
            // A file that no export wrote, placed in SMIL so the test can see whether a later
            // export clears that folder.
            string stale = Path.Combine(usb, "SMIL", "stale.smil");
            File.WriteAllText(stale, "left from another playlist");

            var no = new ExportTestEnv.Answer(false);
            // Answer(false) sets Cancel on the overwrite prompt, so the export ends as export_fail
            // and leaves the folder as it was.
            Assert.Equal(ProcessingStatus.export_fail, ExportTestEnv.ExportToUsb(plst, usb, null, no.Handler));
            Assert.Equal(1, no.Asked);
            Assert.True(File.Exists(stale));

            var yes = new ExportTestEnv.Answer(true);
            // Answer(true) allows the overwrite: there is one prompt, it is not a retry, and the
            // old SMIL folder is replaced, stale file included.
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, yes.Handler));
            Assert.Equal(1, yes.Asked);
            Assert.False(yes.WasRetry);
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Path.Combine(usb, "SMIL", "index.smil")));
        }

        [Fact]
        public void Usb_LockedFile_AsksToRetry_AndRetryGoesOn()
        {
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, null));

            // The second export reuses the cached translation; its index.smil is held open by another program.
            string cached = Directory.GetFiles(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, "Sync", plst.GetPlaylistCacheFolderName()),
                "index.smil", SearchOption.AllDirectories).Single();
            // FileShare.None keeps the synchronizer from reading the file, so copying it fails
            // until this stream is closed.
            var locker = new FileStream(cached, FileMode.Open, FileAccess.Read, FileShare.None);
            // OnRetry runs inside Handler before Cancel is set, so the lock is already released
            // when the synchronizer tries again.
            var answer = new ExportTestEnv.Answer(true) { OnRetry = () => locker.Dispose() };
            try
            {
                // The folder already holds the first export, so the overwrite question comes first
                // and the retry for the locked file comes second.
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, answer.Handler));
            }
            finally { locker.Dispose(); }
            Assert.Equal(2, answer.Asked);
            Assert.True(answer.WasRetry);
        }

        [Fact]
        public void Usb_CachedFileGone_ExportFailsAndTheErrorIsShown()
        {
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, null));
            string cached = Directory.GetFiles(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, "Sync", plst.GetPlaylistCacheFolderName()),
                "index.smil", SearchOption.AllDirectories).Single();
            // The synchronizer still treats the translation as cached, so the missing file shows
            // up only when it is copied.
            File.Delete(cached);

            string shown = null;
            Assert.Equal(ProcessingStatus.export_fail, ExportTestEnv.ExportToUsb(plst, usb, null, (o, e) =>
            {
                // Cancelable warnings, such as the overwrite question, are answered "go on"; a
                // warning that can't be cancelled is an error report, and the last one is kept.
                if (e.IsCancelable) e.Cancel = false;
                else shown = e.Message;
            }));
            // The reported error has to name the path of the cached file that is gone.
            Assert.Contains(cached, shown);
        }

        [Fact]
        public void Usb_TranslationKeptOverARestart_NextExportReusesIt()
        {
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");
            Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, null));

            // the program closes and starts again (ManagerService.ShutDown / StartUp)
            var sync = ExportTestEnv.Synchronizer;
            // Close writes the synchronizer's state to the file "ContentSynchronizer" in DataDir;
            // the playlist's GUID in that file shows its cached translation was recorded.
            sync.Close();
            Assert.Contains(plst.GUID.ToString(), File.ReadAllText(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, "ContentSynchronizer")));
            // StartUp reads that state back into the same singleton, so the other tests keep using
            // it afterwards.
            sync.StartUp();

            var seen = new System.Collections.Generic.List<ProcessingStatus>();
            EventHandler<SynchronizerStatusChangedEventArgs> h = (o, e) =>
            {
                ProcessingState st;
                // The list is locked because the handler may run on the synchronizer's threads
                // while the test thread is waiting.
                if (e.SourceID == plst.GUID && sync.GetContentState(plst.GUID, out st)) lock (seen) seen.Add(st.Status);
            };
            sync.StatusChanged += h;
            try
            {
                // Answer(true) deals with the overwrite prompt caused by the first export to the
                // same folder.
                Assert.Equal(ProcessingStatus.export_success, ExportTestEnv.ExportToUsb(plst, usb, null, new ExportTestEnv.Answer(true).Handler));
            }
            finally { sync.StatusChanged -= h; }
            Assert.Contains(ProcessingStatus.export_success, seen);
            // No playlist_translate state means the playlist was not translated again after the
            // restart.
            Assert.DoesNotContain(ProcessingStatus.playlist_translate, seen);
        }

        [Fact]
        public void Usb_FileThatCannotBeCopied_IsRetriedThenReported()
        {
            var plst = ExportTestEnv.MakePlaylist();
            string usb = ModelTestEnv.NewDir("usb");
            // config.xml can't be written: a folder of that name is in the way.
            Directory.CreateDirectory(Path.Combine(usb, "config.xml"));

            var start = DateTime.Now;
            Assert.Equal(ProcessingStatus.export_fail, ExportTestEnv.ExportToUsb(plst, usb, "pw", null));
            // 10 attempts, each waiting a second longer than the one before
            Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(40));
            // The SMIL content is still written even though the export as a whole fails on
            // config.xml.
            Assert.True(File.Exists(Path.Combine(usb, "SMIL", "index.smil")));
        }
    }

    /// <summary>Shared by the export tests: one ContentSynchronizer started on the model's temp settings.</summary>
    internal static class ExportTestEnv
    {
        /// <summary>
        /// s_lock guards s_started so StartUp runs only once, even when test classes in the
        /// collection reach the synchronizer from different threads.
        /// </summary>
        private static readonly object s_lock = new object();
        private static bool s_started;

        public static ContentSynchronizer Synchronizer
        {
            get
            {
                lock (s_lock)
                {
                    // Init is called on every access, always before the synchronizer is started or
                    // returned.
                    ModelTestEnv.Init();
                    if (!s_started)
                    {
                        ContentSynchronizer.GetInstance().StartUp();
                        s_started = true;
                    }
                    return ContentSynchronizer.GetInstance();
                }
            }
        }

        /// <summary>A playlist with one slot, slide and presentation showing one image, then the given items.</summary>
        public static Playlist MakePlaylist(params Playitem[] more)
        {
            // Each call gets a new media folder, so every playlist has its own image file.
            string img = Path.Combine(ModelTestEnv.NewDir("media"), "photo.jpg");
            ModelTestEnv.SaveImage(img, 32, 18);
            // The image always comes first and shows for 5 s; any extra items follow it in the
            // order they were given.
            var items = new Playitem[] { new ImagePlayitem { FilePath = new Uri(img).AbsoluteUri, Duration = 5 } }.Concat(more).ToArray();
            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180), items);
            // the background the render engine takes of the template
            ModelTestEnv.SaveImage(ppt.ImgBackgroundPath.LocalPath, 320, 180);

            // The playlist is created through PlaylistManager, so it is registered there just as
            // the editor's playlists are.
            var pl = ZennoLix.Sign.Manager.PlaylistManager.GetInstance().CreatePlaylist("Export", PlaylistFuncFilter.NoFuncFilter);
            // One weekly slot covering all seven days, with ActTimes running from zero to zero.
            var slot = new TimeSlotSetting(Guid.NewGuid())
            {
                Name = "All week",
                Mode = TimeSlotMode.Weekly,
                DayOfWeek = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToList(),
                ActTimes = new struActTimes(true, TimeSpan.Zero, TimeSpan.Zero)
            };
            // One 60 s slide with one 60 s activity that shows the presentation.
            var slide = new SlideSetting(Guid.NewGuid()) { Duration = 60 };
            var acts = new Composite();
            acts.Add(new DefaultActivitySetting(Guid.NewGuid()) { Duration = 60, Content = ppt });
            slide.Content = acts;
            var slides = new Composite();
            slides.Add(slide);
            slot.Content = slides;
            pl.AddTimeSlot(slot);
            return pl;
        }

        /// <summary>Runs a USB export and waits for its final state; answer (may be null) handles the warnings.</summary>
        public static ProcessingStatus ExportToUsb(Playlist plst, string folder, string password, EventHandler<WarningEventArgs> answer)
        {
            var sync = Synchronizer;
            // The handler is attached only for this export and removed in finally even if
            // Synchronize throws, so later exports never get answers from it.
            if (answer != null) sync.ProcessWarning += answer;
            try
            {
                sync.Synchronize(plst, new Uri(folder), password);
                // Synchronize returns before the export is done, so the result comes from polling
                // the playlist's state for up to 120 s.
                return WaitFinal(plst.GUID, 120);
            }
            finally
            {
                if (answer != null) sync.ProcessWarning -= answer;
            }
        }

        /// <summary>The user's answer to the export warnings, given as MainWindow gives it.</summary>
        public class Answer
        {
            private readonly bool _goOn;
            /// <summary>
            /// Public fields so tests can read the number of prompts and whether one was a retry,
            /// and set a callback for the retry.
            /// </summary>
            public int Asked;
            public bool WasRetry;
            public Action OnRetry;

            public Answer(bool goOn) { _goOn = goOn; }

            public void Handler(object sender, WarningEventArgs e)
            {
                // Only warnings that carry export_processing are counted and answered; any others
                // are left as they came.
                if (ProcessingStatus.export_processing != e.Status)
                    return;
                Asked++;
                if (e.Retry)
                {
                    WasRetry = true;
                    if (OnRetry != null) OnRetry();
                }
                // Cancel is set on every warning counted here, retries included, so Answer(false)
                // also refuses a retry.
                e.Cancel = !_goOn;
            }
        }

        public static TranslateResult Translated(Playlist plst)
        {
            // Gives the translation held for the playlist, including the media files it names.
            return ContentSynchronizer.GetTranslateResult(plst.GUID);
        }

        public static ProcessingStatus WaitFinal(Guid playlistID, int seconds)
        {
            // Polls every 50 ms and returns the first final status it sees: export_success,
            // export_fail or cancel.
            var end = DateTime.Now.AddSeconds(seconds);
            ProcessingState state = null;
            while (DateTime.Now < end)
            {
                if (Synchronizer.GetContentState(playlistID, out state)
                    && (state.Status == ProcessingStatus.export_success || state.Status == ProcessingStatus.export_fail || state.Status == ProcessingStatus.cancel))
                    return state.Status;
                Thread.Sleep(50);
            }
            // On timeout it returns the status of the state from the last poll, or Unknown if that
            // state is null.
            return state == null ? ProcessingStatus.Unknown : state.Status;
        }
    }
}
