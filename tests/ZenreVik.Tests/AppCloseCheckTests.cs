using System.Collections.Generic;
using Xunit;
using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Closing the main window asks first while a playlist is still being sent
    /// (MainWindow._confirm_stop_syncronize → ContentStatus.IsProcessing, following the ContentSynchronizer).
    /// </summary>
    [Collection("Export")]
    public class AppCloseCheckTests
    {
        [Fact]
        public void ContentStatus_IsProcessingWhileTheExportRuns_AndNotAfter()
        {
            var plst = ExportTestEnv.MakePlaylist();
            var seen = new List<bool>();
            using (var status = new ContentStatus(plst.GUID))
            {
                Assert.False(status.IsProcessing);
                status.PropertyChanged += (s, e) => { lock (seen) seen.Add(status.IsProcessing); };

                // the export's end, success or failure, is not what this job rests on
                ExportTestEnv.ExportToUsb(plst, ModelTestEnv.NewDir("usb"), null, null);

                Assert.Contains(true, seen);
                Assert.False(status.IsProcessing);
            }
        }
    }
}
