/*
 * Each test makes a fresh program folder holding copies of the language files deployed beside the
 * test binaries, points the LangManager singleton at it with Startup, and switches Culture to
 * check Text. GetInstance hands every test the same object, so each test leaves it as it found it:
 * the first removes its handler in finally, and the second ends by setting en-US back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Localization;

namespace ZenreVik.Tests
{
    /// <summary>Language menu job: the cultures LangManager lists, and the strings of the one picked.</summary>
    public class AppLanguageTests
    {
        /// <summary>A program folder holding the shipped language files.</summary>
        static string _app_dir()
        {
            // Each call gets its own random folder, so File.Copy without overwrite never meets an
            // existing file.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var lang = Path.Combine(dir, LangManager.LANGUAGE_DIR_NAME);
            Directory.CreateDirectory(lang);
            foreach (var f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LangManager.LANGUAGE_DIR_NAME)))
                File.Copy(f, Path.Combine(lang, Path.GetFileName(f)));
            return dir;
        }

        [Fact]
        public void PickingACulture_ChangesTheStringsAndTellsTheMenus()
        {
            var lm = LangManager.GetInstance();
            // The cultures listed come from the language files in the folder given here, which is
            // why both tests call Startup on the shared instance again.
            lm.Startup(_app_dir());
            Assert.Contains(CultureInfo.GetCultureInfo("en-US"), lm.AvailableCultures);
            Assert.Contains(CultureInfo.GetCultureInfo("zh-TW"), lm.AvailableCultures);

            int changed = 0;
            EventHandler h = (s, e) => changed++;
            lm.CultureChanged += h;
            try
            {
                // CreateSpecificCulture returns a new instance, yet the Assert.Same below expects
                // Culture to be the very object listed in AvailableCultures, so the setter must
                // keep the listed instance rather than the one passed in.
                lm.Culture = CultureInfo.CreateSpecificCulture("zh-TW");
                Assert.Equal("匯出", lm.Text("Button.Export"));
                // the language menu ticks the item whose culture is the current one (reference compare)
                Assert.Same(lm.AvailableCultures.First(c => c.Name == "zh-TW"), lm.Culture);
                // The translated text is a format string with a {0} slot, filled here with the
                // file name.
                Assert.Equal("下列檔案未加入：a.mp4", string.Format(lm.Text("Text.Warning.FileNotAdd"), "a.mp4"));

                lm.Culture = CultureInfo.CreateSpecificCulture("en-US");
                Assert.Equal("Export", lm.Text("Button.Export"));
                // Two assignments to Culture, to two different cultures, must raise CultureChanged
                // exactly twice.
                Assert.Equal(2, changed);
            }
            finally
            {
                // Without this the shared instance would keep counting into a variable that later
                // tests never read.
                lm.CultureChanged -= h;
            }
        }

        [Fact]
        public void MissingKeyInCulture_FallsBackToEnglish_ThenToTheKey()
        {
            var dir = _app_dir();
            // A German file that defines only Button.Export, so every other key is missing for
            // de-DE.
            File.WriteAllText(Path.Combine(dir, LangManager.LANGUAGE_DIR_NAME, "de-DE.xml"),
                "<language culture=\"de-DE\"><string key=\"Button.Export\">Exportieren</string></language>");
            var lm = LangManager.GetInstance();
            lm.Startup(dir);

            lm.Culture = CultureInfo.CreateSpecificCulture("de-DE");
            Assert.Equal("Exportieren", lm.Text("Button.Export"));
            // A key missing in de-DE gives the en-US text.
            Assert.Equal("Export to USB", lm.Text("Button.ExportToUSB"));
            // A key found in no language comes back as the key itself.
            Assert.Equal("No.Such.Key", lm.Text("No.Such.Key"));
            // fr-FR has no language file, so the setter throws ArgumentException.
            Assert.Throws<ArgumentException>(() => lm.Culture = CultureInfo.CreateSpecificCulture("fr-FR"));

            // Restores English for later tests; this is not in a finally, so a failed assert above
            // leaves de-DE set.
            lm.Culture = CultureInfo.CreateSpecificCulture("en-US");
        }
    }
}
