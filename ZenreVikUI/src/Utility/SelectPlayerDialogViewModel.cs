/*
 * Builds and maintains the list of players the selection dialog offers: online players not in the
 * current playlist, each selectable only if its model passes the current playlist's model filter.
 * The constructor reads that filter, fills the collection once, sets the count text and subscribes
 * to player status changes. Each status change is queued to the UI dispatcher and merged into the
 * collection by adding, refreshing or removing an entry. The owning view reports selection counts
 * through UpdateSelectionChange, which rebuilds the selected/total text. Dispose drops the status
 * subscription and disposes the entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using ZennoLix.Localization;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib;

namespace ZenreVik.UI.Utility
{
    public class SelectPlayerDialogViewModel : INotifyPropertyChanged
    {
        #region DependencyProperty
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged through a local copy of the delegate, so a handler removed
        /// between the null check and the call cannot lead to a call on null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region members
        private ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        /// <summary>
        /// Filled in parallel from the playlist filter: names are matched against player models,
        /// descriptions are joined for display.
        /// </summary>
        private List<string> _supportModelNames = new List<string>();
        private List<string> _supportModelDescriptions = new List<string>();
        private bool _is_support_add_player = true;
        private string _selectionTxt = string.Empty;
        /// <summary>
        /// The last counts reported; SelectionText is built from them and IsSelectItem reads the
        /// selected count.
        /// </summary>
        private int _selectCount, _totalCount;
        #endregion

        #region ctr/dtr
        public SelectPlayerDialogViewModel()
        {
            var playlist = ManagerService.EditInfoManager.CurrentPlaylist;
            // With no current playlist, or a filter that sets no restriction, both lists stay
            // empty and every model counts as supported.
            if (playlist != null && !playlist.FuncFilter.IsNoFilter)
            {
                foreach (var n in playlist.FuncFilter.SupportModelNames)
                {
                    _supportModelNames.Add(n.ModelName);
                    _supportModelDescriptions.Add(n.ModelDescription);
                }
            }

            foreach (var p in _do_get_devices())
            {
                _devices.Add(p);
            }

            // The stored total starts at zero, so with no devices nothing differs and
            // SelectionText keeps its initial empty value; with four devices it becomes "0 / 4".
            UpdateSelectionChange(0, _devices.Count);
            // Subscribed after the initial fill; until Dispose removes the handler, the manager's
            // event holds a reference to this object.
            ManagerService.PlayerManager.PlayerStatusChanged += PlayerManager_PlayerStatusChanged;
        }
        #endregion

        #region bind properties

        /// <summary>
        /// Get all devices not in this playlist.
        /// </summary>
        public ObservableCollection<Device> Devices { get { return _devices; } }

        public string SelectionText
        {
            get
            {
                return _selectionTxt;
            }
            set
            {
                _selectionTxt = value;
                OnPropertyChanged("SelectionText");
                // IsSelectItem has no setter; it is announced here because count changes reach the
                // view through this setter.
                OnPropertyChanged("IsSelectItem");
            }
        }
        public bool IsSelectItem
        {
            get
            {
                return _selectCount > 0;
            }
        }

        public string SupportModelNames
        {
            get
            {
                string n = string.Empty;
                if (_supportModelDescriptions.Count > 0)
                {
                    // Shows descriptions rather than model names; with no filter the result is
                    // empty.
                    n = string.Join(", ", _supportModelDescriptions);
                }
                return n;
            }
        }
        public bool IsSupportAddPlayer
        {
            get
            {
                return _is_support_add_player;
            }
            set
            {
                if (_is_support_add_player != value)
                {
                    _is_support_add_player = value;
                    OnPropertyChanged("IsSupportAddPlayer");
                }
            }
        }

        /// <summary>
        /// Is Google Cloud service enable.
        /// </summary>
        public bool IsGoogleDriveEnable
        {
            get
            {
                // Read from the Google service manager on each get; no change notification is
                // raised for it.
                return SAGoogleServiceManager.GetInstance().ServiceStatus.IsEnabled;
            }
        }
        #endregion

        #region Public APIs

        /// <summary>
        /// Rebuilds the text only when a count differs; going from 2 of 5 selected to 3 of 5 gives
        /// "3 / 5", while repeating the same counts raises nothing.
        /// </summary>
        public void UpdateSelectionChange(int selectCount, int totalCount)
        {
            bool changed = false;
            if (_selectCount != selectCount)
            {
                _selectCount = selectCount;
                changed = true;
            }
            if (_totalCount != totalCount)
            {
                _totalCount = totalCount;
                changed = true;
            }
            if (changed)
            {
                SelectionText = String.Format("{0} / {1}", _selectCount, _totalCount);
            }
        }

        public void Dispose()
        {
            // Unsubscribing stops further status changes from reaching the collection before its
            // entries are disposed and cleared.
            ManagerService.PlayerManager.PlayerStatusChanged -= PlayerManager_PlayerStatusChanged;
            _clear_devices();
        }
        #endregion

        #region Public APIs
        /// <summary>
        /// Lists a player just added by address at once, as a status change would, so the dialog
        /// can scroll to it.
        /// </summary>
        public void AddPlayer(LANPlayerStatus status)
        {
            PlayerStatus2 player;
            // Nothing is added when the manager has no status for that Uuid.
            if (ManagerService.PlayerManager.GetPlayerStatus(status.Uuid, out player))
                _add_device(player);
        }
        #endregion

        #region Event Handlers
        private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            // The update is queued on the application dispatcher rather than run in place, so the
            // bound collection is only changed on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _add_device(args.Status);
            }));
        }
        #endregion

        #region Helpers

        private void _add_device(PlayerStatus2 status)
        {
            var gid = ManagerService.PlayerGroupManager.GetGroupID(status.ID);
            // Changes are ignored while no playlist is current, and players in the current
            // playlist are never listed.
            if (ManagerService.EditInfoManager.CurrentPlaylist == null) return;
            if (gid == ManagerService.EditInfoManager.CurrentPlaylist.GUID) return;
            // Matched by Uuid against the status ID to decide between updating an existing entry
            // and adding a new one.
            var d = _devices.FirstOrDefault(x => x.Uuid.Equals(status.ID));

            if (d != null)
            {
                if (status.IsOffline)
                {
                    // The count is lowered before the call below; with 2 of 5 selected, losing a
                    // selected player gives a selected count of 1 and a total of 4, and the
                    // changed total yields "1 / 4".
                    if (d.IsSelected) _selectCount--;
                    _devices.Remove(d);
                    UpdateSelectionChange(_selectCount, _devices.Count);
                }
                else
                {
                    d.DeviceStatus = status;
                }
                return;
            }

            // An offline player not already listed is not added.
            if (status.IsOffline)
            {
                return;
            }

            var allowSelect = isSupportModels(status.Model);

            // Inserted with a comparer that ranks selectable devices ahead of unselectable ones;
            // unassigned players get the unused label, others the playlist name or a localized
            // placeholder when the name is empty.
            if (gid == Guid.Empty)
            {
                _devices.AddSorted(new Device(status) { ShowPlaylistName = true, IsEditable = false, ShowWorkingStatus = false, AllowSelect = allowSelect, PlaylistNameText = LangManager.GetInstance().Text("Header.PlayerUnused") }, FunctionalComparer<Device>.Create((x, y) => y.AllowSelect.CompareTo(x.AllowSelect)));
            }
            else
            {
                var playlist = ManagerService.PlaylistManager.GetPlaylist(gid);
                _devices.AddSorted(new Device(status) { ShowPlaylistName = true, IsEditable = false, ShowWorkingStatus = false, AllowSelect = allowSelect, PlaylistNameText = string.Format("{0} : {1}", LangManager.GetInstance().Text("Header.Playlist"), string.IsNullOrEmpty(playlist.Name) ? ManagerService.LangManager.Text("Header.EmptyPlaylistName") : playlist.Name) }, FunctionalComparer<Device>.Create((x, y) => y.AllowSelect.CompareTo(x.AllowSelect)));
            }
            UpdateSelectionChange(_selectCount, _devices.Count);
        }

        private void _clear_devices()
        {
            // Disposes each entry before clearing, under a lock on the collection itself.
            lock (_devices)
            {
                foreach (var device in _devices)
                {
                    device.Dispose();
                }
                _devices.Clear();
            }
        }

        private bool isSupportModels(string model)
        {
            // Matching is case-insensitive; an empty name list means no filter, so any model is
            // allowed.
            if (_supportModelNames.Count > 0)
            {
                var query = _supportModelNames.FirstOrDefault(x => x.Equals(model, StringComparison.OrdinalIgnoreCase));
                if (query == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the initial list: unassigned players sorted by name, then players of other
        /// playlists sorted by their label, skipping offline players and, when a playlist is
        /// current, that playlist's players.
        /// </summary>
        private Device[] _do_get_devices()
        {
            var unassignedDevices = new List<Device>();
            var otherPlaylistDevices = new List<Device>();

            foreach (var status in ManagerService.PlayerManager.Players)
            {
                if (status.IsOffline) continue;

                var allowSelect = isSupportModels(status.Model);
                var gid = ManagerService.PlayerGroupManager.GetGroupID(status.ID);

                // Players already in the current playlist are left out. With no current playlist
                // (the status dialog's "add player" on the main page) none is.
                var current = ManagerService.EditInfoManager.CurrentPlaylist;
                if (current != null && gid == current.GUID) continue;

                if (gid == Guid.Empty)
                {
                    unassignedDevices.Add(new Device(status) { ShowPlaylistName = true, IsEditable = false, ShowWorkingStatus = false, AllowSelect = allowSelect, PlaylistNameText = LangManager.GetInstance().Text("Header.PlayerUnused") });
                }
                else
                {
                    var playlist = ManagerService.PlaylistManager.GetPlaylist(gid);
                    otherPlaylistDevices.Add(new Device(status) { ShowPlaylistName = true, IsEditable = false, ShowWorkingStatus = false, AllowSelect = allowSelect, PlaylistNameText = string.Format("{0} : {1}", LangManager.GetInstance().Text("Header.Playlist"), string.IsNullOrEmpty(playlist.Name) ? ManagerService.LangManager.Text("Header.EmptyPlaylistName") : playlist.Name) });
                }
            }

            // OrderBy is stable, so moving unselectable devices (key true) after selectable ones
            // (key false) keeps the name and label order within each part.
            return (from a in unassignedDevices orderby a.Name select a).Concat(from a in otherPlaylistDevices orderby a.PlaylistNameText select a).OrderBy(x => !x.AllowSelect).ToArray();
        }
        #endregion
    }
}
