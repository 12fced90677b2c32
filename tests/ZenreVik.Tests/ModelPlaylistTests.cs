/*
 * Round-trips playlists through the model's persistence: save to config.xml plus one .tsk per
 * presentation, load, duplicate into a new folder, delete, back up to a .pls, restore, and drop an
 * unreferenced presentation on save. MakePlaylist nests the presentation as the content of a
 * default activity, inside a slide, inside the default time slot. The tests walk that shape back
 * down with Component.GetComponentList. After a load, items are read only once LoadZone has
 * registered the zone and called Load again. WaitForTsk, MakePlaylist and LoadZone are also used
 * by ModelErrorPathTests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace ZenreVik.Tests
{
    public class ModelPlaylistTests
    {
        /// <summary>Playlist.Save packs changed presentations into their .tsk in the background.</summary>
        internal static void WaitForTsk(string path)
        {
            // The polling budget is 60 seconds, with 100 ms sleeps between attempts.
            var end = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                // Opening can throw while the archive is missing or half written. Those exceptions
                // are swallowed only while the deadline has not passed; after it, the filter is
                // false and the exception propagates to fail the test.
                try
                {
                    using (var zip = new ZipFile(path))
                        if (zip.Count > 0) return;
                }
                catch (Exception) when (DateTime.UtcNow < end) { }
                Thread.Sleep(100);
            }
        }

        internal static Playlist MakePlaylist(string dir, string name, Presentation ppt)
        {
            // The playlist object is only built in memory here; nothing is written until Save.
            var pl = new Playlist(Guid.NewGuid(), name, dir, PlaylistFuncFilter.NoFuncFilter);
            var acts = new Composite();
            acts.Add(new DefaultActivitySetting(Guid.NewGuid()) { Content = ppt });
            var slides = new Composite();
            slides.Add(new SlideSetting(Guid.NewGuid()) { Content = acts });
            // IsDefault together with the STR_DEFAULT name marks this slot as the playlist's
            // default time slot.
            var slot = new TimeSlotSetting(Guid.NewGuid()) { IsDefault = true, Name = TimeSlotSetting.STR_DEFAULT, Content = slides };
            pl.AddTimeSlot(slot);
            return pl;
        }

        /// <summary>Registers the zone and loads the content, as PresentationParser does after opening the page.</summary>
        internal static Playloop LoadZone(Presentation ppt, string zone)
        {
            // The zone rect is fixed at 320 by 180 at the origin, whatever the zone was saved
            // with.
            ppt.AddElement(zone, new ElementBaseInfo() { ElementType = ELEMENT_TYPE.Playloop, Rect = new Rectangle(0, 0, 320, 180) });
            Assert.True(ppt.Load());
            // The caller gets Clone() of the playloop rather than the object the presentation
            // holds.
            return ppt.GetPlayloop(zone).Clone();
        }

        /// <summary>
        /// One presentation with one item of each media kind is carried through every persistence
        /// operation in turn. The later steps reuse the folder and files that the earlier ones left
        /// behind.
        /// </summary>
        [Fact]
        public void Playlist_SaveLoadDuplicateDeleteBackupRestore()
        {
            var files = new ModelTestEnv.MediaFiles("Hello");

            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180),
                new ImagePlayitem() { FilePath = new Uri(files.Image).AbsoluteUri, Duration = 9 },
                new VideoPlayitem() { FilePath = new Uri(files.Video).AbsoluteUri },
                new AudioPlayitem() { FilePath = files.Audio },
                new TickerPlayitem() { FilePath = files.Text, Effect = SignTextEffect.Scroll, Background = Color.FromArgb(128, 1, 2, 3) },
                new WidgetPlayitem() { FilePath = files.Widget, Duration = 12 });

            // save: config.xml and the presentation's .tsk
            string dir = ModelTestEnv.NewDir("pl");
            var pl = MakePlaylist(dir, "Lobby", ppt);
            pl.TemplateSpecialType = TemplateSpecialType.LegacySD;   // picks the translator at export
            Assert.True(pl.Save());
            Assert.True(File.Exists(Path.Combine(dir, "config.xml")));
            string tsk = Path.Combine(dir, ppt.UUID + ".tsk");
            WaitForTsk(tsk);

            // load
            var loaded = new Playlist(dir);
            Assert.True(loaded.Load());
            Assert.Equal("Lobby", loaded.Name);
            var lp = loaded.GetFirstPresentation();
            Assert.Equal(ppt.UUID, lp.UUID);
            // Items must come back in the order they were added, each with its own playitem type.
            var items = LoadZone(lp, "zone1").Items;
            Assert.Equal(new[] { typeof(ImagePlayitem), typeof(VideoPlayitem), typeof(AudioPlayitem), typeof(TickerPlayitem), typeof(WidgetPlayitem) },
                items.Select(i => i.GetType()).ToArray());
            var ticker = (TickerPlayitem)items[3];
            Assert.Equal(SignTextEffect.Scroll, ticker.Effect);
            // Colors are compared through ToArgb because Color equality also compares the name
            // state, not just the channel values.
            Assert.Equal(Color.FromArgb(128, 1, 2, 3).ToArgb(), ticker.Background.ToArgb());
            // UTC is the single preference value that MakeWidget writes into the widget's
            // config.xml.
            Assert.Equal("UTC", ((WidgetPlayitem)items[4]).PreferencesValue.Single().Value);
            // The widget's file modification time is restored rather than left at its default.
            Assert.NotEqual(DateTime.MinValue, ((WidgetPlayitem)items[4]).FileModifyTime);

            // duplicate: new folder, new presentation id, its own .tsk
            string dir2 = ModelTestEnv.NewDir("dup");
            // Duplicate takes the new playlist GUID, the new name and the target folder as a URI.
            // It writes a .tsk for a presentation with a fresh UUID.
            var dup = loaded.Duplicate(Guid.NewGuid(), "Lobby copy", new Uri(dir2));
            var dp = dup.GetFirstPresentation();
            Assert.NotEqual(ppt.UUID, dp.UUID);
            Assert.True(File.Exists(Path.Combine(dir2, dp.UUID + ".tsk")));
            var dupLoaded = new Playlist(dir2);
            Assert.True(dupLoaded.Load());
            Assert.Equal("Lobby copy", dupLoaded.Name);
            // The template special type set before the first save is carried into the copy's
            // config.
            Assert.Equal(TemplateSpecialType.LegacySD, dupLoaded.TemplateSpecialType);

            // delete
            Assert.True(dup.Delete());
            // Delete removes the duplicate's whole folder, not just its files.
            Assert.False(Directory.Exists(dir2));

            // back up to a .pls, then restore it as the import does: unpack and load
            string bkDir = ModelTestEnv.NewDir("bk");
            // Backup writes the name plus .pls into bkDir. No sibling folder with a -backup suffix
            // may remain beside the playlist folder.
            Assert.True(pl.Backup("lobby-backup", bkDir));
            string pls = Path.Combine(bkDir, "lobby-backup.pls");
            Assert.True(File.Exists(pls));
            Assert.False(Directory.Exists(dir + "-backup"));

            // The restore folder is named after the original playlist GUID, and the restored
            // playlist must report that same GUID.
            string restoreDir = Path.Combine(ModelTestEnv.NewDir("restore"), pl.GUID.ToString());
            string err;
            // The extraction error text is passed as the assertion message, so a failure shows why
            // unpacking failed.
            Assert.True(CommonAPIs.ExtractZip(new Uri(pls), new DirectoryInfo(restoreDir), out err), err);
            var restored = new Playlist(restoreDir);
            Assert.True(restored.Load());
            Assert.Equal(pl.GUID, restored.GUID);
            var rItems = LoadZone(restored.GetFirstPresentation(), "zone1").Items;
            Assert.Equal(5, rItems.Count);
            // media other than images travel inside the package
            var rVideo = (FilePlayitem)rItems[1];
            // After restore, the video's path points into UserResource/backup under the restore
            // folder, and that file must exist.
            Assert.Contains(Path.Combine("UserResource", "backup", "clip.mp4"), new Uri(rVideo.FilePath).LocalPath);
            Assert.True(File.Exists(new Uri(rVideo.FilePath).LocalPath));

            // a presentation no longer in the playlist loses its .tsk and its unpacked cache on save
            string cache = lp.FullPath;
            Assert.True(Directory.Exists(cache));
            // Removing the only time slot leaves the loaded presentation referenced by nothing.
            Assert.True(loaded.RemoveTimeSlot(Component.GetComponentList<TimeSlotSetting>(loaded.Content).Single()));
            Assert.True(loaded.Save());
            // loaded was opened from the same folder that pl saved to, so its save deletes the
            // .tsk that pl's save produced.
            Assert.False(File.Exists(tsk));
            Assert.False(Directory.Exists(cache));
        }
        [Fact]
        public void PresentationSave_TakesLedBlinkChangeAsSaved()
        {
            // IsChanged decides whether Playlist.Save repacks the .tsk.
            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180));
            // The first save sets the baseline, so the IsChanged checked below is raised by the
            // two LED settings alone.
            Assert.True(ppt.Save());
            ppt.LEDBlinkEnable = true;
            ppt.LEDBlinkInterval = 1.5;
            Assert.True(ppt.IsChanged);
            Assert.True(ppt.Save());
            // A successful Save clears IsChanged.
            Assert.False(ppt.IsChanged);
        }
    }
}
