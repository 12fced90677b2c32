/*
 * A floating status window that lists the devices involved in a player action and lets the user
 * retry, abort or enter a password for each one. It builds its view model from the player ids and
 * mode, stores it as the DataContext, and disposes it when unloaded. Each per-device button finds
 * its device through its own DataContext and passes the work to the view model. Adding players
 * goes out through PlayerAddRequested, whose handler gets a callback that merges the chosen ids
 * back into the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.UI.Utility;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for PlayerStatusDialog.xaml
    /// </summary>
    public partial class PlayerStatusDialog : Window
    {
        #region events

        public delegate void PlayerAddDelegate(IEnumerable<Guid> addedPlayers);

        /// <summary>
        /// The handler receives the dialog's current mode and AddPlayer as the callback; any ids
        /// passed to that callback are merged into the device list.
        /// </summary>
        public delegate void PlayerAddRequestEventHandler(PlayerActionMode mode, PlayerAddDelegate playerAddCallback);

        public event PlayerAddRequestEventHandler PlayerAddRequested;
        #endregion

        #region constructor

        public PlayerStatusDialog(Guid[] players, PlayerActionMode mode, object parameter = null)
        {
            // The view model is assigned before InitializeComponent, so the DataContext already
            // exists when the markup loads.
            ViewModel = new PlayerStatusDialogViewModel(players, mode, parameter);
            InitializeComponent();
        }

        #endregion

        #region window event

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // The rendered width is only known once the window has loaded, so centring happens
            // here; the top edge is a fixed 120 units.
            Left = SystemParameters.PrimaryScreenWidth / 2.0 - ActualWidth / 2.0;
            Top = 120;
        }

        private void AddPlayer(IEnumerable<Guid> addedPlayers)
        {
            // An empty selection leaves the list untouched.
            if (addedPlayers.Count() > 0)
            {
                ViewModel.AddPlayer(addedPlayers);
            }
        }

        private void _Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing unsubscribes the model from player status events and disposes every
            // device; clearing the DataContext then drops the bindings to the disposed model.
            ViewModel.Dispose();
            DataContext = null;
        }
        #endregion

        PlayerStatusDialogViewModel ViewModel
        {
            get { return DataContext as PlayerStatusDialogViewModel; }
            set
            {
                // Replacing the view model disposes the previous one first, so its event
                // subscription does not outlive it.
                if (DataContext is IDisposable)
                {
                    (DataContext as IDisposable).Dispose();
                }
                DataContext = value;
            }
        }

        #region ui event

        private void btn_Password_Click(object sender, RoutedEventArgs e)
        {
            Device device = _get_device(sender);

            // The cast assumes the sender is an EnterTextToolbar. The typed password is cleared
            // from the device only when the view model reports success.
            if (ViewModel.SetPassword(device, ((ZennoLix.Sign.UI.Controls.EnterTextToolbar)sender).Password))
            {
                device.Password = string.Empty;
            }
        }
        private void btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SendRetryCommand(_get_device(sender));
        }

        private void btn_Abort_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelJob(_get_device(sender));
        }

        /// <summary>
        /// Per-device buttons carry their Device as DataContext, so the device is read from the
        /// sender; the result is null when that context is not a Device.
        /// </summary>
        private static Device _get_device(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;

            Device device = fe.DataContext as Device;
            return device;
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAddPlayer_Click(object sender, RoutedEventArgs e)
        {
            var handler = PlayerAddRequested;

            if (handler != null)
            {
                handler(ViewModel.Mode, AddPlayer);
            }
        }

        #endregion

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
