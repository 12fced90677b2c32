/*
 * Holds the bindable state of loading one playlist from a source path. ErrorMessage, LoadStatus
 * and TargetFolder raise PropertyChanged only when their value changes, while SrcPath is a plain
 * auto-property with no notification. The type performs no loading itself; it only records
 * progress and outcome.
 */
using System.ComponentModel;

namespace ZennoLix.Sign.Manager.Backup
{
    public class PlaylistLoadInfo : INotifyPropertyChanged
    {
        #region "Events"
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local guards against it being unsubscribed between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region "Protected Member Variables"
        private string _targetPath;
        private string _errorMsg;
        /// <summary>
        /// Load state reuses the BackupStatus enum rather than a type of its own.
        /// </summary>
        private BackupStatus _loadStatus;
        #endregion

        #region "Constructor"
        public PlaylistLoadInfo(string srcPath)
        {
            // These go through the setters, but no handler can be attached yet, so no event is
            // seen. ErrorMessage and TargetFolder start as empty strings, not null.
            this.ErrorMessage = string.Empty;
            this.TargetFolder = string.Empty;
            this.SrcPath = srcPath;
            // The field is assigned directly, so the initial None raises no change notification.
            this._loadStatus = BackupStatus.None;
        }
        #endregion

        public string ErrorMessage
        {
            get
            {
                return _errorMsg;
            }
            set
            {
                if (_errorMsg != value)
                {
                    _errorMsg = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public BackupStatus LoadStatus
        {
            get
            {
                return _loadStatus;
            }
            set
            {
                if (_loadStatus != value)
                {
                    _loadStatus = value;
                    OnPropertyChanged("LoadStatus");
                }
            }
        }

        public string TargetFolder
        {
            get
            {
                return this._targetPath;
            }
            set
            {
                if (_targetPath != value)
                {
                    _targetPath = value;
                    OnPropertyChanged("TargetFolder");
                }
            }
        }

        public string SrcPath
        {
            get;
            set;
        }
    }
}
