/*
 * Tests the static SignStaticLogger. Each test initialises it on its own temp folder. Dispose
 * uninitialises it, sets the file count and size limit back to 10 and 1 MB, and deletes the
 * folder, so the next test starts from the same settings. The first test checks the file name and
 * line format. The second shrinks the limits to force rolling and pruning, then checks the
 * single-file size mode.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SignApp.Logger;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>SignStaticLogger as weblib's InitLog sets it up: WebSvc.log, size rolling, a kept file count.</summary>
    public class UpdaterLoggerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a new random folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "log_" + Path.GetRandomFileName());

        public void Dispose()
        {
            SignStaticLogger.UnInitialize();
            SignStaticLogger.SetParameter(10, 1024 * 1024);
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void Initialize_WritesTimestampedFileInGivenFolder()
        {
            Assert.Equal(SignLogReturnCode.Success, SignStaticLogger.Initialize(
                Path.Combine(_dir, "WebSvc.log"), SignLogLevel.Trace, SignLogType.LogFileSizeRolling, true, true));
            SignStaticLogger.LogInfo("Init");
            // The logger is shut down before the file is read; FilePath is still read afterwards
            // and must name the one file.
            SignStaticLogger.UnInitialize();

            var file = Assert.Single(Directory.GetFiles(_dir));
            Assert.Equal(file, SignStaticLogger.FilePath);
            // The name is the base name plus a timestamp with year, month, day, hour, minute,
            // second and three millisecond digits.
            Assert.Matches(@"^WebSvc_\d{4}_\d\d_\d\d_\d\d_\d\d_\d\d_\d{3}\.log$", Path.GetFileName(file));
            // Each line holds tab-separated level and calling method's full name, so renaming this
            // test changes the expected text.
            Assert.Matches(@"\t<Info>\t\[ZenreVik\.Tests\.UpdaterLoggerTests\.Initialize_WritesTimestampedFileInGivenFolder\(\)\]\tInit",
                File.ReadAllText(file));
        }

        [Fact]
        public void SizeRolling_KeepsFileCount_SizeMode_KeepsOneFile()
        {
            Directory.CreateDirectory(_dir);
            // A file with the same base name, already there, which the pruning must remove.
            File.WriteAllText(Path.Combine(_dir, "WebSvc_old.log"), "old");
            // A ten-byte limit means each logged line starts a new file, and only three are kept.
            SignStaticLogger.SetParameter(3, 10);
            SignStaticLogger.Initialize(Path.Combine(_dir, "WebSvc.log"), SignLogLevel.Trace, SignLogType.LogFileSizeRolling);
            for (int i = 0; i < 6; i++)
            {
                // The short sleep keeps the millisecond timestamps, and so the file names, apart
                // between rolls.
                Thread.Sleep(5);
                Assert.Equal(SignLogReturnCode.Success, SignStaticLogger.LogInfo("line " + i));
            }
            var kept = Directory.GetFiles(_dir);
            // Six lines were written, but only three files remain and the older file is gone:
            // older ones are pruned down to the count.
            Assert.Equal(3, kept.Length);
            Assert.DoesNotContain(Path.Combine(_dir, "WebSvc_old.log"), kept);
            // FilePath follows the newest file, which holds the last line.
            Assert.Contains("line 5", File.ReadAllText(SignStaticLogger.FilePath));

            SignStaticLogger.UnInitialize();
            Directory.Delete(_dir, true);
            // LogFileSize mode with the same small limit still leaves one file that holds the last
            // line.
            SignStaticLogger.Initialize(Path.Combine(_dir, "Sign.log"), SignLogLevel.Trace, SignLogType.LogFileSize);
            for (int i = 0; i < 4; i++)
            {
                Thread.Sleep(5);
                SignStaticLogger.LogInfo("size " + i);
            }
            Assert.Contains("size 3", File.ReadAllText(Assert.Single(Directory.GetFiles(_dir))));
        }
    }
}
