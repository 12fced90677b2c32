using System;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZenreVik.UI.Utility;

namespace ZenreVik.Tests
{
    /// <summary>
    /// The player status dialog (playerstatusdialog, opened from the main page's device list and
    /// after a firmware update) below the screen: its view model over PlayerManager, with a
    /// stand-in player added by address as the main page does.
    /// </summary>
    public class UIPlayerStatusTests
    {
        public static void StatusOfAddedPlayer()
        {
            var s = Settings.GetInstance();
            var pm = PlayerManager.GetInstance();
            pm.Configuration();
            PlaylistManager.GetInstance().Startup(s.PlaylistDir);
            pm.Startup();
            PlayerGroupManager.GetInstance().Startup();
            var id = Guid.Parse(Environment.GetEnvironmentVariable("PLAYER_ID"));
            var port = int.Parse(Environment.GetEnvironmentVariable("PLAYER_PORT"));
            Assert.False(pm.AddLanPlayerAsync("127.0.0.1", port, null).Result.IsFault);

            // Unknown ids are left out and a repeated id is listed once.
            var upgrade = new PlayerStatusDialogViewModel(new[] { id, Guid.NewGuid(), id }, PlayerActionMode.Upgrade);
            var device = Assert.Single(upgrade.Devices);
            Assert.Equal(id, device.Uuid);
            Assert.True(device.ShowWorkingStatus);
            // A firmware update keeps the dialog open until no player is working.
            Assert.False(upgrade.AllowClose);
            upgrade.Dispose();
            Assert.Empty(upgrade.Devices);

            // Export status: closable at once; "add player" lists the new ones sorted by name.
            var export = new PlayerStatusDialogViewModel(new Guid[0], PlayerActionMode.Export);
            Assert.True(export.AllowClose);
            Assert.Empty(export.Devices);
            export.AddPlayer(new[] { Guid.NewGuid(), id });
            Assert.Equal(new[] { id }, export.Devices.Select(d => d.Uuid).ToArray());
            export.Dispose();

            PlayerGroupManager.GetInstance().Close();
            PlaylistManager.GetInstance().Close();
            pm.Close();
        }

        [Fact]
        public void StatusDialog_ListsKnownPlayersOnce_UpgradeHoldsTheDialogOpen()
        {
            var player = PlayersLan.StartPlayer("Status", "");
            Environment.SetEnvironmentVariable("PLAYER_PORT", player.Port.ToString());
            Environment.SetEnvironmentVariable("PLAYER_ID", player.Uuid.ToString());
            try
            {
                using (var d = new ManagersTestDomain())
                    d.Run(StatusOfAddedPlayer);
            }
            finally { player.Stop(); }
        }
    }
}
