/*
 * Code-behind for the main page, showing playlists with their devices and a list of devices not
 * allocated to any playlist. A view model is the data context; its PlaylistChanged,
 * NotAssociatedDevicesChanged and DropDeviceToPlaylist events are handled here and pushed back to
 * the UI thread through the Dispatcher. Toolbar and list handlers send playlist and player
 * operations to the ManagerService managers and move between pages with Commands.GoToPage. Long
 * operations run as tasks whose continuations are scheduled on the UI context, so the progress bar
 * or overlay shown first is hidden on the UI thread. _focusedDeviceIP holds a player IP to
 * highlight once that player appears in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ZenreVik.UI.Utility.Adapter;
using ZenreVik.UI.Utility;
using ZenreVik.UI.Page;

using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model.FunctionFilter;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.UI.Controls;

namespace ZenreVik.UI.Page
{
    /// <summary>
    /// Interaction logic for Page_Main.xaml
    /// </summary>
    public partial class Page_Main : UserControl, IPage
    {
        #region Tasks
        // Handles the Refresh() call
        public void Refresh()
        {
            // Clears the edit selection and any pending highlight before reloading, so a refresh
            // never reopens an old playlist or jumps to a stale device.
            ManagerService.EditInfoManager.CurrentPlaylist = null;
            _focusedDeviceIP = null;
            _viewmodel.Refresh();
        }
        public bool ConfirmSwitch(enumPage page)
        {
            // The page has no unsaved state, so leaving it is always allowed.
            return true;
        }
        #endregion

        private Page_MainViewModel _viewmodel;
        /// <summary>
        /// IP of a player that was added but was not yet listed when the add finished.
        /// NotAssociatedDevicesChanged retries the highlight and clears this on success; Refresh
        /// and _Loaded reset it.
        /// </summary>
        private string _focusedDeviceIP = null;
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            // The page handles no commands, so every command is passed on unhandled.
            args.handled = false;
        }

        public void CanExecute(
            ref CommandExcuteArgs args, CommandType command)
        {
            // Same as Execute: the page never claims a command.
            args.handled = false;
        }

        /// <summary>
        /// Constructs a <see cref="Page_Main" /> instance.
        /// </summary>
        public Page_Main()
        {
            InitializeComponent();
            _viewmodel = new Page_MainViewModel();
            // The view model's events are hooked up before DataContext is set, so no change raised
            // during binding is missed.
            _viewmodel.PlaylistChanged += new EventHandler(_viewmodel_PlaylistChanged);
            _viewmodel.NotAssociatedDevicesChanged += new EventHandler(_viewmodel_NotAssociatedDevicesChanged);
            _viewmodel.DropDeviceToPlaylist += new EventHandler<DropDeviceToPlaylistEventArgs>(_viewmodel_DropDeviceToPlaylist);
            DataContext = _viewmodel;
        }
      
        /// <summary>
        /// Duplicates a playlist on a worker thread while the progress bar is shown.
        /// </summary>
        private void InvokeDuplicateUIPlaylist(PlaylistInfo plstInfo)
        {
            ICommand cmd = null;

            // The continuation is scheduled on the UI synchronization context captured here, so it
            // cannot run until this handler has returned. The progress bar is therefore always
            // shown (below) before it is hidden, even though the show call comes after StartNew.
            Task.Factory.StartNew((x) =>
            {
                PlaylistInfo arg = x as PlaylistInfo;
                _duplicate_playlist(arg);
            }, plstInfo).ContinueWith((prevTask) =>
            {
                // Hides the progress bar once the duplicate task has ended.
                cmd = Commands.ShowHideProgressBar;
                if (cmd.CanExecute(false))
                    cmd.Execute(false);
            },
            TaskScheduler.FromCurrentSynchronizationContext());

            cmd = Commands.ShowHideProgressBar;
            if (cmd.CanExecute(true))
                cmd.Execute(true);
        }

        /// <summary>
        /// Builds a free name "&lt;DisplayName&gt;&lt;space&gt;&lt;localized suffix&gt;" and asks
        /// the playlist manager to copy the playlist under it. This runs on a worker thread from
        /// InvokeDuplicateUIPlaylist.
        /// </summary>
        private void _duplicate_playlist(PlaylistInfo plstinfo)
        {
            string append = " " + ManagerService.LangManager.Text("Header.AppendString.Duplicate");
            string newPlaylistName = String.Format("{0}{1}", plstinfo.DisplayName, append);

            // Example, with S for the suffix text: duplicating "A S" gives "A S S". If that name
            // exists, everything from the last " S" is cut to leave "A S", and then "A S S (1)",
            // "A S S (2)", … are tried.
            if (ManagerService.PlaylistManager.IsPlaylistExist(newPlaylistName))
            {
                string newName = newPlaylistName;
                int appendIndex = newPlaylistName.LastIndexOf(append);
                if (appendIndex >= 0)
                {
                    newName = newPlaylistName.Substring(0, appendIndex);
                }

                // At most MaxPlaylistCount numbered names are tried. If every one is taken,
                // newPlaylistName stays at the first name, which already exists.
                for (int i = 0; i < ManagerService.Settings.MaxPlaylistCount; ++i)
                {
                    string newName_tmp = String.Format("{0}{1} ({2})", newName, append, (i + 1).ToString());
                    if (!ManagerService.PlaylistManager.IsPlaylistExist(newName_tmp))
                    {
                        newPlaylistName = newName_tmp;

                        /// out of the loop
                        break;
                    }
                }
            }

            ManagerService.PlaylistManager.DuplicatePlaylist(plstinfo.GUID, newPlaylistName);
        }

        /// <summary>
        /// Selects the device with the given IP, in a playlist or in the unallocated list, and
        /// returns whether it was found. Both selections are cleared first, so at most one device
        /// is highlighted at a time.
        /// </summary>
        private bool _highlight_device(string ip)
        {
            _listbox.SelectedItem = null;
            _lboxDevicesNotAllocated.SelectedItem = null;

            PlaylistInfo hitplst = null;
            Device devWithHighLight = null;

            // Every playlist is scanned in full and its SelectedDevice is cleared. If the IP
            // occurs in several playlists, the last match in list order is the one selected.
            foreach (PlaylistInfo plst in _listbox.Items)
            {
                foreach (Device d in plst.Devices)
                {
                    if (d.IP == ip)
                    {
                        devWithHighLight = d;
                        hitplst = plst;
                    }
                }

                plst.SelectedDevice = null;
            }

            if (hitplst != null && devWithHighLight != null)
            {
                // The owning playlist is selected before its SelectedDevice is set.
                _listbox.SelectedItem = hitplst;
                hitplst.SelectedDevice = devWithHighLight;

                /// expand the device list of the playlist
                hitplst.ShowDeviceList = true;
                return true;
            }

            // Falls back to the unallocated list only when no playlist holds the IP.
            Device devNotAllocHighlight = _lboxDevicesNotAllocated.Devices.FirstOrDefault<Device>(
                (d) => { return d.IP == ip; });

            if (devNotAllocHighlight != null)
            {
                _lboxDevicesNotAllocated.SelectedItem = devNotAllocHighlight;
                _lboxDevicesNotAllocated.ScrollIntoView(devNotAllocHighlight);
                return true;
            }

            // A false result means the IP is listed nowhere. Callers then keep the IP in
            // _focusedDeviceIP or go on to add the player.
            return false;
        }

        // event handlers

        void GoogleServiceManager_SAServiceStatusChanged(object sender, ZennoLix.Weblib.SAServiceStatusChangedEventArgs args)
        {
            // Marshals to the UI thread, so the toolbar visibility can be changed whatever thread
            // raised the status event.
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        _update_google_service_control();
                    }));
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on load and removed in _Unloaded, which keeps the handler attached only
            // while the page is in the visual tree.
            ManagerService.GoogleServiceManager.SAServiceStatusChanged += new ZennoLix.Weblib.SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleServiceManager_SAServiceStatusChanged);
            ManagerService.EditInfoManager.CurrentPlaylist = null;
            // Each visit starts with an empty new-playlist name, no edit playlist and no pending
            // highlight.
            _toolbarAddPlaylist.Text = string.Empty;
            _focusedDeviceIP = null;
            _update_google_service_control();
            _viewmodel.Refresh();
        }

        private void _Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in _Loaded.
            ManagerService.GoogleServiceManager.SAServiceStatusChanged -= new ZennoLix.Weblib.SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleServiceManager_SAServiceStatusChanged);
        }

        private void _viewmodel_PlaylistChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        // New playlists can be added only while the count is below
                        // MaxPlaylistCount. For example, with a limit of 10 and 10 playlists, the
                        // add toolbar is disabled. PlaylistInfo_ContextMenuOpening reads this same
                        // IsEnabled flag to show or hide Duplicate.
                        _toolbarAddPlaylist.IsEnabled = _listbox.Items.Count < ManagerService.Settings.MaxPlaylistCount;

                        if (_listbox.Items.Count > 0)
                        {
                            // Stop some bad UI behavior when the list box items got removed.
                            _listbox.SelectedItem = null;
                            // Scrolls back to the first playlist after the list has changed.
                            _listbox.ScrollIntoView(_listbox.Items[0]);
                        }
                    }));
        }

        private void _viewmodel_NotAssociatedDevicesChanged(object sender, EventArgs e)
        {
            // When the unallocated list changes, a player added earlier may have appeared. If the
            // pending IP can now be highlighted, it is cleared so later changes do not move the
            // selection again.
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        /// try to highlight the focused ip
                        if (!string.IsNullOrEmpty(_focusedDeviceIP) && _highlight_device(_focusedDeviceIP))
                        {
                            _focusedDeviceIP = null;
                        }
                    }));
        }

        private void _viewmodel_DropDeviceToPlaylist(object sender, DropDeviceToPlaylistEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        // Selects the playlist a device was dropped on, after the change has
                        // reached the UI.
                        _listbox.SelectedItem = e.Playlist;
                    }));
        }

        #region Handle the display of PlaylistInfo

        /// <summary>
        /// Starts creating a playlist: rejects a name already in use, asks for a function filter
        /// when there is a choice, then records the parameters and goes to the template-select
        /// page.
        /// </summary>
        private void toolbarAddPlaylist_BtnOKClick(object sender, RoutedEventArgs e)
        {
            var playlistName = _toolbarAddPlaylist.Text;

            // Notice User Duplicated Name
            if (ManagerService.PlaylistManager.IsPlaylistExist(playlistName))
            {
                System.Windows.MessageBox.Show("The playlist name \"" + playlistName + "\" already exists. Please use another name!!!");
                return;
            }
            bool proceed = true;
            PlaylistFuncFilter fltr = PlaylistFuncFilter.NoFuncFilter;
            // With one filter or none, NoFuncFilter is used without asking. Cancelling the dialog
            // stops the whole creation.
            if (FunFilterManager.FuncFilters.Count() > 1)
            {
                SelectModelDialog dlg = new SelectModelDialog();
                dlg.Owner = Application.Current.MainWindow;
                if (dlg.ShowDialog() == true)
                {
                    fltr = dlg.PlaylistFuncFilter;
                }
                else
                {
                    proceed = false;
                }
            }

            if(proceed)
            {
                PlaylistCreationParameter prms = new PlaylistCreationParameter(_toolbarAddPlaylist.Text, fltr);

                // Request EditInfoManager to use this Playlist.
                ManagerService.EditInfoManager.SetAddMode(EnumAddMode.Playlist, prms);
                // The add mode is recorded and the edit playlist cleared before navigating.
                // GoToPage runs only if the command's CanExecute allows the target page.
                ManagerService.EditInfoManager.CurrentPlaylist = null;

                /// Go to the TEMPLATE_SELECT page.
                var page = enumPage.PAGE_TEMPLATE_SELECT;
                var exe = Commands.GoToPage;
                if (exe.CanExecute(page))
                {
                    exe.Execute(page);
                }
            }
        }

        private void btnDeletePlaylistInfo_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the playlist row. _delete_playlist ignores null, so a
            // button with any other context does nothing.
            _delete_playlist((sender as Button).DataContext as PlaylistInfo);
        }

        private void btnCopyPlaylistInfo_Click(object sender, RoutedEventArgs e)
        {
            PlaylistInfo plstInfo = (sender as Button).DataContext as PlaylistInfo;
            // A copy button always sits on a playlist row, so any other DataContext is treated as
            // an error.
            if (plstInfo == null) throw new InvalidOperationException("Invalid DataContext");

            InvokeDuplicateUIPlaylist(plstInfo);
        }

        private void _Playlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlaylistInfo plstinfo = ((FrameworkElement)sender).DataContext as PlaylistInfo;
            if (plstinfo == null)
                return;

            // The playlist to edit is set before navigating to the presentation editor.
            ManagerService.EditInfoManager.CurrentPlaylist = plstinfo.Playlist;

            enumPage page = enumPage.PAGE_PRESENTATION_EDITOR;
            ICommand cmd = Commands.GoToPage;
            if (cmd.CanExecute(page))
                cmd.Execute(page);
        }

        #endregion

        #region Handle the display of DeviceListBox

        /// <summary>
        /// Handles the <c>BtnOKClick</c> event of the toolbar <see cref="_toolbarAddPlayerByIP" />
        /// </summary>
        /// <remarks>
        /// This event handler will be invoked when the IP address of a player
        /// is entered. A player that is already listed gets highlighted;
        /// otherwise the player is added as a LAN player.
        /// </remarks>
        private void toolbarAddPlayer_BtnOKClick(object sender, RoutedEventArgs e)
        {
            // Handles a typed player address: highlights it if already listed, otherwise adds it
            // as a LAN player, with the progress bar shown while the add runs.
            string strIP = _toolbarAddPlayerByIP.Text;

            if (string.IsNullOrEmpty(strIP))
            {
                return;
            }

            /// If the player is already listed, then simply highlight it
            if (_highlight_device(strIP))
            {
                // The toolbar text is replaced with CommonAPIs.GetIPDomain of the entered string,
                // both here and after a successful add.
                _toolbarAddPlayerByIP.Text = CommonAPIs.GetIPDomain(strIP);
                return;
            }

            /// Add a LAN player
            Task<LANPlayerManualAddResult> taskAddPlayer =
                ManagerService.PlayerManager.AddLanPlayerAsync(strIP, 8080,
                    (string warning) =>
                    {
                        // Warnings from the player manager are shown as message boxes through this
                        // callback.
                        System.Windows.MessageBox.Show(warning);
                    }
               );

            if (taskAddPlayer == null)
            {
                // Duplicated operation. Ignore it.
                return;
            }

            // Runs on the UI context. The progress bar is hidden first, so it is hidden on every
            // path, including the early returns for failure.
            taskAddPlayer.ContinueWith((prevTask) =>
            {
                ICommand hideCmd = Commands.ShowHideProgressBar;
                if (hideCmd.CanExecute(false))
                    hideCmd.Execute(false);
                if (!prevTask.IsCompleted)
                    return;

                // A null result and a result with IsFault are reported with different messages: a
                // localized text formatted with the IP, or the result's own Error text.
                if (prevTask.Result == null)
                {
                    string message = string.Format(
                        ManagerService.LangManager.Text("Text.Warning.PlayerAddFail"), strIP);
                    ZennoLix.Panda.Controls.MessageBox.Show(message);
                    return;
                }

                if (prevTask.Result.IsFault)
                {
                    ZennoLix.Panda.Controls.MessageBox.Show(prevTask.Result.Error);
                    return;
                }

                // The new player may not be listed yet. In that case its IP is kept so that
                // _viewmodel_NotAssociatedDevicesChanged can highlight it once the list updates.
                if (false == _highlight_device(strIP))
                {
                    _focusedDeviceIP = strIP;
                }
                _toolbarAddPlayerByIP.Text = CommonAPIs.GetIPDomain(strIP);
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Shown after the continuation has been scheduled. The continuation cannot run before
            // this handler returns, so show always precedes hide.
            ICommand showCmd = Commands.ShowHideProgressBar;
            if (showCmd.CanExecute(true))
                showCmd.Execute(true);
        }

        /// <summary>
        /// Handles the <c>BtnOKClick</c> event of the toolbar <see cref="_toolbarAddPlayerByPairingCode" />
        /// </summary>
        /// <remarks>
        /// This event handler pairs the player matching the entered pairing code.
        /// </remarks>
        private void _toolbarAddPlayerByPairingCode_BtnOKClick(
            object sender, RoutedEventArgs e)
        {
            EnterTextToolbar toolbar = sender as EnterTextToolbar;

            if (toolbar == null)
                return;

            string pcode = toolbar.Text;

            if (string.IsNullOrEmpty(pcode))
                return;

            // The code is passed to the player manager as typed, and the box is cleared for the
            // next entry.
            ManagerService.PlayerManager.Pair(pcode);
            toolbar.Text = string.Empty;
        }
        /// <summary>
        /// Unpairs players from the unallocated list, but only WAN players are acted on. If the
        /// removal set holds only players of other categories, nothing is shown and nothing
        /// happens.
        /// </summary>
        private void _lboxDevicesNotAllocated_RemoveClick(object sender, RoutedEventArgs e)
        {
            DeviceListBox listbox;
            Device player;
            if (!_get_player_from_devicelist_routed_event(out listbox, out player, e))
            {
                return;
            }

            List<Device> playerToBeRemoved =
            _get_player_to_be_removed(listbox, player)
            .FindAll((Device p) => { return p.Category == PlayerCategory.WAN; });

            if (playerToBeRemoved.Count > 0)
            {
                // The confirmation lists each WAN player's name on its own line under the
                // localized question. The players are unpaired only on Yes.
                string warning = String.Format("{0}{1}",
                    ManagerService.LangManager.Text("Text.Warning.ConfirmUnpair"),
                    System.Environment.NewLine);
                foreach (Device p in playerToBeRemoved)
                {
                    warning += (System.Environment.NewLine + p.Name);
                }

                if (MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(warning, MessageBoxButton.YesNo))
                {
                    return;
                }

                foreach (Device p in playerToBeRemoved)
                {
                    ManagerService.PlayerManager.Unpair(p.Uuid);
                }
            }
        }
        /// <summary>
        /// Removes one or more players from the playlist that holds the clicked player, after a
        /// confirmation.
        /// </summary>
        private void PlaylistDevice_RemoveClick(object sender, RoutedEventArgs e)
        {
            /// Comfirm whether the user really want to delete the player.
            DeviceListBox listbox;
            Device player;
            if (!_get_player_from_devicelist_routed_event(out listbox, out player, e))
            {
                return;
            }

            /// Let's calcuate the list of real playes. The list box now can
            /// do multiple selection.
            List<Device> playerToBeRemoved =
                _get_player_to_be_removed(listbox, player);

            // The message shows the count of players being removed, or the player's name when
            // there is only one.
            string strMessage = String.Format(
                ManagerService.LangManager.Text("Text.Warning.DeleteItem"), playerToBeRemoved.Count);

            if (playerToBeRemoved.Count == 1)
            {
                Device dev = playerToBeRemoved[0];
                strMessage = string.Format(
                    ManagerService.LangManager.Text("Text.Warning.DeleteDevice"), dev.Name);
            }
            MessageBoxButton buttons = MessageBoxButton.YesNo;
            if (MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(strMessage, buttons))
                return;

            // Gets group id
            Guid groupId = ManagerService.PlayerGroupManager.GetGroupID(player.Uuid);
            if (groupId == Guid.Empty)
            {
                return;
            }
            var playerGUIDs = playerToBeRemoved.Select(d => d.Uuid).ToList();
            // Pending exports for these players are cancelled before they are removed from the
            // playlist.
            ManagerService.ContentSynchronizer.CancelPlayerExport(playerGUIDs);

            // Find the corresponding playlist info
            foreach (PlaylistInfo plstInfo in _listbox.Items)
            {
                // A playlist's GUID is compared with the group id to find the playlist that owns
                // the players.
                if (groupId == plstInfo.GUID)
                {
                    foreach (Device d in playerToBeRemoved)
                    {
                        ManagerService.PlaylistManager.RemovePlayer(plstInfo.GUID, d.Uuid);
                    }

                    // out of the loop
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the list box and the device a routed click came from. It throws instead of
        /// returning false when the source is not a DeviceListBox or no device can be found, so
        /// callers reach their false branch only if this code changes.
        /// </summary>
        private bool _get_player_from_devicelist_routed_event(
            out DeviceListBox listbox, out Device player, RoutedEventArgs e)
        {
            listbox = null;
            player = null;

            if (e.Source is DeviceListBox)
            {
                listbox = e.Source as DeviceListBox;
            }
            else
            {
                throw new InvalidOperationException("Invalid Source");
            }

            // A click on a row carries the Device as DataContext. A context-menu click may not, so
            // for a MenuItem the list box's SelectedItem is used instead.
            player = ((FrameworkElement)e.OriginalSource).DataContext as
                Device;

            if (player == null)
            {
                if (e.OriginalSource is MenuItem)
                {
                    player = listbox.SelectedItem;
                }

                if (player == null)
                {
                    throw new InvalidOperationException("Invalid DataContext");
                }
            }

            return player != null;
        }
        /// <summary>
        /// Decides which players a remove applies to. The whole multi-selection is used only when
        /// more than one item is selected and the clicked player is one of them. For example, with
        /// A, B and C selected, clicking B removes all three, while clicking an unselected D
        /// removes only D.
        /// </summary>
        private List<Device> _get_player_to_be_removed(DeviceListBox listbox, Device player)
        {
            List<Device> playerToBeRemoved = new List<Device>();

            if (listbox.SelectedItems.Count > 1 &&
                listbox.SelectedItems.Any((Device p) => { return p.Uuid == player.Uuid; }))
            {
                foreach (Device d in listbox.SelectedItems)
                {
                    playerToBeRemoved.Add(d);
                }
            }
            else
            {
                playerToBeRemoved.Add(player);
            }

            return playerToBeRemoved;
        }
        private void PlaylistDevice_RenameClick(object sender, RoutedEventArgs e)
        {
            DeviceListBox listbox;
            Device player;
            if (!_get_player_from_devicelist_routed_event(out listbox, out player, e))
            {
                return;
            }

            // The dialog opens with the current name filled in.
            PlayerRenameDialog dlg = new PlayerRenameDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.tb_Name.Text = player.Name;

            // ShowDialog returns bool?, so a null result is treated like true and the rename goes
            // ahead. Only an explicit false cancels it.
            if (dlg.ShowDialog() != false)
            {
                if (player.Category == PlayerCategory.LAN)
                {
                    // LAN players are renamed through a job configuration with the "playername"
                    // key, and WAN players through RenameWanPlayer. Players in other categories
                    // are left unchanged.
                    var cfg = new Dictionary<string, string>() { {"playername", dlg.tb_Name.Text } };
                    ManagerService.PlayerManager.LanJobConfigure(player.Uuid, cfg);
                }
                else if (player.Category == PlayerCategory.WAN)
                {
                    ManagerService.PlayerManager.RenameWanPlayer(player.Uuid, dlg.tb_Name.Text);
                }
            }
        }

        private void DeviceListBox_EnableRS232Click(object sender, RoutedEventArgs e)
        {
        }

        private void PlaylistDevice_StatusMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            /// Show the job detail
            Device player = e.OriginalSource as Device;
            if (player != null && ( player.IsErrorOccured || player.IsShowEnterPassword))
            {
                List<Guid> selectedPlayer = new List<Guid>();
                selectedPlayer.Add(player.Uuid);
                Commands.ViewPlayerStatus.Execute(selectedPlayer);
            }

            // Marked handled in every case, so the double click goes no further up the tree.
            e.Handled = true;
        }

        private void PlaylistDevice_DeviceJobCancel(object sender, RoutedEventArgs e)
        {
            Device player = e.OriginalSource as Device;
            if (player != null)
            {
                // Cancels the LAN job of the device carried in OriginalSource. A non-Device source
                // does nothing, but the event is still marked handled.
                ManagerService.PlayerManager.LanJobCancel(player.Uuid);
            }

            e.Handled = true;
        }

        private void PlaylistDevice_DeviceJobRetry(object sender, RoutedEventArgs e)
        {
            Device player = e.OriginalSource as Device;
            if (player != null)
            {
                if (player.Job_Detail != null)
                {
                    // The first space-separated word of Job_Detail is parsed as a JobType name.
                    // For example, "Export ..." retries the export. Other job
                    // types, or text that does not parse, are ignored.
                    var jobType = player.Job_Detail.Split(new char[] { ' ' }).FirstOrDefault();

                    JobType jt;
                    if (Enum.TryParse<JobType>(jobType, out jt))
                    {
                        if (JobType.Export == jt)
                        {
                            // Only the export retry is sent, as a RetryArgument with the player's
                            // Uuid.
                            Commands.RetryExport.Execute(new RetryArgument()
                            {
                                Mode = PlayerActionMode.Export,
                                PlayerId = player.Uuid,
                            });
                        }
                    }
                }
            }

            e.Handled = true;
        }

        #endregion

        private void PlaylistInfo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Shows the Duplicate item only while another playlist can still be added, so
            // duplicating never goes past MaxPlaylistCount.
            ContextMenu cmenu = ((FrameworkElement)sender).ContextMenu;

            if (cmenu == null)
            {
                return;
            }

            String header = null;

            foreach (MenuItem item in cmenu.Items)
            {
                header = item.Header as string;
                // Items are matched by comparing their header with the localized text, so a header
                // that is not a string never matches.
                if (header == ManagerService.LangManager.Text("Header.Menu.Duplicate"))
                {
                    if (_toolbarAddPlaylist.IsEnabled)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void MenuItemPlaylistInfoCopy_Click(object sender, RoutedEventArgs e)
        {
            // Uses the selected playlist, which the doc comment on _raise_list_keydown_delete
            // takes to be the right-clicked row. With no selection, nothing is copied.
            PlaylistInfo plstinfo = _listbox.SelectedItem as PlaylistInfo;
            if (plstinfo == null) return;

            InvokeDuplicateUIPlaylist(plstinfo);
        }

        private void MenuItemPlaylistInfoDelete_Click(object sender, RoutedEventArgs e)
        {
            _raise_list_keydown_delete();
        } 

        private void Playlist_RemoveClick(object sender, KeyEventArgs e)
        {
            // Only the Delete key removes a playlist. Every other key is ignored.
            if (Key.Delete != e.Key)
                return;

            _delete_playlist(_listbox.SelectedItem as PlaylistInfo);
        }

        /// <summary>
        /// Deletes a playlist after a Yes answer. Null input or any other answer leaves it in
        /// place.
        /// </summary>
        private void _delete_playlist(PlaylistInfo plstinfo)
        {
            if (plstinfo == null)
            {
                return;
            }

            MessageBoxButton buttons = MessageBoxButton.YesNo;
            string strMessage = String.Format(
                ManagerService.LangManager.Text("Text.Warning.Delete"), plstinfo.DisplayName);

            if (MessageBoxResult.Yes == ZennoLix.Panda.Controls.MessageBox.Show(strMessage, buttons))
            {
                // Removes the RS232 binding to the playlist's GUID before the playlist itself is
                // removed.
                ZennoLix.Sign.RS232.RS232Manager.GetInstance().UnbindTarget(plstinfo.GUID);
                ManagerService.PlaylistManager.RemovePlaylist(plstinfo.GUID, false);
            }
        }
        /// <summary>
        /// The Delete menu item reuses the list box's Delete-key path and acts on the selected
        /// playlist (the row right-clicked).
        /// </summary>
        private void _raise_list_keydown_delete()
        {
            // KeyEventArgs has no routed event of its own, so KeyDownEvent must be set before
            // RaiseEvent. The timestamp is 0 because the event comes from no real key press.
            _listbox.RaiseEvent(
                new KeyEventArgs(
                    Keyboard.PrimaryDevice,
                    PresentationSource.FromVisual(_listbox), 
                    0, Key.Delete) { RoutedEvent = Keyboard.KeyDownEvent });
        }

        #region Handle the pairing-code toolbar

        private void _update_google_service_control()
        {
            // The pairing-code toolbar is visible only while the service manager reports its
            // service as enabled. This runs on load and on every status change.
            _toolbarAddPlayerByPairingCode.Visibility =
                (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        #endregion

        #region Refresh player

        private void btnForceRefreshPlayer_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // A null task means no refresh was started, and the button and overlay stay as they
            // are.
            Task task = ManagerService.PlayerManager.RefreshPlayer();
            if (task != null)
            {
                // The button is disabled and the overlay and loading indicator are shown until the
                // task ends. The continuation runs on the UI context and restores them whatever
                // the task's outcome.
                btn.IsEnabled = false;
                _lboxDevicesNotAllocatedOverlay.Visibility = Visibility.Visible;
                _lboxDevicesNotAllocatedLoading.Visibility = Visibility.Visible;

                task.ContinueWith((prevTask) =>
                {
                    btn.IsEnabled = true;
                    _lboxDevicesNotAllocatedOverlay.Visibility = Visibility.Collapsed;
                    _lboxDevicesNotAllocatedLoading.Visibility = Visibility.Collapsed;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        #endregion

        #region Handle Enter Password

        private void DeviceListBox_EnterPasswordClick(object sender, RoutedEventArgs e)
        {
            // Only EnterPasswordClickRoutedEventArgs carries the player id and password. Any other
            // args are ignored.
            EnterPasswordClickRoutedEventArgs arg = e as EnterPasswordClickRoutedEventArgs;
            if (arg != null)
            {
                ManagerService.PlayerManager.SetLanPlayerPassword(arg.PlayerID, arg.Password);
            }
        }

        #endregion
    }
}
