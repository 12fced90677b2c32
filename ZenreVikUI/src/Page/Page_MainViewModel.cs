/*
 * A WPF view model that keeps two bound collections in step with the manager services: players
 * that belong to no group, and playlists with their devices. The constructor subscribes to group,
 * playlist and player status events, and each change is marshalled onto the UI dispatcher, where
 * Device objects move between the unassigned list and a PlaylistInfo's devices. Playlists load on
 * a background task, newest update first, and each new load cancels the one before it. Dropping
 * one device or a list of devices on a playlist checks the model filter and the assigned-player
 * limit, then adds the players through the playlist manager and runs an upload or synchronize
 * command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using System.Threading;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Microsoft.Win32;

using GongSolutions.Wpf.DragDrop;

using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.FunctionFilter;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Utility;

using ZenreVik.UI.Utility;
using ZenreVik.UI.Utility.Adapter;
using PlayerChangeMode = ZennoLix.Weblib.PlayerChangeMode;

namespace ZenreVik.UI.Page
{
    /// <summary>
    /// Serves as the drop target for device drags and raises PropertyChanged for the derived count
    /// text. Every change to the two collections is made on the UI dispatcher.
    /// </summary>
    class Page_MainViewModel : IDropTarget, INotifyPropertyChanged
    {
        /// <summary>
        /// Players with no group ID. The handlers insert into it with AddSorted, ordered by Name.
        /// </summary>
        ObservableCollection<Device> _notAssociatedDevices = new ObservableCollection<Device>();
        public ObservableCollection<Device> NotAssociatedDevices { get { return _notAssociatedDevices; } }

        /// <summary>
        /// Derived text, so for three unassigned players it reads "(3)". ObservableCollection does
        /// not notify this property, so the handlers call
        /// OnPropertyChanged("NotAssociatedDeviceCount") after they change the list.
        /// </summary>
        public string NotAssociatedDeviceCount { get { return "(" + _notAssociatedDevices.Count + ")"; } }

        /// <summary>
        /// Kept newest UpdatedTime first, both by the load loop and by _get_insert_index.
        /// </summary>
        ObservableCollection<PlaylistInfo> _playlistInfo = new ObservableCollection<PlaylistInfo>();
        public ObservableCollection<PlaylistInfo> Playlists { get { return _playlistInfo; } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        event EventHandler _notAssociatedDevicesChanged;
        public event EventHandler NotAssociatedDevicesChanged
        {
            add { _notAssociatedDevicesChanged += value; }
            remove { _notAssociatedDevicesChanged -= value; }
        }
        /// <summary>
        /// Raised after a single insert or removal, and once more after a full load has rebuilt
        /// every playlist's devices.
        /// </summary>
        event EventHandler _playlistsChanged;
        public event EventHandler PlaylistChanged
        {
            add { _playlistsChanged += value; }
            remove { _playlistsChanged -= value; }
        }
        /// <summary>
        /// Raised by Drop before the dropped players are handed to the playlist manager, so
        /// handlers see the target playlist first.
        /// </summary>
        event EventHandler<DropDeviceToPlaylistEventArgs> _dropDeviceToPlaylist;
        public event EventHandler<DropDeviceToPlaylistEventArgs> DropDeviceToPlaylist
        {
            add { _dropDeviceToPlaylist += value; }
            remove { _dropDeviceToPlaylist -= value; }
        }

        /// <summary>
        /// Belongs to _init_ui_playlistinfo. Cancelling it stops an earlier load loop at its next
        /// per-playlist check.
        /// </summary>
        CancellationTokenSource _cancelSrcUpdatePlaylists;


        /// <summary>
        /// The handlers are attached before the first load starts, so changes made during that load
        /// still reach them.
        /// </summary>
        public Page_MainViewModel()
        {
            ManagerService.PlayerGroupManager.PlayerGroupChanged += PlayerGroupManager_PlayerGroupChanged;
            ManagerService.PlaylistManager.StatusChanged += PlaylistManager_StatusChanged;
            ManagerService.PlayerManager.PlayerStatusChanged += PlayerManager_PlayerStatusChanged;

            _init_ui_playlistinfo();
        }

        #region Player status has changed
        /// <summary>
        /// Handles only moves from no group into a group, and from a group back to none. When both
        /// From and To are set, neither branch matches and nothing changes.
        /// </summary>
        private void PlayerGroupManager_PlayerGroupChanged(object sender, PlayerGroupChangeEventArgs args)
        {
            // BeginInvoke queues the work on the UI thread, because the collections are bound to
            // the view.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (args.From == Guid.Empty && args.To != Guid.Empty)
                {
                    //Add to playlist
                    var plst = Playlists.FirstOrDefault(x => x.GUID == args.To);
                    if (plst != null)
                    {
                        // The same Device instance moves into the playlist rather than being
                        // recreated, so it keeps its status and name.
                        var dev = NotAssociatedDevices.FirstOrDefault(d => d.Uuid == args.PlayerID);
                        if (dev != null)
                        {
                            // Inside a playlist every category except InnerCamera is removable. In
                            // the unassigned list only WAN players are (they can be unpaired).
                            dev.IsRemovable = dev.Category != PlayerCategory.InnerCamera;
                            dev.ShowWorkingStatus = true;
                            plst.AddDevice(dev);
                            NotAssociatedDevices.Remove(dev);
                            OnPropertyChanged("NotAssociatedDeviceCount");
                        }
                    }
                }
                else if (args.From != Guid.Empty && args.To == Guid.Empty)
                {
                    //Remove from playlist
                    var plst = Playlists.FirstOrDefault(x => x.GUID == args.From);
                    if (plst != null)
                    {
                        var device = plst.Devices.FirstOrDefault(d => d.Uuid == args.PlayerID);
                        if (device != null)
                        {
                            // A device goes back to the unassigned list only when RemoveDevice
                            // reports success. The existence check keeps a status event that
                            // already re-added the player from producing a duplicate.
                            if (plst.RemoveDevice(device.Uuid))
                            {
                                device.ShowWorkingStatus = false;
                                device.IsRemovable = (device.Category == PlayerCategory.WAN);
                                device.IsSelected = false;
                                var item = NotAssociatedDevices.FirstOrDefault(i => i.Uuid == args.PlayerID);
                                if (item == null)
                                {
                                    NotAssociatedDevices.AddSorted(
                                        device,
                                        FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name))
                                    );
                                    OnPropertyChanged("NotAssociatedDeviceCount");
                                }
                            }
                        }
                    }
                }
            }));
        }
        /// <summary>
        /// Routes each status change by the player's current group: ungrouped players update the
        /// unassigned list, grouped players update their playlist entry.
        /// </summary>
        void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var groupID = ManagerService.PlayerGroupManager.GetGroupID(args.Status.ID);
                if (groupID == Guid.Empty)
                {
                    // An unregistered WAN player leaves the unassigned list whatever the Mode.
                    if ((args.Status.OnlineStatus == OnlineState.HasBeenUnregistered) &&
                        (args.Status.Category == PlayerCategory.WAN))
                    {
                        var item = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                        if (item != null) NotAssociatedDevices.Remove(item);
                    }
                    else
                    {
                        // Add skips a player that is already listed. Update changes the item in
                        // place, or adds it if it is missing, so an update for a player not yet
                        // seen still shows it.
                        if (args.Mode == PlayerChangeMode.Add)
                        {
                            var item = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                            if (item == null)
                                NotAssociatedDevices.AddSorted(
                                    new Device(args.Status) { IsRemovable = (PlayerCategory.WAN == args.Status.Category) },
                                    FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name))
                                );
                        }
                        else if (args.Mode == PlayerChangeMode.Update)
                        {
                            var item = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                            if (item != null)
                            {
                                item.DeviceStatus = args.Status;
                                item.IsRemovable = (PlayerCategory.WAN == args.Status.Category);
                            }
                            else
                            {
                                NotAssociatedDevices.AddSorted(
                                    new Device(args.Status) { IsRemovable = (PlayerCategory.WAN == args.Status.Category) },
                                    FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name))
                                );
                            }
                        }
                        else if (args.Mode == PlayerChangeMode.Remove)
                        {
                            var item = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                            if (item != null) NotAssociatedDevices.Remove(item);
                        }
                        // Raised for every mode in this branch, even when the list did not change.
                        OnPropertyChanged("NotAssociatedDeviceCount");
                    }
                }
                else
                {
                    // When the playlist is not loaded yet, the change is dropped here. A later
                    // load rebuilds that playlist's devices through _get_player_by_playlistID.
                    var playlist = Playlists.FirstOrDefault(x => x.GUID == groupID);
                    if (playlist != null)
                    {
                        var device = playlist.Devices.FirstOrDefault(y => y.Uuid == args.Status.ID);
                        if (device == null)
                        {
                            var newOne = new Device(args.Status) { ShowWorkingStatus = true, IsRemovable = (args.Status.Category != PlayerCategory.InnerCamera) };
                            playlist.AddDevice(newOne);
                        }
                        else
                        {
                            device.ShowWorkingStatus = true;
                            device.IsSupportRetry = true;
                            device.IsRemovable = (args.Status.Category != PlayerCategory.InnerCamera);
                            device.DeviceStatus = args.Status;
                        }
                    }
                }
            }));
        }
        #endregion Player status has changed


        #region Drop device to playlist
        #region IDropTarget (GongSolutions.WPF.DragDrop)
        /// <summary>
        /// Sets a copy effect with a highlight only when _can_accept_drop_data accepts every
        /// dragged device.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (Page_MainViewModel._can_accept_drop_data(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        /// <summary>
        /// Steps run in order: resolve the target playlist, check the model filter, check the
        /// assigned-player limit, mark the selection, raise DropDeviceToPlaylist, add the players,
        /// then upload or synchronize. A failed check shows a message and stops before anything
        /// changes.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            //To support PlaylistInfo or Device as TargetItem
            PlaylistInfo targetPlaylist = null;
            if (dropInfo.TargetItem is PlaylistInfo)
            {
                targetPlaylist = (PlaylistInfo)dropInfo.TargetItem;
            }
            else if (dropInfo.TargetItem is Device)
            {
                // Dropping on a device means its group's playlist. SingleOrDefault throws if two
                // entries share that GUID.
                var targetItem = dropInfo.TargetItem as Device;
                if (targetItem != null)
                {
                    var plstid = ManagerService.PlayerGroupManager.GetGroupID(targetItem.Uuid);
                    if (plstid != Guid.Empty)
                    {
                        targetPlaylist = Playlists.SingleOrDefault(p => p.GUID == plstid);
                    }
                }
            }

            // A drop on an ungrouped device or on any other item does nothing.
            if (targetPlaylist == null)
            {
                return;
            }

            //Check if playlist supports all devices
            var droppedDevices = new List<Device>();
            // Data is either one Device or a List<Device>, matching what _can_accept_drop_data
            // accepts. Any other type fails the cast.
            if (dropInfo.Data is Device)
                droppedDevices.Add((Device)dropInfo.Data);
            else
                droppedDevices = (List<Device>)dropInfo.Data;

            // Model names are compared without regard to case. One unsupported device rejects the
            // whole drop, and the message lists every unsupported device by name.
            if (!targetPlaylist.Playlist.FuncFilter.IsNoFilter)
            {
                var notSupportedDevices = new List<string>();
                foreach (var d in droppedDevices)
                {
                    var filter = targetPlaylist.Playlist.FuncFilter.SupportModelNames.FirstOrDefault(x => x.ModelName.Equals(d.Model, StringComparison.OrdinalIgnoreCase));
                    if (filter == null) notSupportedDevices.Add(d.Name);
                }
                if (notSupportedDevices.Count > 0)
                {
                    var sbMsg = "The following player(s) are not supported by this playlist: \r\n\r\n" +
                                String.Join(", ", notSupportedDevices) +
                                "\r\n\r\nPlease select the player again.";
                    MessageBox.Show(sbMsg);
                    return;
                }
            }

            //Check if the number of players has over the maximum allowed number
            var assignedIDs = ManagerService.PlayerGroupManager.GetAllAssignedPlayersID();
            // Only dropped players not yet assigned count toward the limit. For example, with 8
            // assigned, a maximum of 10 and 3 dropped of which 1 is already assigned, 8 + 2 = 10
            // is not over the limit and the drop proceeds.
            int newAssignedCount = 0;
            foreach (var p in droppedDevices)
            {
                if (!assignedIDs.Contains(p.Uuid)) newAssignedCount++;
            }
            if (assignedIDs.Count + newAssignedCount > ManagerService.Settings.MaxAssignedPlayerCount)
            {
                MessageBox.Show(
                    "You already have " + assignedIDs.Count + " players which have been assigned to playlists. \r\n" +
                    "Current version does not allow more than " + ManagerService.Settings.MaxAssignedPlayerCount + " players to be assigned to the playlists at the same time."
                );
                return;
            }
            
            //Unselect all devices
            foreach (var d in targetPlaylist.Devices)
            {
                d.IsSelected = false;
            }

            var droppedIDs = droppedDevices.Select(p => p.Uuid).ToList();
            foreach (var device in targetPlaylist.Devices)
            {
                if (droppedIDs.Contains(device.Uuid))
                {
                    device.IsSelected = true;
                }
            }

            if (_dropDeviceToPlaylist != null)
            {
                _dropDeviceToPlaylist(this, new DropDeviceToPlaylistEventArgs { Playlist = targetPlaylist });
            }

            var playersIDList = new List<Guid>();
            foreach (var p in droppedDevices)
            {
                // Set inside the loop, so the list is expanded only when at least one device was
                // dropped.
                targetPlaylist.ShowDeviceList = true;
                ManagerService.PlaylistManager.AddPlayer(targetPlaylist.GUID, p.Uuid);
                playersIDList.Add(p.Uuid);
            }

            // One command carries all dropped IDs. UploadServer runs when the Google service is
            // enabled, otherwise Syncronize runs. When CanExecute is false, the command is skipped
            // without a message.
            var param = new SyncronizeCommandParams(targetPlaylist.GUID, playersIDList);

            if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
            {
                if (Commands.UploadServer.CanExecute(param))
                    Commands.UploadServer.Execute(param);
            }
            else
            {
                if (Commands.Syncronize.CanExecute(param))
                    Commands.Syncronize.Execute(param);
            }
        }

        #region _can_accept_drop_data
        /// <summary>
        /// Rejects a null dropInfo or DragInfo, and any data other than a Device or
        /// List&lt;Device&gt;. A list passes only if every member passes, so an empty list passes.
        /// </summary>
        public static bool _can_accept_drop_data(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return false;
            }

            if (dropInfo.Data is Device)
            {
                var player = dropInfo.Data as Device;
                return _can_accept_drop_player(dropInfo, player);
            }
            else if (dropInfo.Data is List<Device>)
            {
                var players = dropInfo.Data as List<Device>;
                foreach (Device player in players)
                {
                    if (!_can_accept_drop_player(dropInfo, player))
                        return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rejects a player whose Uuid is already in the target collection, or a drop onto the
        /// playlist that already holds the player's group.
        /// </summary>
        public static bool _can_accept_drop_player(IDropInfo dropInfo, Device player)
        {
            //Check if the device exist
            foreach (object item in dropInfo.TargetCollection)
            {
                if (item is Device)
                {
                    if (player.Uuid == ((Device)item).Uuid)
                    {
                        return false;
                    }
                }
            }
            //Check if group ID is same
            if (dropInfo.TargetItem is PlaylistInfo)
            {
                var playlist = dropInfo.TargetItem as PlaylistInfo;
                var groupID = ManagerService.PlayerGroupManager.GetGroupID(player.Uuid);
                if (playlist.GUID == groupID)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #endregion
        #endregion Drop device to playlist

        #region Registered player list
        /// <summary>
        /// Restarts the playlist load, then queues a pass over all registered players. Ungrouped
        /// players that are not unregistered are added if missing. Grouped players are created or
        /// updated in playlists that are already loaded. Because the load runs in the background,
        /// this pass can run before or after the load's device rebuild.
        /// </summary>
        public void Refresh()
        {
            _init_ui_playlistinfo();

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var status in ManagerService.PlayerManager.Players)
                {
                    var groupID = ManagerService.PlayerGroupManager.GetGroupID(status.ID);
                    if (groupID == Guid.Empty)
                    {
                        // Unregistered players are never added to the unassigned list.
                        if (status.OnlineStatus != OnlineState.HasBeenUnregistered)
                        {
                            var item = NotAssociatedDevices.FirstOrDefault(x => x.Uuid == status.ID);
                            if (item == null)
                                NotAssociatedDevices.AddSorted(
                                    new Device(status) { IsRemovable = (PlayerCategory.WAN == status.Category) },
                                    FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name))
                                );
                        }
                    }
                    else
                    {
                        var plystInfo = Playlists.FirstOrDefault(x => x.GUID == groupID);
                        if (plystInfo != null)
                        {
                            var plstDevice = plystInfo.Devices.FirstOrDefault(y => y.Uuid == status.ID);
                            if (plstDevice == null)
                            {
                                var newOne = new Device(status) { IsRemovable = (status.Category != PlayerCategory.InnerCamera), ShowWorkingStatus = true };
                                plystInfo.AddDevice(newOne);
                            }
                            else
                            {
                                plstDevice.IsRemovable = (status.Category != PlayerCategory.InnerCamera);
                                plstDevice.ShowWorkingStatus = true;
                                plstDevice.IsSupportRetry = true;
                                plstDevice.DeviceStatus = status;
                            }
                        }
                    }
                }
            }));
        }
        #endregion Registered player list

        #region Playlists on server
        /// <summary>
        /// Inserts, reorders and removes entries so that Playlists matches the manager's list,
        /// newest UpdatedTime first. Devices are rebuilt afterwards in a continuation.
        /// </summary>
        void _init_ui_playlistinfo()
        {
            _cancel_prev_load_playlist_behavior();

            _cancelSrcUpdatePlaylists = new CancellationTokenSource();
            // A deferred query. It is evaluated on the background task each time it is enumerated.
            var allPlaylist = ManagerService.PlaylistManager.Playlists.OrderByDescending(a => a.UpdatedTime);
            // The token is passed both as the state object and to StartNew, so a load cancelled
            // before it starts never runs its body.
            Task.Factory.StartNew(o =>
            {
                var token = (CancellationToken)o;
                var playlistIDs = new HashSet<Guid>(allPlaylist.Select(p => p.GUID));

                int index = 0;
                foreach (var currentPlaylist in allPlaylist)
                {
                    if (token.IsCancellationRequested) return;

                    // Matches by reference to the Playlist object, whereas _insert_ui_playlistinfo
                    // matches by GUID. A new Playlist object with a known GUID therefore replaces
                    // the old entry.
                    var info = Playlists.FirstOrDefault(i => i.Playlist == currentPlaylist);
                    if (info == null)
                    {
                        // Invoke blocks until the UI thread has inserted the entry, so the
                        // captured index is still current and the positions follow the loop order.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this._insert_ui_playlistinfo(currentPlaylist, index);
                        }));
                    }
                    else
                    {
                        // An existing entry is collapsed and moved to its new position. For
                        // example, if the newest playlist sits at index 3, it becomes Move(3, 0).
                        info.ShowDeviceList = false;
                        Application.Current.Dispatcher.Invoke(
                            new Action<int, int>((oldIndex, newIndex) => this.Playlists.Move(oldIndex, newIndex)),
                            Playlists.IndexOf(info),
                            index
                        );
                    }

                    index++;
                }

                // After every playlist is placed, entries whose GUID is missing from the manager's
                // set are removed. A cancelled loop returns early and skips this step.
                Application.Current.Dispatcher.Invoke(new Action<HashSet<Guid>>(set => {
                    var removedItems =
                        from info in this.Playlists
                        where !set.Contains(info.GUID)
                        select info.GUID;
                    foreach (var playlistID in removedItems.ToArray())
                    {
                        _remove_ui_playlistinfo(playlistID);
                    }
                }), playlistIDs);
            }, _cancelSrcUpdatePlaylists.Token)
            .ContinueWith((prevtask) =>
            {
                // A continuation without options runs after the task whatever its outcome,
                // cancellation included. It replaces each playlist's Devices with fresh instances,
                // clears their selection, then raises PlaylistChanged.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach(var p in Playlists)
                    {
                        p.Devices = _get_player_by_playlistID(p.GUID);
                        foreach (var d in p.Devices)
                        {
                            d.IsSelected = false;
                        }
                    }
                }));
                if (_playlistsChanged != null) _playlistsChanged(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Cancel signals the running loop. Dispose and null make the next load create a fresh
        /// source.
        /// </summary>
        void _cancel_prev_load_playlist_behavior()
        {
            if (_cancelSrcUpdatePlaylists != null)
            {
                _cancelSrcUpdatePlaylists.Cancel();
                _cancelSrcUpdatePlaylists.Dispose();
                _cancelSrcUpdatePlaylists = null;
            }
        }

        /// <summary>
        /// A negative index or a null playlist is ignored. An existing entry with the same GUID is
        /// disposed and replaced by a new PlaylistInfo. The removal shifts later entries down one,
        /// so index is lowered only when the old entry lay before it. For example, an existing
        /// entry at 2 and a requested index of 5 give an insert at 4.
        /// </summary>
        void _insert_ui_playlistinfo(Playlist playlist, int index)
        {
            if (index < 0 || playlist == null) return;

            var info = Playlists.SingleOrDefault(i => i.GUID.Equals(playlist.GUID));
            if (info != null)
            {
                int oldIndex = Playlists.IndexOf(info);
                _remove_ui_playlistinfo(info.GUID);
                if (oldIndex < index) index--;
            }
            // Hooking DataChanged lets a rename made in the view reach the playlist manager
            // through PlaylistInfo_DataChanged.
            info = new PlaylistInfo(playlist);
            info.DataChanged += PlaylistInfo_DataChanged;
            Playlists.Insert(index, info);
            if (_playlistsChanged != null) _playlistsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unhooks DataChanged before disposing and removing the entry. An unknown GUID does
        /// nothing.
        /// </summary>
        void _remove_ui_playlistinfo(Guid removedPlaylistID)
        {
            using (var removedItem = Playlists.SingleOrDefault(x => x.GUID == removedPlaylistID))
            {
                if (removedItem != null)
                {
                    removedItem.DataChanged -= PlaylistInfo_DataChanged;
                    removedItem.Dispose();
                    Playlists.Remove(removedItem);
                    if (_playlistsChanged != null) _playlistsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Ignores an empty ID, null arguments or content, and a playlist that is not loaded.
        /// </summary>
        void _update_ui_single_playlistinfo(Guid playlistID, PlaylistChangedUpdateTypeArgs updateTypeArgs)
        {
            if (playlistID == Guid.Empty || updateTypeArgs == null || updateTypeArgs.Content == null) return;

            var info = Playlists.SingleOrDefault(x => x.GUID == playlistID);
            if (info == null) return;

            switch (updateTypeArgs.UpdateType)
            {
                // Only a rename changes the view.
                case PlaylistChangedUpdateTypeArgs.UpdateMode.Rename:
                    info.Name = updateTypeArgs.Content as string;

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds new Device instances for the players whose group ID equals playlistID. Each one
        /// is removable, supports retry and shows working status, whatever its category.
        /// </summary>
        List<Device> _get_player_by_playlistID(Guid playlistID)
        {
            var result = new List<Device>();

            var items = ManagerService.PlayerManager.Players.Where(x => ManagerService.PlayerGroupManager.GetGroupID(x.ID) == playlistID);
            foreach (var item in items)
            {
                result.Add(new Device(item) { IsRemovable = true, IsSupportRetry = true, ShowWorkingStatus = true });
            }

            return result;
        }

        /// <summary>
        /// Forwards only changes to Name, as a rename in the playlist manager.
        /// </summary>
        void PlaylistInfo_DataChanged(object sender, DataChangedEventArgs e)
        {
            var info = (PlaylistInfo)sender;
            if (info != null && "Name" == e.Information.dataName)
            {
                ManagerService.PlaylistManager.RenamePlaylist(info.GUID, info.Name);
            }
        }

        /// <summary>
        /// Uses the blocking Invoke, so the event source waits until the UI has applied the change.
        /// For Update, Content that is not PlaylistChangedUpdateTypeArgs becomes null and is
        /// ignored.
        /// </summary>
        void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {
            if (e.PlaylistID == Guid.Empty) return;


            switch (e.Mode)
            {
                case PlaylistChangedEventArgs.PlaylistChangedMode.Add:
                    var newPlaylist = ManagerService.PlaylistManager.GetPlaylist(e.PlaylistID);
                    if (newPlaylist != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _insert_ui_playlistinfo(newPlaylist, _get_insert_index(newPlaylist));
                        }));
                    }
                    break;
                case PlaylistChangedEventArgs.PlaylistChangedMode.Remove:
                    Application.Current.Dispatcher.Invoke(new Action<Guid>(_remove_ui_playlistinfo), e.PlaylistID);
                    break;
                case PlaylistChangedEventArgs.PlaylistChangedMode.Update:
                    Application.Current.Dispatcher.Invoke(new Action<Guid, PlaylistChangedUpdateTypeArgs>(_update_ui_single_playlistinfo), e.PlaylistID, e.Content as PlaylistChangedUpdateTypeArgs);

                    break;
                default: break;
            }
        }

        /// <summary>
        /// Returns the position of the first entry older than the new playlist, which keeps
        /// newest-first order. With times 10, 7 and 3, a new time of 5 gives 2. An equal time goes
        /// after the existing entry, and an empty list gives 0.
        /// </summary>
        int _get_insert_index(Playlist newPlaylist)
        {
            foreach (var info in this.Playlists)
            {
                if (newPlaylist.UpdatedTime > info.UpdatedTime)
                {
                    return Playlists.IndexOf(info);
                }
            }
            return Playlists.Count();
        }
        #endregion Playlists on server
    }
}
