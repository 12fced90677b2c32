/*
 * Wraps one PlayerStatus2 so the UI can bind to it. Properties that read the status look at the
 * current _status on every get. Assigning DeviceStatus raises one PropertyChanged with an empty
 * name, which makes bindings read all of those properties again. The UI flags and texts are kept
 * on the device itself, and each raises PropertyChanged under its own name only when its value
 * actually changes. Dispose removes every subscriber.
 */
using System;
using System.ComponentModel;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.UI.Utility
{
    /// <summary>
    /// The UI's view of one player (a row of DeviceListBox), over its PlayerStatus2. Setting
    /// DeviceStatus refreshes every shown value.
    /// </summary>
    public class Device : INotifyPropertyChanged, IDisposable
    {
        private PlayerStatus2 _status;
        private bool _isSelected;
        private bool _isRemovable;
        /// <summary>
        /// Editing and selecting start out allowed. The other flags start false and the texts start
        /// null.
        /// </summary>
        private bool _isEditable = true;
        private bool _isSupportRetry;
        private bool _showWorkingStatus;
        private bool _showPlaylistName;
        private bool _allowSelect = true;
        private string _playlistNameText;
        private string _password;

        public Device(PlayerStatus2 status)
        {
            _status = status;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PlayerStatus2 DeviceStatus
        {
            get { return _status; }
            // There is no equality check here, unlike _set, so assigning the same status object
            // again still makes bindings refresh.
            set
            {
                _status = value;
                // An empty name tells bindings that every property changed.
                OnPropertyChanged(string.Empty);
            }
        }

        public Guid Uuid { get { return _status.ID; } }
        public string Name { get { return _status.Name; } }
        public string IP { get { return _status.Host; } }
        public string Model { get { return _status.Model; } }
        public PlayerCategory Category { get { return _status.Category; } }
        /// <summary>The job message, which starts with the job type ("Export ...").</summary>
        public string Job_Detail { get { return _status.Message; } }
        public int Progress { get { return _status.Progress; } }
        public bool IsOffline { get { return _status.IsOffline; } }
        /// <summary>
        /// Only Pending and Executing count as working, and only Failed counts as an error. Any
        /// other job state makes both properties false.
        /// </summary>
        public bool IsWorking
        {
            get { return _status.JobStatus == JobState.Pending || _status.JobStatus == JobState.Executing; }
        }
        public bool IsErrorOccured { get { return _status.JobStatus == JobState.Failed; } }
        public bool IsShowEnterPassword { get { return _status.OnlineStatus == OnlineState.InvalidPassword; } }

        /// <summary>
        /// Each setter goes through _set, so setting IsSelected to true twice raises one event, not
        /// two.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _set(ref _isSelected, value, "IsSelected"); } }
        public bool IsRemovable { get { return _isRemovable; } set { _set(ref _isRemovable, value, "IsRemovable"); } }
        public bool IsEditable { get { return _isEditable; } set { _set(ref _isEditable, value, "IsEditable"); } }
        public bool IsSupportRetry { get { return _isSupportRetry; } set { _set(ref _isSupportRetry, value, "IsSupportRetry"); } }
        public bool ShowWorkingStatus { get { return _showWorkingStatus; } set { _set(ref _showWorkingStatus, value, "ShowWorkingStatus"); } }
        public bool ShowPlaylistName { get { return _showPlaylistName; } set { _set(ref _showPlaylistName, value, "ShowPlaylistName"); } }
        public bool AllowSelect { get { return _allowSelect; } set { _set(ref _allowSelect, value, "AllowSelect"); } }
        public string PlaylistNameText { get { return _playlistNameText; } set { _set(ref _playlistNameText, value, "PlaylistNameText"); } }
        public string Password { get { return _password; } set { _set(ref _password, value, "Password"); } }

        public void Dispose()
        {
            // With all subscribers gone, the device keeps no reference to its bindings. Later
            // property sets still run, because OnPropertyChanged checks for null.
            PropertyChanged = null;
        }

        private void _set<T>(ref T field, T value, string name)
        {
            // The static object.Equals treats two nulls as equal and compares boxed values, so it
            // works for both the bool fields and the string fields.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
