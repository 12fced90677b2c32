/*
 * Tests the update check and download against a local FileServer. The constructor creates a sign
 * folder under a temp web root, starts the server on it, and sets the default UI culture to en-US
 * so the Reason texts compare in English. Dispose undoes all three. Publish writes a manifest for
 * the product code with one module version and installer name, and Check asks the singleton
 * Updater whether that manifest offers more than a given version. DownloadAsync gets only a target
 * folder and file name, so it is called after a successful check on the same singleton.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using SAUpdater;
using UpdateServer;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>Update check and download (SAUpdater.Updater) against the update-server stand-in.</summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Product code written into the manifest; Check passes the same Guid, so the product entry
        /// matches.
        /// </summary>
        static readonly Guid Code = new Guid("40C2E126-F367-4525-8530-C3F27DA9057A");
        readonly string _www = Path.Combine(Path.GetTempPath(), "upd_www_" + Path.GetRandomFileName());
        readonly string _download = Path.Combine(Path.GetTempPath(), "upd_dl_" + Path.GetRandomFileName());
        readonly FileServer _server;
        /// <summary>
        /// Saved so Dispose can put back the process-wide default UI culture.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.DefaultThreadCurrentUICulture;

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(_www, "sign"));
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            _server = new FileServer(_www);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            CultureInfo.DefaultThreadCurrentUICulture = _culture;
            Directory.Delete(_www, true);
            if (Directory.Exists(_download)) Directory.Delete(_download, true);
        }

        void Publish(string version, string file = "ZenreVik-2.0.0.0.msi", bool writeMsi = true)
        {
            // The manifest has one product, one update and a main module giving the version,
            // installer file name and one feature line.
            File.WriteAllText(Path.Combine(_www, "sign", "update.xml"),
                "<updates xmlns=\"http://schemas.britedex.org/ame-update-1-0\"><product id=\"{" + Code + "}\">" +
                "<update><module name=\"main\"><version>" + version + "</version><file>" + file + "</file>" +
                "<feature>Faster export</feature></module></update></product></updates>");
            // With writeMsi false the manifest names an installer the server does not have.
            if (writeMsi) File.WriteAllText(Path.Combine(_www, "sign", file), "msi bytes");
        }

        UpdateCheckResult Check(string current)
        {
            // Blocks on Result, so each check finishes or throws inside the test.
            return Updater.GetInstance().CheckUpdateAvailableAsync(_server.BaseUrl + "sign", "update.xml",
                Code, new Version(current), false, 0).Result;
        }

        [Fact]
        public void NewerVersion_IsOfferedAndDownloadLandsInUpdateFolder()
        {
            Publish("2.0.0.0");
            var result = Check("1.0.0.0");
            // If no update is offered, Reason becomes the failure message.
            Assert.True(result.IsUpdateAvailable, result.Reason);
            Assert.Equal("2.0.0.0", result.NewVersion);
            Assert.Equal("Faster export", result.NewFeature);

            var updater = Updater.GetInstance();
            var done = new ManualResetEventSlim();
            UpdateCompleteEventArgs completed = null;
            // The handler sets the event so the test can wait for the background download to
            // finish.
            Updater.UpdateCompleteEventHandler handler = (s, e) => { completed = e; done.Set(); };
            updater.UpdateCompleted += handler;
            try
            {
                updater.DownloadAsync(_download, "update.msi");
                // Thirty-second limit; the handler comes off in finally, so later tests on the
                // same singleton don't trigger it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            finally { updater.UpdateCompleted -= handler; }

            Assert.False(completed.IsCancel);
            // The file lands under the folder and name given to DownloadAsync and holds what the
            // server published.
            Assert.Equal(Path.Combine(_download, "update.msi"), completed.DownloadFilePath);
            Assert.Equal("msi bytes", File.ReadAllText(completed.DownloadFilePath));
        }

        [Fact]
        public void SameVersion_NoUpdate()
        {
            Publish("2.0.0.0");
            // An equal version is not offered.
            var result = Check("2.0.0.0");
            Assert.False(result.IsUpdateAvailable);
            Assert.Equal("No update available.", result.Reason);
        }

        [Fact]
        public void MalformedOrMissingXml_ReportsLoadError()
        {
            File.WriteAllText(Path.Combine(_www, "sign", "update.xml"), "<updates><product");
            // A cut-off document and a missing one give the same load reason.
            Assert.Equal("Could not load the xml from the server.", Check("1.0.0.0").Reason);
            File.Delete(Path.Combine(_www, "sign", "update.xml"));
            Assert.Equal("Could not load the xml from the server.", Check("1.0.0.0").Reason);
        }

        [Fact]
        public void InstallerMissingOrNotMsi_NoUpdate()
        {
            Publish("2.0.0.0", writeMsi: false);
            var missing = Check("1.0.0.0");
            Assert.False(missing.IsUpdateAvailable);
            // With the installer absent, the check offers no update and reports the network
            // reason.
            Assert.Equal("Network connection is unavailable.", missing.Reason);

            Publish("2.0.0.0", "ZenreVik-2.0.0.0.zip");
            // An installer name ending in .zip is refused with the installer-path reason.
            Assert.Equal("Could not get the path of the new installer.", Check("1.0.0.0").Reason);
        }
    }
}
