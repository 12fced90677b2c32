/*
 * Wraps one Playlist as a bindable row in a backup list. It mirrors the playlist's backup progress
 * events into ProgressMessage, BackupStatus, BackupPath and ErrorMessage, and each of these raises
 * PropertyChanged only when its value actually changes. BackupAsync clears those fields and then
 * runs the playlist's own Backup inside a task. Any BackupProgressUpdated events the playlist
 * raises come back through the handler subscribed in the constructor. Dispose removes that
 * subscription and drops the Playlist reference.
 */
using System.Threading;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Media.Imaging;

using ZennoLix.Localization;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.ValueConverter;

namespace ZennoLix.Sign.Manager.Backup
{
    public class PlaylistBackupInfo : INotifyPropertyChanged, IDynamicImage, IDisposable
    {
        #region "Events"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event EventHandler PlaylistItemSelected;
        private void OnPlaylistItemSelected()
        {
            if (PlaylistItemSelected != null)
            {
                PlaylistItemSelected(this, new EventArgs());
            }
        }
        #endregion

        #region "IDynamicImage Members"
        /// <summary>
        /// The class implements IDynamicImage itself, so the provider is simply this instance.
        /// </summary>
        public IDynamicImage ThumbnailProvider
        {
            get
            {
                return this;
            }
        }
        
        public Image Thumbnail
        {
            get
            {
                // Every read loads a fresh Image from the first presentation's thumbnail file, or
                // returns null when that presentation has no thumbnail path. The caller owns the
                // result and must dispose it, because GDI+ keeps the file open until the image is
                // disposed.
                Presentation page = _playlist.GetFirstPresentation();
                if (page.ThumbnailPath != null)
                {
                    return Image.FromFile(page.ThumbnailPath.OriginalString);
                }
                return null;
            }
        }
        #endregion

        #region "Public Properties"
        public string DisplayName
        {
            get
            {
                // An empty or null playlist name is replaced by localized header text. This
                // affects only what is shown: SaveFileName still starts from the raw name.
                return (!string.IsNullOrEmpty(_playlist.Name)) ? _playlist.Name
                                                               : LangManager.GetInstance().Text("Header.EmptyPlaylistName");
            }
        }

        public DateTime UpdatedTime 
        {
            get
            {
                // Returns DateTime.MinValue once Dispose has cleared the playlist reference, so
                // such rows sort before every real date in ascending order.
                return (_playlist != null) ? _playlist.UpdatedTime
                                           : DateTime.MinValue
                                           ;
            }
        }

        public bool IsSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                if (_isSelect != value)
                {
                    _isSelect = value;
                    // PropertyChanged is raised before PlaylistItemSelected, so listeners of the
                    // second event already read the new value. Both fire on deselect as well as on
                    // select.
                    OnPropertyChanged("IsSelect");
                    OnPlaylistItemSelected();
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }
        #endregion

        #region "Protected Member Variables"
        private Playlist _playlist;

        private bool _isSelect;
        /// <summary>
        /// The initializer value is overwritten by the constructor, which ties validity to the
        /// playlist name.
        /// </summary>
        private bool _isValid = true;
        private string _saveFileName;
        private string _backupPath;
        private string _progressMsg;
        private string _errorMsg;
        private BackupStatus _backupStatus;
        #endregion

        #region "Constructor"
        public PlaylistBackupInfo(Playlist p)
        {
            _playlist = p;
            _isSelect = false;
            _backupStatus = BackupStatus.None;
            _progressMsg = string.Empty;
            _backupPath = string.Empty;
            _saveFileName = p.Name;
            // The row is valid only when the playlist has a non-empty name. Changing SaveFileName
            // later does not touch IsValid.
            _isValid = !string.IsNullOrEmpty(_saveFileName);

            // From here on the playlist holds a reference to this object through the event, until
            // Dispose unsubscribes.
            _playlist.BackupProgressUpdated += new ZennoLix.Sign.Model.Playlist.BackupProgressUpdateEventHandler(_playlist_BackupProgressUpdated);
        }
        
        void _playlist_BackupProgressUpdated(object sender, PlaylistBackupEventArgs args)
        {
            // The progress message and status are always updated. The same message text is then
            // copied to BackupPath on Success or to ErrorMessage on Fail, so a success message is
            // treated as the resulting path.
            ProgressMessage = args.Message;
            BackupStatus = args.BackupStatus;

            if (BackupStatus == BackupStatus.Success)
            {
                BackupPath = args.Message;
            }
            else if (BackupStatus == BackupStatus.Fail)
            {
                ErrorMessage = args.Message;
            }
        }
        ~PlaylistBackupInfo()
        {
            _playlist = null;
        }
        #endregion
        
        public string ProgressMessage
        {
            get
            {
                return _progressMsg;
            }
            set
            {
                if (_progressMsg != value)
                {
                    _progressMsg = value;
                    OnPropertyChanged("ProgressMessage");
                }
            }
        }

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

        public string SaveFileName
        {
            get
            {
                return this._saveFileName;
            }
            set
            {
                if (_saveFileName != value)
                {
                    _saveFileName = value;
                    OnPropertyChanged("SaveFileName");
                }
            }
        }

        public string BackupPath
        {
            get
            {
                return this._backupPath;
            }
            set
            {
                if (_backupPath != value)
                {
                    _backupPath = value;
                    OnPropertyChanged("BackupPath");
                }
            }
        }

        public BackupStatus BackupStatus
        {
            get
            {
                return _backupStatus;
            }
            set
            {
                if (_backupStatus != value)
                {
                    _backupStatus = value;
                    OnPropertyChanged("BackupStatus");
                }
            }
        }

        public Playlist Playlist
        {
            get
            {
                return _playlist;
            }
        }
        
        public BitmapSource CreateImage(int width)
        {
            // The using block disposes the loaded bitmap after conversion, which releases the
            // thumbnail file. The as-cast yields null when Thumbnail returned null.
            using (Bitmap bmp = this.Thumbnail as Bitmap)
            {
                if (bmp == null)
                {
                    return null;
                }
                // Landscape images use 160 and all others use 80. For example, 640x480 gives 160,
                // while 480x640 and a square 300x300 both give 80, because only a strictly greater
                // width counts.
                return (bmp.Width > bmp.Height) ? ZennoLix.Sign.Utility.CommonAPIs.BitmapToBitmapSource(bmp, 160)
                                                : ZennoLix.Sign.Utility.CommonAPIs.BitmapToBitmapSource(bmp, 80);
            }
        }

        #region "Public Functions"
        public Task<bool> BackupAsync(string backupDestinationFolder)
        {
            // These are reset on the calling thread before the task starts, so bound views drop
            // the previous run's results at once. ErrorMessage becomes null, not empty.
            this.ErrorMessage = null;
            this.ProgressMessage = null;
            this.BackupStatus = BackupStatus.None;

            return Task<bool>.Factory.StartNew(() =>
            {

                // This is set inside the task, so its PropertyChanged is raised on the task's
                // thread rather than the caller's.
                this.BackupStatus = BackupStatus.InProgress;
                // Seeding from a Guid hash gives different seeds even to instances created in the
                // same clock tick.
                Random randomizer = new Random(Guid.NewGuid().GetHashCode());
                // Next(1, 3) returns 1 or 2, so the task waits 1000 or 2000 ms before backing up.
                Thread.Sleep(randomizer.Next(1, 3) * 1000);

                // The && short-circuits: if the playlist folder is missing, the task result is
                // false and Backup is never called. Otherwise Backup's result is the task result.
                return Directory.Exists(_playlist.DirPath) &&
                       _playlist.Backup(_saveFileName, backupDestinationFolder);

            });
        }
        
        #endregion
        
        public void Dispose()
        {
            // A new delegate for the same method on the same instance compares equal to the one
            // added in the constructor, so this removes it. It must run before _playlist is set to
            // null.
            _playlist.BackupProgressUpdated -= new Playlist.BackupProgressUpdateEventHandler(_playlist_BackupProgressUpdated);
            _playlist = null;
        }
    }
}
