/*
 * Event payloads announcing a change to one player: the abstract base carries the player's id and
 * the kind of change, one subclass adds the LAN status record and the other the combined
 * PlayerStatus2 object. Each value is set once in the constructor and the private setters keep it
 * read-only to handlers.
 */
using System;

namespace ZennoLix.Sign.Manager
{
    public abstract class BasePlayerStatusChangeEventArgs : EventArgs
    {
        public Guid PlayerID { get; private set; }

        public Weblib.PlayerChangeMode Mode { get; private set; }

        public BasePlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode)
        {
            PlayerID = playerID;
            Mode = mode;
        }
    }

    public class LANPlayerStatusChangeEventArgs : BasePlayerStatusChangeEventArgs
    {
        public LANPlayerStatus Status { get; private set; }

        public LANPlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode, LANPlayerStatus status)
            : base(playerID, mode)
        {
            Status = status;
        }
    }

    public class PlayerStatusChangeEventArgs : BasePlayerStatusChangeEventArgs
    {
        public PlayerStatus2 Status { get; private set; }
        public PlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode, PlayerStatus2 status)
            : base(playerID, mode)
        {
            Status = status;
        }
    }

   
}
