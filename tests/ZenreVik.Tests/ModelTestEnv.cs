/*
 * Builds a process-wide test environment once, under a lock, and hands out folders, images,
 * template packages, presentations and widget packages built on it. Init picks a random temp root
 * and, if no Settings instance exists yet, plants one into the singleton's private Lazy field
 * through reflection. It then starts Recent and ResourcePool with files under the data folder.
 * Root and MakeTemplate call Init, and NewDir goes through Root, so any helper can be used first.
 * Every test class shares one root per process, and each helper call gets its own folder through a
 * random suffix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Test environment of the model tests: Settings pointing the program folders at the build's output
    /// and the data folders into one temp root (the real Settings needs the program's entry assembly and
    /// the user's profile), the resource pool and Recent started as ManagerService does, and builders for
    /// template packages and media.
    /// </summary>
    internal static class ModelTestEnv
    {
        /// <summary>
        /// Serialises the one-time setup when test classes run in parallel.
        /// </summary>
        private static readonly object s_lock = new object();
        private static string s_root;

        public static string Root
        {
            get { Init(); return s_root; }
        }

        public static void Init()
        {
            lock (s_lock)
            {
                // s_root doubles as the done flag, so later calls return without touching
                // Settings, Recent or ResourcePool again.
                if (s_root != null)
                    return;
                // The root folder name takes the first 8 hex characters of a new GUID.
                s_root = Path.Combine(Path.GetTempPath(), "zrv-model-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                // the program folder is the test's output, where the build copies what ZenreVik.exe ships
                string app = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                string data = Path.Combine(s_root, "data");
                // Tmp is created up front because it is the TempDir given to Settings below.
                Directory.CreateDirectory(Path.Combine(data, "Tmp"));

                var field = typeof(Settings).GetField("c_Instance", BindingFlags.NonPublic | BindingFlags.Static);
                // This is the private static Lazy<Settings> behind the singleton.
                var lazy = (Lazy<Settings>)field.GetValue(null);
                // If a real Settings was already created, it is kept and none of the paths below
                // are applied.
                if (!lazy.IsValueCreated)
                {
                    // GetUninitializedObject runs no constructor, so the base class's _fix, _var
                    // and _lock fields would stay null. They are set by hand before
                    // InitFixSettings runs.
                    var settings = (Settings)FormatterServices.GetUninitializedObject(typeof(Settings));
                    var baseType = typeof(Settings).BaseType;
                    baseType.GetField("_fix", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new Dictionary<string, string>());
                    baseType.GetField("_var", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new Dictionary<string, string>());
                    baseType.GetField("_lock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new object());
                    // The argument is a single string array of alternating keys and values: nine
                    // pairs, with program folders under the test output and data folders under the
                    // temp root.
                    baseType.GetMethod("InitFixSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { new string[] {
                        "ApplicationDir", app,
                        "SysTemplate", Path.Combine(app, "Templates"),
                        "internalContent", Path.Combine(app, "AppData", "content"),
                        "internalImages", Path.Combine(app, "AppData", "images"),
                        "SignLibData", Path.Combine(app, "SignLibData"),
                        "AppDataDir", data,
                        "PlaylistDir", Path.Combine(data, "playlist"),
                        "TempDir", Path.Combine(data, "Tmp"),
                        "LogDir", Path.Combine(data, "Log") } });
                    // A new Lazy that returns the prepared object replaces the old one in the
                    // static field.
                    field.SetValue(null, new Lazy<Settings>(() => settings));
                }

                // Recent is started first because ResourcePool.StartUp takes it as an argument.
                Recent.GetInstance().Startup(Path.Combine(data, "recent.xml"), 1000);
                ResourcePool.GetInstance().StartUp(Path.Combine(data, "pool"), 1000, Recent.GetInstance());
            }
        }

        public static string NewDir(string name)
        {
            // Each folder gets the first 6 hex characters of a new GUID as a suffix, so repeated
            // names never collide.
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void SaveImage(string path, int width, int height)
        {
            using (var bmp = new Bitmap(width, height))
            {
                // The Graphics object is disposed before the bitmap is saved, so the fill is
                // finished when the JPEG is written.
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.SteelBlue);
                bmp.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>An unpacked template: thumbnail (its size is the resolution), index page and info.xml.</summary>
        public static string MakeTemplate(bool withInfo = true, int width = 320, int height = 180)
        {
            // Init must run first because TmpPath is read from the Settings planted there.
            Init();
            string dir = Path.Combine(Settings.GetInstance().TmpPath, "tpl-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            SaveImage(Path.Combine(dir, Presentation.STR_TNUMBNAIL), width, height);
            // The index page carries TEMPLATE_LIB_KEY inside its head element.
            File.WriteAllText(Path.Combine(dir, Presentation.STR_INDEX_HTML), "<html><head>" + Presentation.TEMPLATE_LIB_KEY + "</head></html>");
            if (withInfo)
                File.WriteAllText(Path.Combine(dir, Presentation.STR_INFO_XML),
                    "<template xmlns=\"http://schemas.signapps.org/sign-config-file-1.0\"><uuid>" + Guid.NewGuid() + "</uuid><version>1.0</version><name>Test</name>"
                    + "<resolution><width>" + width + "</width><height>" + height + "</height></resolution></template>");
            return dir;
        }

        /// <summary>A presentation on a template with one playloop zone, loaded as PresentationParser would.</summary>
        public static Presentation MakePresentation(string zoneId, Rectangle rect, params Playitem[] items)
        {
            var ppt = new Presentation(new Uri(MakeTemplate()), Guid.NewGuid(), false);
            ppt.AddElement(zoneId, new ElementBaseInfo() { ElementType = ELEMENT_TYPE.Playloop, Rect = rect, ZIndex = 3 });
            // This is the local Assert below, which throws InvalidOperationException, not xUnit's
            // Assert.
            Assert(ppt.Load(), "presentation load");
            var loop = new Playloop();
            // Items keep the given order; with no items the zone gets an empty playloop.
            loop.Items.AddRange(items);
            ppt.SetPlayloop(zoneId, loop);
            return ppt;
        }

        /// <summary>One file of each media kind in a new folder: image, video, audio, ticker text and a widget.</summary>
        public class MediaFiles
        {
            public readonly string Image, Video, Audio, Text, Widget;

            public MediaFiles(string tickerText)
            {
                string media = NewDir("media");
                Image = Path.Combine(media, "photo.jpg");
                SaveImage(Image, 64, 48);
                Video = Path.Combine(media, "clip.mp4");
                File.WriteAllBytes(Video, new byte[] { 0, 0, 0, 24 });
                Audio = Path.Combine(media, "song.mp3");
                File.WriteAllBytes(Audio, new byte[] { 0xFF, 0xFB });
                Text = Path.Combine(media, "news.txt");
                File.WriteAllText(Text, tickerText);
                // The widget is built in the same media folder and leaves its clock-src source
                // folder beside the .wgt.
                Widget = MakeWidget(media, "clock");
            }
        }

        public static string MakeWidget(string dir, string name)
        {
            // The source folder stays on disk next to the archive after zipping.
            string src = Path.Combine(dir, name + "-src");
            Directory.CreateDirectory(src);
            // The config names the widget and sets one preference, zone, to UTC, which the
            // playlist test reads back.
            File.WriteAllText(Path.Combine(src, "config.xml"),
                "<widget xmlns=\"http://www.w3.org/ns/widgets\"><name>" + name + "</name><preference name=\"zone\" value=\"UTC\"/></widget>");
            string wgt = Path.Combine(dir, name + ".wgt");
            // Recursion is on with an empty file filter, and the entries are stored relative to
            // src, so config.xml sits at the archive root.
            new FastZip().CreateZip(wgt, src, true, "");
            return wgt;
        }

        public static void Assert(bool condition, string what)
        {
            // Setup failures surface as InvalidOperationException with a "setup failed: " prefix,
            // not as xUnit assertion failures.
            if (!condition) throw new InvalidOperationException("setup failed: " + what);
        }
    }
}
