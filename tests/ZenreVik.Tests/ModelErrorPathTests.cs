/*
 * Exercises the model's failure paths: a playlist item whose media file is missing, widget
 * packages that are not zips or carry a config.xml in another namespace, a template package with
 * no info.xml, and a PowerPointPlayitem when no extensions are supported for it. Each test builds
 * its inputs on disk with the ModelTestEnv helpers and ModelPlaylistTests.MakePlaylist. It then
 * checks one of three things: the translator output, the item's own properties, or what a reloaded
 * playlist keeps. The translator tests load the single script file from TranslateResult as XML and
 * pick elements by a region attribute made of the presentation UUID, a dot and the zone id.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.Translator;

namespace ZenreVik.Tests
{
    public class ModelErrorPathTests
    {
        /// <summary>
        /// Only the image exists on disk. The SMIL must keep an img element in the zone's region,
        /// have no video element at all, and list no content file for the missing path.
        /// </summary>
        [Fact]
        public void MissingItemFile_IsLeftOutOfTheSmilAndRemovedByRemoveInvalidFile()
        {
            string media = ModelTestEnv.NewDir("media");
            string img = Path.Combine(media, "photo.jpg");
            ModelTestEnv.SaveImage(img, 32, 32);
            // Only the path is built and no file is written, which makes the video the missing
            // item.
            string gone = Path.Combine(media, "gone.mp4");
            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180),
                new ImagePlayitem() { FilePath = new Uri(img).AbsoluteUri },
                new VideoPlayitem() { FilePath = new Uri(gone).AbsoluteUri });
            var pl = ModelPlaylistTests.MakePlaylist(ModelTestEnv.NewDir("pl"), "Missing", ppt);

            var result = new TranslateResult();
            Assert.True(PlaylistBaseTranslator.Translate(pl, ExportMode.USB, ref result));
            var smil = XDocument.Load(result.ScriptFiles.Single().SourceFile);
            Assert.Empty(smil.Descendants("video"));
            Assert.Single(smil.Descendants("img"), e => (string)e.Attribute("region") == ppt.UUID + ".zone1");
            // ContentFiles is matched on the local path, while the playitem itself was given a
            // file URI.
            Assert.DoesNotContain(result.ContentFiles, f => f.SourceFile == gone);

            // RemoveInvalidFile yields the paths it dropped. The expected list is exactly the
            // missing video's local path, not the file URI it was set with, and the zone keeps
            // only the image afterwards.
            var removed = pl.RemoveInvalidFile().ToList();
            Assert.Equal(new[] { gone }, removed);
            Assert.Single(ppt.GetPlayloop("zone1").Items);
        }

        [Fact]
        public void UnknownWidgetPackage_IsInvalidAndHasNoPreferences()
        {
            // Three packages are built: a text file with a .wgt name, a zip holding only
            // index.html, and a zip whose config.xml uses a namespace other than the one
            // MakeWidget writes.
            string media = ModelTestEnv.NewDir("media");
            string notAZip = Path.Combine(media, "broken.wgt");
            File.WriteAllText(notAZip, "not a widget");
            string noConfigRoot = Path.Combine(media, "other.wgt");
            Directory.CreateDirectory(Path.Combine(media, "src"));
            File.WriteAllText(Path.Combine(media, "src", "index.html"), "<html/>");
            // The zip is made before config.xml is written into src, so this archive holds only
            // index.html.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(noConfigRoot, Path.Combine(media, "src"), true, "");
            // Written after the first zip, so only the second archive carries this config.xml.
            File.WriteAllText(Path.Combine(media, "src", "config.xml"), "<widget xmlns=\"urn:not-w3c\"><name>x</name></widget>");
            string wrongNs = Path.Combine(media, "wrongns.wgt");
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(wrongNs, Path.Combine(media, "src"), true, "");

            // FilePath is a plain local path here, not a file URI.
            var broken = new WidgetPlayitem() { FilePath = notAZip };
            Assert.False(broken.IsValid);
            // An unreadable package gives an empty Name rather than null, and no preferences.
            Assert.Equal(string.Empty, broken.Name);
            Assert.Empty(broken.PreferencesValue);
            // GetWidgetFile returns null both for a file that is not a zip and for a zip whose
            // config.xml is in the other namespace.
            Assert.Null(WidgetFile.GetWidgetFile(new Uri(notAZip)));
            Assert.Null(WidgetFile.GetWidgetFile(new Uri(wrongNs)));

            // This is the control case: a package from MakeWidget is valid, and its Name is the
            // name element written into its config.xml.
            var good = new WidgetPlayitem() { FilePath = ModelTestEnv.MakeWidget(media, "clock") };
            Assert.True(good.IsValid);
            Assert.Equal("clock", good.Name);
        }

        [Fact]
        public void TemplatePackageWithoutInfoXml_FailsToLoadAndLeavesNoCache()
        {
            // With withInfo false, the folder gets the thumbnail and index page but no info.xml.
            string tpl = ModelTestEnv.MakeTemplate(withInfo: false);
            string tsk = Path.Combine(ModelTestEnv.NewDir("tsk"), Guid.NewGuid() + ".tsk");
            // Packing the folder into a .tsk still succeeds; the failure shows only when the task
            // is loaded.
            Assert.True(TaskFileInfo.CreateTaskFile(new DirectoryInfo(tpl), tsk));

            Assert.Null(TaskFileInfo.LoadUserTask(tsk, "cache-noinfo"));
            // The cache folder is DataDir, the unzip dir, the user-unzip dir and the key passed to
            // LoadUserTask. It must be absent, or present but empty.
            string cacheRoot = Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP, "cache-noinfo");
            Assert.True(!Directory.Exists(cacheRoot) || !Directory.EnumerateFileSystemEntries(cacheRoot).Any());

            // A playlist whose presentation package has no info.xml:
            var ppt = new Presentation(new Uri(tpl), Guid.NewGuid(), false);
            ppt.AddElement("zone1", new ElementBaseInfo() { ElementType = ELEMENT_TYPE.Playloop, Rect = new Rectangle(0, 0, 320, 180) });
            // Loading the unpacked folder succeeds even without info.xml, so the playlist can be
            // saved with it.
            Assert.True(ppt.Load());
            string dir = ModelTestEnv.NewDir("pl");
            var pl = ModelPlaylistTests.MakePlaylist(dir, "No info", ppt);
            Assert.True(pl.Save());
            // The .tsk must have entries before the playlist is reopened, otherwise the load would
            // race the background packing.
            ModelPlaylistTests.WaitForTsk(Path.Combine(dir, ppt.UUID + ".tsk"));
            // its time slot is dropped on load: the playlist opens without that content
            var back = new Playlist(dir);
            Assert.True(back.Load());
            Assert.Empty(back.GetAllPresentation());
        }
        /// <summary>
        /// PowerPointPlayitem.SupportFileExtension is expected to be empty in this environment. The
        /// translated zone must then hold only the img element, and the deck must not appear among
        /// the content files.
        /// </summary>
        [Fact]
        public void PowerPointItem_WithoutPowerPoint_IsNotOfferedAndIsDroppedFromTheSmil()
        {
            string media = ModelTestEnv.NewDir("media");
            string deck = Path.Combine(media, "deck.pptx");
            File.WriteAllBytes(deck, new byte[] { 0x50, 0x4B, 0x03, 0x04 });
            string img = Path.Combine(media, "photo.jpg");
            ModelTestEnv.SaveImage(img, 32, 32);
            Assert.Empty(PowerPointPlayitem.SupportFileExtension);

            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180),
                new PowerPointPlayitem() { FilePath = new Uri(deck).AbsoluteUri },
                new ImagePlayitem() { FilePath = new Uri(img).AbsoluteUri });
            var pl = ModelPlaylistTests.MakePlaylist(ModelTestEnv.NewDir("pl"), "Deck", ppt);
            var result = new TranslateResult();
            Assert.True(PlaylistBaseTranslator.Translate(pl, ExportMode.USB, ref result));
            Assert.DoesNotContain(result.ContentFiles, f => f.SourceFile == deck);
            // Descendants of every element name that point at the zone's region are gathered, so
            // an element of any kind emitted for the deck would show up in the comparison.
            var zoneMedia = XDocument.Load(result.ScriptFiles.Single().SourceFile).Descendants()
                .Where(e => (string)e.Attribute("region") == ppt.UUID + ".zone1").ToList();
            Assert.Equal(new[] { "img" }, zoneMedia.Select(e => e.Name.LocalName).ToArray());
        }
    }
}
