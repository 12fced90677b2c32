/*
 * Event data holding one UserAction choice, fixed by the constructor and only readable afterwards.
 */
using System;

namespace SAUpdater.UI
{
    public class UserActionUpdateEventArgs : EventArgs
    {
        public enum UserAction
        {
            /// <summary>
            /// Numbering starts at 1, so the default value 0 matches no member.
            /// </summary>
            DoUpdate = 1,
            SkipUpdate,
            CancelUpdate

        }

        public UserAction ActionType { get; private set; }
        public UserActionUpdateEventArgs(UserAction actionType)
        {
            this.ActionType = actionType;
        }
    }
}
