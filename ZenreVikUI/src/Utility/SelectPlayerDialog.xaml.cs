/*
 * Runs a modal window where the user picks players from a list the view model builds, adds a
 * network player by address, and confirms the choice. The view model is created in the constructor
 * and bound as DataContext, and list selection changes are pushed back to it so it can keep its
 * count text. Adding by address starts an asynchronous add and shows a progress bar. On
 * completion, on the UI thread, it hands the new status to the view model and scrolls to the
 * entry. Confirming first offers to take selected players out of the playlists that hold them,
 * then closes with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using ZennoLix.Panda.Controls;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System.Threading.Tasks;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// SelectPlayerDialog.xaml 的互動邏輯
    /// </summary>
    public partial class SelectPlayerDialog : Window
    {        
        #region Constants
        /// <summary>
        /// Port passed with every address typed into the add-player box; only the address comes
        /// from the user.
        /// </summary>
        private const int PLAYER_PORT = 8080;
        #endregion

        #region ctr/dtr
        public SelectPlayerDialog()
        {
            // Set before InitializeComponent so bindings declared in the markup find the view
            // model as soon as they are created.
            _viewmodel = new SelectPlayerDialogViewModel();
            this.DataContext = _viewmodel;

            InitializeComponent();
        }
        #endregion

        #region Members
        private SelectPlayerDialogViewModel _viewmodel;
        #endregion

        #region Properties
        /// <summary>
        /// 取得目前所選擇的播放機。
        /// </summary>
        public ReadOnlyCollection<Guid> PlayersID
        {
            get
            {
                // Copies the selected Uuids into a new list, so the caller gets a snapshot that
                // later selection changes do not alter; with nothing selected it is empty.
                return _listboxDevices.SelectedItems.Select(p => p.Uuid).ToList().AsReadOnly();
            }
        }
        #endregion

        #region Handlers
        #region WindowEventHandlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centers the window horizontally on the primary screen and pins it near the top; for
            // example a 1920-wide screen and a 600-wide window give Left = 1920 / 2 - 600 / 2 =
            // 660.
            Left = SystemParameters.PrimaryScreenWidth / 2 - ActualWidth / 2;
            Top = 120;
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The view model stays set: the owner reads the dialog and calls Dispose after it
            // closed. The status subscription ends here even when the owner does not.
            _viewmodel.Dispose();
        }
        #endregion

        #region QueryBoxHandlers
        private void _toolbarAddPlayer_BtnOKClick(object sender, RoutedEventArgs e)
        {
            var ip = _toolbarAddPlayer.Text;

            //# Do not add the player again if it is already in the list.
            if (!_viewmodel.Devices.Any(p => p.IP == ip))
            {
                // The callback shows warnings raised during the add; the returned task may be
                // null, in which case nothing is awaited and no progress bar is shown.
                var addTask = ManagerService.PlayerManager.AddLanPlayerAsync(ip, PLAYER_PORT, (warning) =>
                {
                    System.Windows.MessageBox.Show(warning);
                });
                if (addTask != null)
                {
                    // The continuation is registered before the progress bar is shown, and it
                    // hides the bar before looking at the result, so each outcome it handles
                    // clears the bar.
                    addTask.ContinueWith(prevTask =>
                    {
                        // Hide the progress bar.
                        {
                            var cmd = Commands.ShowHideProgressBar;
                            if (cmd.CanExecute(false))
                            {
                                cmd.Execute(false);
                            }
                        }
                        // A null result is reported through a localized message formatted with the
                        // typed address; a result flagged IsFault is reported with its own Error
                        // text.
                        if (prevTask.IsCompleted)
                        {
                            if (prevTask.Result == null)
                            {
                                var warning = String.Format(ManagerService.LangManager.Text("Text.Warning.PlayerAddFail"), ip);
                                ZennoLix.Panda.Controls.MessageBox.Show(warning);
                            }
                            else if (!prevTask.Result.IsFault)
                            {
                                // Inserted through the view model at once so the scroll below can
                                // find the new entry without waiting for a status change.
                                _viewmodel.AddPlayer(prevTask.Result.Status);

                                _scroll_to_item(ip);
                                _toolbarAddPlayer.Text = CommonAPIs.GetIPDomain(ip);
                            }
                            else
                            {
                                ZennoLix.Panda.Controls.MessageBox.Show(prevTask.Result.Error);
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());// Must run in UI Thread.

                    // Show the progress bar.
                    {
                        var cmd = Commands.ShowHideProgressBar;
                        if (cmd.CanExecute(true)) cmd.Execute(true);
                    }
                }
            }
            else
            {
                // An address already listed is not added again; the existing entry is selected and
                // brought into view instead.
                _scroll_to_item(ip);
                _toolbarAddPlayer.Text = CommonAPIs.GetIPDomain(ip);
            }
        }        
        /// <summary>
        /// Searches the list control's own Devices, selects the first entry with a matching IP and
        /// scrolls to it; returns false when none matches, a value both callers ignore.
        /// </summary>
        private bool _scroll_to_item(string ip)
        {            
            var d = _listboxDevices.Devices.FirstOrDefault(p => p.IP == ip);
            if (d != null)
            {
                d.IsSelected = true;
                _listboxDevices.ScrollIntoView(d);
                return true;
            }

            return false;
        }
        #endregion

        #region ListBoxHandlers
        private void _listboxDevices_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Hands the control's current selected and total counts to the view model, which
            // rebuilds the "selected / total" text only when one of them differs.
            _viewmodel.UpdateSelectionChange(_listboxDevices.SelectedItems.Count, _listboxDevices.Devices.Count);
        }
        #endregion

        #region OKCancelHandlers
        /// <summary>
        /// Maps each selected Uuid to the group ID returned for it and keeps only non-empty group
        /// IDs, i.e. players already held by some group; ToDictionary throws if the same Uuid
        /// appears twice.
        /// </summary>
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            //# check has device in another playlist.
            var query = _listboxDevices
                .SelectedItems
                .Select(p => p.Uuid)
                .ToDictionary(x => x, x => ManagerService.PlayerGroupManager.GetGroupID(x))
                .Where(kvp => kvp.Value != Guid.Empty);
            // Where is lazy, so the filter runs again here and in the loop below; the dictionary
            // itself is built only once.
            if (query.Count() > 0)
            {
                var msg = ManagerService.LangManager.Text("Text.Warning.AssignPlayerToPlaylist");
                // Any answer but Yes leaves the dialog open with nothing changed; Yes removes each
                // such player from that group's playlist before the dialog closes.
                if (MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(msg, MessageBoxButton.YesNo, MessageBoxImage.None))
                {
                    return;
                }
                else
                {
                    foreach (var kvp in query)
                    {
                        ManagerService.PlaylistManager.RemovePlayer(kvp.Value, kvp.Key);
                    }
                }
            }

            // Setting DialogResult ends a ShowDialog call with true, after which the owner can
            // read PlayersID.
            DialogResult = true;
            Close();
        }
        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Handles a job-cancel routed event from a list entry; OriginalSource identifies the
        /// Device, and marking the event handled stops it from bubbling further.
        /// </summary>
        private void _listboxDevices_DeviceJobCancel(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Device d)
            {
                ManagerService.PlayerManager.LanJobCancel(d.Uuid);
            }
            e.Handled = true;
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Closes with a true result like OK, but without the check for players held by other
        /// playlists.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        } 

        /// <summary>
        /// DragMove needs the left mouse button down, which this mouse-down handler ensures,
        /// letting the user drag the window by that element.
        /// </summary>
        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion
        #endregion

        /// <summary>
        /// Ends the view model's status subscription and disposes its devices; intended for the
        /// owner after the dialog has closed, alongside the call made on unload.
        /// </summary>
        public void Dispose()
        {
            _viewmodel.Dispose();
        }
    }
}
