/*
 * The view model behind the player status dialog. It holds an observable, name-sorted list of
 * devices built from the given player ids and keeps each entry current from the player manager's
 * status events. The constructor subscribes to PlayerStatusChanged, and Dispose must be called to
 * unsubscribe and dispose the devices. The password, retry and cancel actions go to the player
 * manager or the retry command, together with the dialog's mode and parameter. In upgrade mode,
 * AllowClose stays false until a status update finds no device still working.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ZenreVik.UI.Utility
{
    public sealed class PlayerStatusDialogViewModel : IDisposable, INotifyPropertyChanged
    {
        #region fields/properties

        /// <summary>
        /// The starting ids, read only when the list is first built.
        /// </summary>
        private List<Guid> _players;
        private PlayerActionMode _mode;
        private object _parameter;

        /// <summary>
        /// Kept in name order through AddSorted. It holds one entry per Uuid, because ids that are
        /// already listed update the existing entry instead of adding a new one.
        /// </summary>
        private ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        public ObservableCollection<Device> Devices { get { return _devices; } }

        public PlayerActionMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;

                    OnPropertyChanged("Mode");
                }
            }
        }

        private bool _allowClose = true;
        public bool AllowClose
        {
            get { return _allowClose; }
            set
            {
                if (_allowClose != value)
                {
                    _allowClose = value;

                    OnPropertyChanged("AllowClose");
                }
            }
        }
        #endregion

        public PlayerStatusDialogViewModel(Guid[] players, PlayerActionMode mode, object parameter = null)
        {
            _players = new List<Guid>(players);
            // Runs before Mode and the event subscription are set, so the initial entries reflect
            // each player's status at construction time.
            _init_devices();

            // Firmware upgrades (remote jobs) start with closing disabled. The status handler enables it once no
            // device is working.
            AllowClose = mode == PlayerActionMode.Upgrade ? false : true;
            Mode = mode;
            _parameter = parameter;

            // While subscribed, the player manager holds a reference to this view model until
            // Dispose removes the handler.
            ManagerService.PlayerManager.PlayerStatusChanged += new PlayerManager.PlayerStatusChangeEventHandler(PlayerManager_PlayerStatusChanged);
        }

        private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            // Only completed changes are applied; other change modes, and players that are not in
            // the list, are ignored.
            if (args.Mode == ZennoLix.Weblib.PlayerChangeMode.Done)
            {
                var device = Devices.FirstOrDefault(i => i.Uuid == args.PlayerID);

                if (device != null)
                {
                    device.DeviceStatus = args.Status;
                    device.ShowWorkingStatus = true;
                    
                    // Example: with three devices in upgrade mode, two finishing leaves one
                    // working, so AllowClose stays false; the third finishing sets it true.
                    if (Mode == PlayerActionMode.Upgrade)
                    {
                        // 只有遠端操作時，Done or Error完，如果都done，才把右上角轉圈解開，可以關閉
                        if (Devices.Where(x => x.IsWorking == true).Count() == 0)
                            AllowClose = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            ManagerService.PlayerManager.PlayerStatusChanged -= PlayerManager_PlayerStatusChanged;
            // Each Device is disposable and owned by this list, so every entry is disposed before
            // the collection is emptied.
            _clear_devices();
            GC.Collect();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public bool SetPassword(Device device, string password)
        {
            var result = false;

            if (device != null)
            {
                // The result comes from the player manager, but a retry is sent for the device
                // either way.
                result = ManagerService.PlayerManager.SetLanPlayerPassword(device.Uuid, password, _mode, _parameter);
                SendRetryCommand(device);
            }
            return result;
        }

        public void AddPlayer(IEnumerable<Guid> playerIDs)
        {
            foreach (var id in playerIDs)
            {
                var devices = this.Devices;
                PlayerStatus2 status;

                // Ids the player manager cannot resolve are skipped without notice.
                if (ManagerService.PlayerManager.GetPlayerStatus(id, out status))
                {
                    var device = devices.FirstOrDefault(i => i.Uuid == status.ID);
                    if (device != null)
                    {
                        device.DeviceStatus = status;
                        device.ShowWorkingStatus = true;
                    }
                    else
                    {
                        // New entries are inserted in order by the culture-sensitive CompareTo on
                        // Name, so "Lobby" lands before "Main".
                        devices.AddSorted(new Device(status) { ShowWorkingStatus = true }
                            , FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                    }
                }
            }
        }

        public void SendRetryCommand(Device device)
        {
            if (device != null)
            {
                // The retry goes through the shared RetryExport command, carrying this dialog's
                // mode and the device id.
                Commands.RetryExport.Execute(new RetryArgument() { Mode = Mode, PlayerId = device.Uuid });
            }
        }

        public void CancelJob(Device device)
        {
            // Cancelling is attempted only while the device reports that it is working; otherwise
            // nothing happens.
            if (device != null && device.IsWorking)
            {
                ManagerService.PlayerManager.LanJobCancel(device.Uuid);
            }
        }

        /// <summary>
        /// Applies the same merge rules as AddPlayer to the ids given to the constructor.
        /// </summary>
        private void _init_devices()
        {
            foreach (var id in this._players)
            {
                var devices = this.Devices;
                PlayerStatus2 status;

                if (ManagerService.PlayerManager.GetPlayerStatus(id, out status))
                {
                    var device = devices.FirstOrDefault(i => i.Uuid == status.ID);
                    if (device != null)
                    {
                        device.DeviceStatus = status;
                        device.ShowWorkingStatus = true;
                    }
                    else
                    {
                        devices.AddSorted(new Device(status) { ShowWorkingStatus = true }
                            , FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                    }
                }
            }
        }

        private void _clear_devices()
        {
            foreach (var device in Devices)
            {
                device.Dispose();
            }
            Devices.Clear();
        }
    }
}
