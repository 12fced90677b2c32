/*
 * Runs manager code in a separate host process so that Settings finds an entry assembly and a
 * startup folder. ManagersTestDomain writes the delegate to a .job file with BinaryFormatter and
 * starts EntryHost, through mono when the tests run on Mono. XDG_DATA_HOME points at the domain's
 * own DataHome, and the test fails when the process times out or exits with a nonzero code. Runs
 * on the same domain share that folder, so one process can save data that the next one reads back.
 * The static helpers run inside that process: they start and close the managers in the service's
 * order and add template presentations as the editor does.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Runs test code with the managers as the program has them. Settings reads the product from
    /// the entry assembly (its AssemblyTitle and the embedded ZenreVik.SignConfig.xml) and its data
    /// folders from Application.StartupPath; the test runner has neither, so Run executes the code
    /// in a process of ZenreVik.Tests.EntryHost.exe, an empty program in the test output folder
    /// built from the program's own AssemblyInfo.cs and SignConfig.xml. The code is a lambda that captures
    /// nothing (it is serialized to that process). LocalApplicationData, and so Settings.DataDir,
    /// is DataHome through XDG_DATA_HOME; a second instance on the same DataHome sees what the
    /// first one saved.
    /// </summary>
    sealed class ManagersTestDomain : IDisposable
    {
        /// <summary>
        /// The root of every process's data for this domain; Dispose deletes it.
        /// </summary>
        public readonly string DataHome;

        public ManagersTestDomain(string dataHome = null)
        {
            // With no folder given, each domain gets a new folder of its own under the temp path.
            DataHome = dataHome ?? Path.Combine(Path.GetTempPath(), "mgr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataHome);
        }

        public void Run(CrossAppDomainDelegate action)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string host = Path.Combine(baseDir, "ZenreVik.Tests.EntryHost.exe");
            // Each Run gets a new job file name, so several runs on one domain never overwrite
            // each other's job.
            string job = Path.Combine(DataHome, Guid.NewGuid().ToString("N") + ".job");
            // The delegate is serialized, so it can only carry state that BinaryFormatter can
            // write.
            using (var f = File.Create(job))
                new BinaryFormatter().Serialize(f, action);
            // Mono can't start the .exe directly, so mono is started with the host path as its
            // first argument and the job path as its second.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : host, (mono ? "\"" + host + "\" " : "") + "\"" + job + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = baseDir
            };
            // Every child process of this domain resolves its data folders inside DataHome.
            psi.EnvironmentVariables["XDG_DATA_HOME"] = DataHome;
            using (var p = Process.Start(psi))
            {
                // Both pipes are read before waiting, so a child that fills its output buffer
                // can't block while the parent waits for it to exit.
                var stderr = p.StandardError.ReadToEndAsync();
                var stdout = p.StandardOutput.ReadToEndAsync();
                // 180000 ms is three minutes; after that the process is killed and the test fails.
                if (!p.WaitForExit(180000))
                {
                    p.Kill();
                    Assert.True(false, "test code timed out");
                }
                // A nonzero exit fails the test, and the process's stderr and stdout become the
                // failure message.
                Assert.True(p.ExitCode == 0, stderr.Result + stdout.Result);
            }
        }

        public void Dispose()
        {
            // Deletion is best effort: IO and access errors are ignored, and any other exception
            // still propagates.
            try { Directory.Delete(DataHome, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // ---- helpers for the code run in the process ----

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            // Checks the condition every 20 ms and throws TimeoutException once the time limit has
            // passed.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        /// <summary>Playlist.Save writes each presentation's .tsk on a worker task; waits until all are written.</summary>
        public static void WaitForTaskFiles(Playlist pl)
        {
            foreach (var p in pl.GetAllPresentation())
            {
                // Each presentation's task file is named by its UUID inside the playlist's folder.
                string tsk = Path.Combine(pl.DirPath, p.UUID + ".tsk");
                WaitUntil(() =>
                {
                    // An exclusive open fails while the file is missing or still held open
                    // (FileNotFoundException and DirectoryNotFoundException are both
                    // IOExceptions), so this waits for the writer to finish.
                    try { using (File.Open(tsk, FileMode.Open, FileAccess.Read, FileShare.None)) return true; }
                    catch (IOException) { return false; }
                });
            }
        }

        /// <summary>
        /// The only template the tests expect to be shipped; the provider test checks it is the
        /// single one loaded and is named "Basic".
        /// </summary>
        public static readonly Guid BasicTemplate = new Guid("3f2a6c1e-8b7d-4c5e-9f10-2a3b4c5d6e7f");

        /// <summary>The managers ManagerService.StartUp starts before the editor, with its arguments.</summary>
        public static Settings StartManagers()
        {
            var s = Settings.GetInstance();
            // Recent is started first because ResourcePool and TemplateManager both take it.
            Recent.GetInstance().Startup(Path.Combine(s.DataDir, "recent"), s.MaxDevicefilesInXml);
            ResourcePool.GetInstance().StartUp(Path.Combine(s.DataDir, "resourcePool"), s.MaxResourcePoolFiles, Recent.GetInstance());
            TemplateProvider.GetInstance().Startup();
            TemplateManager.GetInstance().Startup(Recent.GetInstance());
            ZennoLix.Sign.Model.FunctionFilter.FunFilterManager.Load();
            PlaylistManager.GetInstance().Startup(s.PlaylistDir);
            EditInfoManager.GetInstance().Startup();
            PresentationParser.Startup(s.SignLibDataDir);
            // Waits for the provider to report that it is loaded, so later GetTemplate calls find
            // the templates.
            WaitUntil(() => TemplateProvider.GetInstance().IsLoaded);
            return s;
        }

        /// <summary>
        /// ManagerService.ShutDown's order for these managers, less EditInfoManager.Close (it waits out
        /// its prepare thread's 5 s start delay; the host process ends with Environment.Exit anyway).
        /// AppStartTests runs the real ShutDown.
        /// </summary>
        public static void CloseManagers()
        {
            // Settings are saved first, then each manager is closed, with Recent saved after
            // ResourcePool.
            Settings.GetInstance().Save();
            PlaylistManager.GetInstance().Close();
            TemplateManager.GetInstance().Close();
            TemplateProvider.GetInstance().Close();
            ResourcePool.GetInstance().Close();
            Recent.GetInstance().Save();
            PresentationParser.Close();
        }

        /// <summary>
        /// As MainWindow does on a template pick: a new playlist made current, the unpacked template
        /// copied to a fresh temp folder, and that copy added as a presentation.
        /// </summary>
        public static Presentation AddTemplatePresentation()
        {
            TaskFileInfo t;
            Assert.True(TemplateProvider.GetInstance().GetTemplate(BasicTemplate, out t));
            var edit = EditInfoManager.GetInstance();
            // An existing current playlist is reused, so a second call adds its presentation to
            // the same playlist.
            if (edit.CurrentPlaylist == null)
                edit.CurrentPlaylist = PlaylistManager.GetInstance().CreatePlaylist("Lobby", PlaylistFuncFilter.NoFuncFilter, t.TemplateSpecialType);
            // A time-based id plus a GUID makes the temp folder unique for each call.
            string tmp = Path.Combine(Settings.GetInstance().TmpPath, ZennoLix.Utility.Id.NewFromTime().ToString() + Guid.NewGuid().ToString("N"));
            // Edits go to this copy, and the unpacked template is left as it was.
            DirectoryIO.Copy(t.UnzipPath, tmp, true);
            var p = new Presentation(new Uri(tmp), Guid.NewGuid(), t.IsEmptyLayout, t.TemplateSpecialType);
            edit.AddPresentation(p);
            return p;
        }
    }

    public class ManagersTests
    {
        [Fact]
        public void Settings_FixedValuesFromSignConfig_UserValueSavedAndReadBack()
        {
            using (var d = new ManagersTestDomain())
            {
                // The first process reads fixed values and saves user values; the second reads the
                // same DataHome back.
                d.Run(() =>
                {
                    var s = Settings.GetInstance();
                    Assert.Equal("ZenreVik", s.ProductName);
                    Assert.Equal(new Guid("5b0e1a52-3c7d-4f0e-9a61-2f4b8c1d7e90"), s.UpgradeCode);
                    Assert.Equal(6, s.PlayerProfiles.Count);
                    // DataDir is the product's folder inside the XDG_DATA_HOME given to this
                    // process.
                    Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "ZenreVik"), s.DataDir);
                    Assert.True(File.Exists(Path.Combine(s.InternalImagesDir, "video.png")));
                    Assert.Equal(40, s.MaxGPIOCount);
                    s.LastUserLanguage = "fr-FR";
                    s.LastExportMode = ExportMode.NETWORK;
                    s.Save();
                });
                d.Run(() =>
                {
                    var s = Settings.GetInstance();
                    Assert.Equal("fr-FR", s.LastUserLanguage);
                    Assert.Equal(ExportMode.NETWORK, s.LastExportMode);
                    // Only user values go into the settings file; fixed values such as ProductName
                    // are not saved.
                    Assert.DoesNotContain("ProductName", File.ReadAllText(Path.Combine(s.DataDir, "settings")));
                });
            }
        }

        [Fact]
        public void Recent_ItemsSavedAndLoadedBack()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    var s = Settings.GetInstance();
                    string file = Path.Combine(s.DataDir, "recent");
                    var r = Recent.GetInstance();
                    r.Startup(file, s.MaxDevicefilesInXml);
                    r.AddUniqueName("/media/a.png", "a.1234abcd.png");
                    r.AddSerialCount("/x/clip.mp4", 3);
                    r.AddWellName("/y/c.mp4", "c_well.mp4");
                    r.Save();

                    // Calling Startup again on the same file reloads what Save wrote.
                    r.Startup(file, s.MaxDevicefilesInXml);
                    // Lookup by path ignores case: "/MEDIA/A.png" finds the name stored for
                    // "/media/a.png".
                    Assert.Equal("a.1234abcd.png", r.GetUniqueName("/MEDIA/A.png"));
                    Assert.Equal("c_well.mp4", r.GetWellName("/y/c.mp4"));
                    int count;
                    Assert.True(r.GetSerialCount("/x/clip.mp4", out count));
                    Assert.Equal(3, count);
                    // Another folder's file of the same name gets the highest count recorded.
                    Assert.False(r.GetSerialCount("/z/clip.mp4", out count));
                    Assert.Equal(3, count);
                });
            }
        }

        [Fact]
        public void TemplateProvider_LoadsShippedTemplate_TemplateManagerEditReachesModel()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    ManagersTestDomain.StartManagers();
                    var t = TemplateProvider.GetInstance().Templates.Single();
                    Assert.Equal(ManagersTestDomain.BasicTemplate, t.UUID);
                    Assert.Equal("Basic", t.Name);

                    var p = ManagersTestDomain.AddTemplatePresentation();
                    var tm = TemplateManager.GetInstance();
                    // Opening with the current playlist's filter loads asynchronously, so IsLoaded
                    // is polled before the page is read.
                    Assert.True(tm.Open(p, EditInfoManager.GetInstance().CurrentPlaylist.FuncFilter));
                    ManagersTestDomain.WaitUntil(() => tm.IsLoaded);
                    Assert.Equal(1920, tm.PageWidth);
                    Assert.Contains("title", p.ElementIDs);
                    // The renderer's pictures of the static content and the background, saved on first load.
                    Assert.True(File.Exists(p.ImgStaticContentPath.LocalPath));
                    Assert.True(File.Exists(p.ImgBackgroundPath.LocalPath));

                    // The model keeps the text as given, '\n' and '&' included.
                    tm.SetText("title", "Hello\nworld & co");
                    Assert.Equal("Hello\nworld & co", p.GetText("title"));
                    string text;
                    bool wrap;
                    Assert.True(tm.GetText(out text, out wrap, "title"));
                    // GetText gives line breaks back as Environment.NewLine, not as the stored
                    // '\n'.
                    Assert.Equal("Hello" + Environment.NewLine + "world & co", text);

                    // A group's text style: the page's own first, then a custom one set and cleared.
                    TextStyle style;
                    // Before any custom style exists, the style is the page's own: Arial at 96.
                    Assert.True(tm.GetTextStyle(out style, "title"));
                    Assert.Equal("Arial", style.Font);
                    Assert.Equal(96, style.Fontsize);
                    Assert.False(tm.IsCustomizeTextStyleExist("title"));
                    tm.SetTextStyle("title", new TextStyle { Font = "Verdana", Fontsize = 40, Color = System.Drawing.Color.Red });
                    Assert.True(tm.IsCustomizeTextStyleExist("title"));
                    tm.ClearCustomizeTextStyle("title");
                    Assert.False(tm.IsCustomizeTextStyleExist("title"));
                    ManagersTestDomain.CloseManagers();
                });
            }
        }

        [Fact]
        public void PlaylistManager_CreateSaveListRenameDuplicateDelete_Reload_PlayerMoves()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    var s = ManagersTestDomain.StartManagers();
                    var pm = PlaylistManager.GetInstance();
                    ManagersTestDomain.AddTemplatePresentation();
                    var pl = EditInfoManager.GetInstance().CurrentPlaylist;
                    // config.xml is there once SavePlaylist returns; the .tsk files are waited for
                    // so the next Startup reads complete files.
                    pm.SavePlaylist(pl.GUID);
                    Assert.True(File.Exists(Path.Combine(pl.DirPath, "config.xml")));
                    ManagersTestDomain.WaitForTaskFiles(pl);

                    // Listed again after a fresh start from the playlist folder.
                    pm.Startup(s.PlaylistDir);
                    var loaded = pm.GetPlaylist(pl.GUID);
                    Assert.Equal("Lobby", loaded.Name);
                    Assert.Single(loaded.GetAllPresentation());

                    // A folder of the old layout (not named by id) for the same playlist: a rename saved
                    // under the id survives the starts that follow.
                    DirectoryIO.Copy(pl.DirPath, Path.Combine(s.PlaylistDir, "Lobby"), true);
                    pm.RenamePlaylist(pl.GUID, "Hall");
                    pm.SavePlaylist(pl.GUID);
                    pm.Startup(s.PlaylistDir);
                    // Two starts in a row show the rename kept under the id is not replaced by the
                    // old-layout folder.
                    pm.Startup(s.PlaylistDir);
                    Assert.Equal("Hall", pm.GetPlaylist(pl.GUID).Name);

                    pm.RenamePlaylist(pl.GUID, "Hall");
                    // The name check ignores case, so "HALL" matches "Hall".
                    Assert.True(pm.IsPlaylistExist("HALL"));
                    var copy = pm.DuplicatePlaylist(pl.GUID, "Hall copy");
                    Assert.Equal(2, pm.Playlists.Count);
                    Assert.Single(copy.GetAllPresentation());

                    var player = Guid.NewGuid();
                    pm.AddPlayer(pl.GUID, player);
                    // A player belongs to one playlist only: adding it to the copy takes it away
                    // from the first one.
                    pm.AddPlayer(copy.GUID, player);
                    Assert.DoesNotContain(player, pm.GetPlaylist(pl.GUID).PlayersID);
                    Assert.Contains(player, copy.PlayersID);

                    // Removing a playlist also deletes its folder on disk.
                    Assert.True(pm.RemovePlaylist(copy.GUID));
                    Assert.False(Directory.Exists(copy.DirPath));
                    Assert.Single(pm.Playlists);

                    // The load dialog's call: a folder named by a playlist id replaces the copy held under that id.
                    var held = pm.GetPlaylist(pl.GUID);
                    // Loading the folder named by the GUID puts a new instance in place of the one
                    // held under that id.
                    Assert.True(pm.LoadPlaylist(pl.DirPath));
                    Assert.NotSame(held, pm.GetPlaylist(pl.GUID));
                    Assert.Single(pm.GetPlaylist(pl.GUID).GetAllPresentation());
                    string notAnId = Path.Combine(s.DataDir, "Hall");
                    Directory.CreateDirectory(notAnId);
                    // A folder whose name is not a playlist id is refused.
                    Assert.False(pm.LoadPlaylist(notAnId));
                    ManagersTestDomain.CloseManagers();
                });
            }
        }

        [Fact]
        public void EditInfoManager_CursorMovesPlaylistTimeSlotSlidePresentation()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    ManagersTestDomain.StartManagers();
                    var edit = EditInfoManager.GetInstance();
                    var p1 = ManagersTestDomain.AddTemplatePresentation();
                    var pl = edit.CurrentPlaylist;
                    var slide2 = new ZennoLix.Sign.Manager.Utility.SlideInfo();
                    Assert.True(edit.AddSlide(slide2));
                    // Making slide2 current sends the next template presentation into it, within
                    // the same playlist.
                    edit.CurrentSlide = slide2;
                    var p2 = ManagersTestDomain.AddTemplatePresentation();

                    // Clearing the playlist also clears the presentation cursor.
                    edit.CurrentPlaylist = null;
                    Assert.Null(edit.CurrentPresentation);
                    // Setting the playlist again moves the cursor to a time slot and to the first
                    // slide's presentation, p1.
                    edit.CurrentPlaylist = pl;
                    Assert.NotNull(edit.CurrentTimeSlot);
                    Assert.Equal(2, edit.GetSlideCount(edit.CurrentTimeSlot));
                    Assert.Same(p1, edit.CurrentPresentation);
                    edit.CurrentSlide = slide2;
                    Assert.Same(p2, edit.CurrentPresentation);
                    // From p2, the last slide's presentation, the next presentation is p1 again.
                    edit.ChangeToNextPresentation();
                    Assert.Same(p1, edit.CurrentPresentation);
                    ManagersTestDomain.CloseManagers();
                });
            }
        }

        [Fact]
        public void ResourcePool_ThumbnailOfImage_PrunedOnClose()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    var s = Settings.GetInstance();
                    Recent.GetInstance().Startup(Path.Combine(s.DataDir, "recent"), s.MaxDevicefilesInXml);
                    string poolDir = Path.Combine(s.DataDir, "resourcePool");
                    var pool = ResourcePool.GetInstance();
                    // The pool keeps at most 2 files when it is closed.
                    pool.StartUp(poolDir, 2, Recent.GetInstance());

                    string img = Path.Combine(s.DataDir, "photo.png");
                    using (var bmp = new System.Drawing.Bitmap(640, 480))
                        bmp.Save(img, System.Drawing.Imaging.ImageFormat.Png);
                    var thumb = pool.GetFileThumbnail(new Uri(img));
                    Assert.NotNull(thumb);
                    Assert.StartsWith(poolDir, thumb.LocalPath);
                    using (var t = System.Drawing.Image.FromFile(thumb.LocalPath))
                        Assert.Equal(256, t.Width);
                    // A second request returns the same pool file and does not make another.
                    Assert.Equal(thumb, pool.GetFileThumbnail(new Uri(img)));

                    for (int i = 0; i < 3; i++)
                    {
                        string old = Path.Combine(poolDir, "old" + i + ".png");
                        File.WriteAllText(old, "x");
                        // Last access 10, 9 and 8 days ago, so old2 is the most recently used of
                        // the three.
                        File.SetLastAccessTime(old, DateTime.Now.AddDays(-10 + i));
                    }
                    // Close prunes the pool by last access time down to its limit of 2.
                    pool.Close();
                    // The two most recently used files stay: old2 and the thumbnail.
                    Assert.Equal(new[] { "old2.png", Path.GetFileName(thumb.LocalPath) }.OrderBy(x => x),
                        Directory.GetFiles(poolDir).Select(Path.GetFileName).OrderBy(x => x));
                });
            }
        }
    }
}
