/*
 * Carries a player's id, nickname and firmware version to handlers of a settings event, each fixed
 * in the constructor and read-only afterwards.
 */
using System;

namespace ZennoLix.Sign.Manager
{
    public class PlayerSettingEventArgs : EventArgs
    {
        public Guid PlayerID { get; private set; }
        public string FirmwareVersion { get; private set; }

        public string NickName { get; private set; }
        public PlayerSettingEventArgs(Guid playerID, string nickName, string firmwareVersion)
        {
            PlayerID = playerID;
            FirmwareVersion = firmwareVersion;
            NickName = nickName;
        }
    }
}
