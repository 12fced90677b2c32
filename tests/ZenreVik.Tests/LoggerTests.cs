using System.IO;
using SignApp.Logger;
using Xunit;

namespace ZenreVik.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Log_WritesLineToFileNamedInInitialize()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var path = Path.Combine(dir, "Sign.log");
            Assert.Equal(SignLogReturnCode.Success,
                SignStaticLogger.Initialize(path, SignLogLevel.Trace, SignLogType.LogFileSize, false));
            Assert.Equal(SignLogReturnCode.Success, SignStaticLogger.LogInfo("hello logger"));
            SignStaticLogger.UnInitialize();

            Assert.Contains("hello logger", File.ReadAllText(path));
        }
    }
}
