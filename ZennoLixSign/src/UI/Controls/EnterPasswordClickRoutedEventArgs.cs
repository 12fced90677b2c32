/*
 * Routed event arguments that carry a player's Guid and a password. Both are set once in the
 * constructor, and handlers can only read them.
 */
using System;
using System.Windows;

namespace ZennoLix.Sign.UI.Controls
{
    public class EnterPasswordClickRoutedEventArgs : RoutedEventArgs
    {
        public Guid PlayerID { get; private set; }
        public string Password { get; private set; }

        public EnterPasswordClickRoutedEventArgs(RoutedEvent eventName, Guid playerID, string password)
            : base(eventName)
        {
            this.PlayerID = playerID;
            this.Password = password;
        }
    }
}
