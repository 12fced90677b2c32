/*
 * Tests RS232Manager's protocol list: built-ins from the defaults file, adding and editing through
 * copies, binding to playlists, and writing XML and reading it back. Load takes a settings
 * document holding an rs-232 element, or null to get only the built-ins. The last test goes
 * through a SettingsBase subclass to check that protocols are saved and loaded with the settings
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ZennoLix.Sign.Config;
using ZennoLix.Sign.RS232;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>RS232 protocols (RS232Manager): built-ins, add/edit, bind, save and load back.</summary>
    public class RS232Tests
    {
        /// <summary>
        /// Wraps the rs-232 fragment in a settings root so that Load sees the same shape as a
        /// settings file.
        /// </summary>
        static XmlDocument Settings(string rs232Xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<settings>" + rs232Xml + "</settings>");
            return doc;
        }

        [Fact]
        public void Load_ListsBuiltInProtocolsFromDefaultsFile()
        {
            var mgr = new RS232Manager();
            // Null settings give only what the defaults file provides.
            mgr.Load(null);

            Assert.Contains("New", mgr.SavedProtocolNameSet);
            Assert.Contains("Generic display", mgr.SavedProtocolNameSet);
            var builtIn = mgr.GetProtocol("Generic display");
            Assert.Equal("POWER ON", builtIn.Command_Display_On);
            Assert.Equal(RS232_BaudRate.Rate_9600, builtIn.BaudRate);
        }

        [Fact]
        public void AddEditBindSaveLoad_RoundTripsProtocolAndBinding()
        {
            var mgr = new RS232Manager();
            var playlist = Guid.NewGuid();

            // Called with no name, GetProtocol returns a new protocol named "New".
            var added = mgr.GetProtocol();
            Assert.Equal("New", added.DisplayName);
            added.DisplayName = added.Name = "Lobby TV";
            added.Command_Display_On = "PON";
            added.SendEOL = RS232_EOL.CR_AND_LF;
            added.BaudRate = RS232_BaudRate.Rate_19200;
            mgr.SetProtocol("Lobby TV", added);

            var edited = mgr.GetProtocol("Lobby TV");
            edited.Command_Display_Off = "POFF";
            // GetProtocol hands out a copy, so an edit is not visible until SetProtocol stores it.
            Assert.NotEqual("POFF", mgr.GetProtocol("Lobby TV").Command_Display_Off);
            mgr.SetProtocol("Lobby TV", edited);
            mgr.BindTarget("Lobby TV", playlist, RS232BindType.Playlist);
            Assert.False(mgr.IsNewProtocol("Lobby TV"));

            var xml = mgr.GenerateXml();
            // The renamed protocol must be written under its new name and not as "New".
            Assert.DoesNotContain("displayName=\"New\"", xml);

            var loaded = new RS232Manager();
            loaded.Load(Settings(xml));
            var back = loaded.GetProtocol("Lobby TV");
            Assert.Equal("PON", back.Command_Display_On);
            Assert.Equal("POFF", back.Command_Display_Off);
            Assert.Equal(RS232_EOL.CR_AND_LF, back.SendEOL);
            Assert.Equal(RS232_BaudRate.Rate_19200, back.BaudRate);
            var target = Assert.Single(back.BindTargets.BindItems);
            Assert.Equal(playlist, target.Id);
            Assert.Equal(RS232BindType.Playlist, target.Type);
            // The display commands also appear under the ScreenPower category with fixed ids.
            var cmd = back.Commands[RS232_CommandCategory.ScreenPower];
            Assert.Equal("ScreenPower.On", cmd.ID_On);
            Assert.Equal("POFF", cmd.Cmd_Off);

            loaded.UnbindTarget(playlist);
            Assert.Empty(loaded.GetProtocol("Lobby TV").BindTargets.BindItems);
        }

        [Fact]
        public void Load_RenamesSavedNewAndLetsBuiltInsOverrideSavedOnes()
        {
            var mgr = new RS232Manager();
            // A saved "New" is kept under its name attribute, a saved protocol sharing a
            // built-in's display name is replaced by the built-in, and the "display" entry does
            // not survive loading.
            mgr.Load(Settings(
                "<rs-232><protocol displayName=\"New\" name=\"Kiosk\"><displayOn>K1</displayOn></protocol>" +
                "<protocol displayName=\"Generic display\" name=\"x\"><displayOn>OLD</displayOn></protocol>" +
                "<protocol displayName=\"display\" name=\"display\"><displayOn>899s!001</displayOn><displayOff>899s!000</displayOff></protocol></rs-232>"));

            Assert.Equal("K1", mgr.GetProtocol("Kiosk").Command_Display_On);
            Assert.Equal("POWER ON", mgr.GetProtocol("Generic display").Command_Display_On);
            Assert.False(mgr.CheckProtocolExist("display"));
            // An unknown name falls back to a new "New" protocol instead of null.
            Assert.Equal("New", mgr.GetProtocol("no such protocol").DisplayName);
        }

        /// <summary>
        /// Exposes the protected file setter and Load so the test can read and write a chosen
        /// settings file.
        /// </summary>
        class FileSettings : SettingsBase
        {
            public FileSettings(string file) { SetVarSettingsFile(file); }
            public void Open(string product) { Load(product); }
        }

        [Fact]
        public void SettingsSaveAndLoad_KeepProtocolsInSettingsFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings");
            // The singleton is the one the settings save and load use, so the protocol is removed
            // again in finally.
            var mgr = RS232Manager.GetInstance();
            var p = mgr.GetProtocol();
            p.DisplayName = p.Name = "Saved with settings";
            p.Command_Display_On = "ON1";
            mgr.SetProtocol(p.DisplayName, p);
            try
            {
                var settings = new FileSettings(file);
                settings.Open("ZenreVik");
                settings.Save();
                // Removed after saving, so only loading the file can bring it back.
                mgr.RemoveProtocol("Saved with settings");

                new FileSettings(file).Open("ZenreVik");
                Assert.Equal("ON1", mgr.GetProtocol("Saved with settings").Command_Display_On);
            }
            finally
            {
                mgr.RemoveProtocol("Saved with settings");
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
