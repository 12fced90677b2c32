/*
 * Shows the given playlists as selectable backup rows and writes the selected ones to a chosen
 * folder. A BackgroundWorker wraps each playlist, newest UpdatedTime first, in a
 * PlaylistBackupInfo and hands it to the UI thread, which adds it to the bound collection and
 * moves the loading progress. The Backup button resets the selected rows and checks their file
 * names: empty names, names equal apart from case, and existing .pls files. It then runs
 * BackupAsync with at most two in flight. Per-row buttons retry, overwrite or skip a single row,
 * and the main buttons stay disabled while a write runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager.Backup;
using System.Collections.ObjectModel;
using System.Threading;
using System.Runtime.CompilerServices;
using ZennoLix.Sign.Utility;
using System.IO;
using System.Threading.Tasks;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// MultiPlaylistBackupDialog.xaml 的互動邏輯
    /// </summary>
    public partial class MultiPlaylistBackupDialog : Window,INotifyPropertyChanged,IDisposable
    {
        #region Member

        /// <summary>
        /// Source playlists, read only by the worker thread in DoWork.
        /// </summary>
        private ReadOnlyCollection<Playlist> _currentPlaylistSrcs;
        private string _warningMsg = string.Empty;
        private string _backupFolder = string.Empty;
        /// <summary>
        /// ProgressChanged is raised on the UI thread that called RunWorkerAsync. This lets the
        /// handler add to the bound ObservableCollection.
        /// </summary>
        private BackgroundWorker _bkWorker = new BackgroundWorker();
        private ObservableCollection<PlaylistBackupInfo> _playlistInfos = new ObservableCollection<PlaylistBackupInfo>();

        #endregion

        #region Ctor
        /// <summary>
        /// A null or empty lastSaveFolder falls back to the user's Personal (Documents) folder. The
        /// field is set directly, so the setter's Directory.Exists check and its settings write do
        /// not apply here.
        /// </summary>
        public MultiPlaylistBackupDialog(ReadOnlyCollection<Playlist> currentPlaylists, string lastSaveFolder=null)
        {
            InitializeComponent();

            _backupFolder = string.IsNullOrEmpty(lastSaveFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : lastSaveFolder;
            _currentPlaylistSrcs = currentPlaylists;

            _bkWorker.WorkerReportsProgress = true;
            _bkWorker.DoWork += _bkWorker_DoWork;
            _bkWorker.ProgressChanged += _bkWorker_ProgressChanged;

            // Binding to the window itself lets the XAML read Playlists, BackupFolder,
            // SelectCount, LoadingProgress, IsLoading and WarningMessage.
            this.DataContext = this;
        }

        /// <summary>
        /// Runs on the UI thread once per wrapped playlist. UserState carries the
        /// PlaylistBackupInfo built in DoWork. Setting LoadingProgress also refreshes IsLoading.
        /// </summary>
        void _bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _playlistInfos.Add(e.UserState as PlaylistBackupInfo);
            LoadingProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the worker thread. Each playlist is reported as its own progress step instead of
        /// returning a list, so rows appear one at a time, about 300 ms apart.
        /// </summary>
        void _bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadingProgress = 0;
            var bw = sender as BackgroundWorker;
            var sortedPlaylists = _currentPlaylistSrcs.OrderByDescending(a => a.UpdatedTime);
            int i=1;
            foreach (var playlist in sortedPlaylists)
            {
                // The handler lets a row's selection change refresh SelectCount, and Dispose
                // detaches it again.
                var backupInfo = new ZennoLix.Sign.Manager.Backup.PlaylistBackupInfo(playlist);
                backupInfo.PlaylistItemSelected += info_PlaylistItemSelected;
                // The percentage is 100 * i / count in integer math. With 3 playlists this gives
                // 33, 66 and 100, and the last step is exactly 100 because i equals the count.
                bw.ReportProgress(100 * i / sortedPlaylists.Count(), backupInfo);
                i++;
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// SelectCount has no backing field, so raising its name makes bindings recount the
        /// selected rows.
        /// </summary>
        void info_PlaylistItemSelected(object sender, EventArgs e)
        {
            OnPropertyChanged("SelectCount");
        }
        #endregion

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

        #region IDisposable
        /// <summary>
        /// Detaches and disposes every row, then nulls the collection. After this, Playlists
        /// returns null, and SelectCount and the button handlers must not run.
        /// </summary>
        public void Dispose()
        {
            foreach (var aInfo in _playlistInfos)
            {
                aInfo.PlaylistItemSelected -= info_PlaylistItemSelected;
                aInfo.Dispose();
            }

            _playlistInfos.Clear();
            _playlistInfos = null;
            _bkWorker.DoWork -= _bkWorker_DoWork;
            _bkWorker.ProgressChanged -= _bkWorker_ProgressChanged;
            GC.Collect();
        }
        #endregion

        #region Public Properties

        public ObservableCollection<PlaylistBackupInfo> Playlists
        {
            get { return _playlistInfos; }
        }

        /// <summary>
        /// An unchanged value or a folder that does not exist is ignored without a warning. A
        /// change is also stored as the last backup location in the shared settings.
        /// </summary>
        public string BackupFolder
        {
            get { return _backupFolder; }
            set 
            { 
                if (_backupFolder != value && Directory.Exists(value))
                {
                    _backupFolder = value;
                    ManagerService.Settings.LastBackupLocation = value;
                    OnPropertyChanged("BackupFolder");
                }                    
            }
        }

        /// <summary>
        /// Recounted on every read by scanning all rows.
        /// </summary>
        public int SelectCount
        {
            get { return _playlistInfos.Where(i => i.IsSelect).Count(); }
        }
                
        /// <summary>
        /// Derived from progress, so it is true until the final report sets 100. When there are no
        /// playlists, the worker never starts and progress stays 0.
        /// </summary>
        public bool IsLoading
        {
            get { return _loadingProgress < 100; }
        }

        /// <summary>
        /// Raises IsLoading as well, because IsLoading has no setter of its own to notify.
        /// </summary>
        public int LoadingProgress
        {
            get { return _loadingProgress; }
            set 
            { 
                if (_loadingProgress != value)
                {
                    _loadingProgress = value;
                    OnPropertyChanged("LoadingProgress");
                    OnPropertyChanged("IsLoading");
                }
            }
        }
        private int _loadingProgress = 0;

        public string WarningMessage
        {
            get { return _warningMsg; }
            set
            {
                if (_warningMsg != value)
                {
                    _warningMsg = value;
                    OnPropertyChanged("WarningMessage");
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Disables both main buttons and runs the writes on the thread pool. Rows already marked
        /// Success or Skip are left out. The continuation is bound to the UI context captured at
        /// this call, so it can re-enable the buttons. It runs whether the outer task completes or
        /// faults.
        /// </summary>
        private void _backup(IEnumerable<PlaylistBackupInfo> playlistsToBackup)
        {
            btnBackup.IsEnabled = false;
            btnCancel.IsEnabled = false;

            Task
            .Factory.StartNew(() =>{

                // Holds the writes still running. It never grows past two entries.
                List<Task> tasks = new List<Task>();
                //Concurrent limitation

                foreach (var info in playlistsToBackup.Where(i=> i.BackupStatus != BackupStatus.Success && i.BackupStatus != BackupStatus.Skip))
                {           
                    // When the count reaches two, WaitAny blocks until one finishes and that one
                    // is removed, leaving one. For rows A, B and C: A and B start, one finishes,
                    // then C starts beside the other.
                    tasks.Add( info.BackupAsync(this.BackupFolder));
                    if (tasks.Count % 2 == 0)
                    {
                        var index =  Task.WaitAny(tasks.ToArray());
                        tasks.RemoveAt(index);
                    }               

                }

                // Waits for the one or two writes still running before the continuation re-enables
                // the buttons.
                Task.WaitAll(tasks.ToArray());

            })
            .ContinueWith((prevTask) =>{

                btnBackup.IsEnabled = true;
                btnCancel.IsEnabled = true;


            },TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Centers the window horizontally on the primary screen at a fixed top of 120. It starts
        /// loading only when there is at least one playlist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.ActualWidth / 2;
            this.Top = 120;

            if (_currentPlaylistSrcs.Count > 0)
            {
                this._bkWorker.RunWorkerAsync();
            }
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be pressed, which holds inside a
            // left-button-down handler.
            DragMove();
        }

        private void btnSelectBackupFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            var result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Goes through the BackupFolder setter, so picking the current folder or a missing
                // path changes nothing.
                this.BackupFolder = folderDialog.SelectedPath;
            }
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            // A deferred query over the selected rows. Each Count, ElementAt and Where below
            // re-runs it against the current IsSelect values.
            var playlistsToBackup = Playlists.Where(i => i.IsSelect);

            //輸入檢查
            this.WarningMessage = null;

            for (int i = 0; i < playlistsToBackup.Count(); i++)
            {
                var aBackupJob = playlistsToBackup.ElementAt(i);
                aBackupJob.IsValid = true;
                // Every selected item starts a new run as Ready with no error, so an earlier Fail,
                // Duplicate or Success mark does not carry over.
                aBackupJob.BackupStatus = BackupStatus.None;
                aBackupJob.ErrorMessage = null;
            }

            //若有任何一個檔名是空的就提示
            var filenameIsEmptyPlaylists = playlistsToBackup.Where(i => string.IsNullOrEmpty(i.SaveFileName));
            // A single empty name stops the whole run. Every empty-named row is marked Fail and
            // invalid so the list can flag it.
            if (filenameIsEmptyPlaylists.Count() > 0)
            {
                this.WarningMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");

                foreach (var unnamedBackup in filenameIsEmptyPlaylists)
                {
                    unnamedBackup.BackupStatus = BackupStatus.Fail;
                    unnamedBackup.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");
                    unnamedBackup.IsValid = false;
                }

                return;
            }

            //若檔名有重複就跳出
            Dictionary<string, int> filenamesDict = new Dictionary<string, int>();
            foreach (var aBackup in playlistsToBackup)
            {
                var aBackupFilename = aBackup.SaveFileName.ToLowerInvariant();
                if (filenamesDict.ContainsKey(aBackupFilename))
                {
                    filenamesDict[aBackupFilename] += 1;
                }
                else
                {
                    filenamesDict.Add(aBackupFilename, 1);
                }
            }

            

            bool duplicated = false;
            foreach (var aPair in filenamesDict)
            {
                if (aPair.Value > 1)
                {
                    duplicated = true;
                    // Matches the original names against the lowercased key while ignoring case.
                    // This way every member of a clashing group is marked, not only the lowercase
                    // spelling.
                    foreach (var errorBackup in playlistsToBackup.Where(i=>i.SaveFileName.Equals(aPair.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        errorBackup.BackupStatus = BackupStatus.Fail;
                        errorBackup.ErrorMessage = ManagerService.LangManager.Text("Text.Playlist.SaveNameNoDuplicate");
                        errorBackup.IsValid = false;
                    }
                }
            }

            // Every duplicate group is marked before returning, so each clash is visible at once.
            if (duplicated == true)
            {
                this.WarningMessage = ManagerService.LangManager.Text("Text.Playlist.SaveNameNoDuplicate");
                return;
            }

            // Looks for the first selected name whose folder, name and ".pls" path already exists.
            // A single confirmation then covers overwriting all of them.
            bool hasDuplicatedFile = false;
            foreach (var aItem in playlistsToBackup)
            {
                var filepath = Path.Combine(this.BackupFolder, aItem.SaveFileName + ".pls");

                if (File.Exists(filepath))
                {
                    hasDuplicatedFile = true;
                    break;
                }
            }

            if (hasDuplicatedFile == true)
            {
                WarningDialog dialog = new WarningDialog(ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile"), ManagerService.LangManager.Text("Text.Global.Continue"), null);
                dialog.Owner = this;
                var result = dialog.ShowDialog();
                // Only an explicit false result cancels the run.
                if (result == false)
                {
                    return;
                }
            }

            // Statuses were just reset to None, so _backup's Success/Skip filter lets every
            // selected row through.
            this._backup(playlistsToBackup);
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window. This requires the window to have been opened
            // with ShowDialog.
            this.DialogResult = true;
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var info in this.Playlists)
            {
                // Sets every row, whether or not it is already selected.
                info.IsSelect = true;
            }
        }

        private void btnCancelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var info in this.Playlists)
            {
                info.IsSelect = false;
            }
        }

        private void btnRetryBackup_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a list row's template. The enclosing ListBoxItem's
            // DataContext is that row's PlaylistBackupInfo.
            var itemDataContainer = UIHelper.FindVisualParent<ListBoxItem>(sender as Button);
            if (itemDataContainer != null)
            {
                var aPlaylist = itemDataContainer.DataContext as PlaylistBackupInfo;
                if (aPlaylist != null)
                {
                    // Retry checks only this row. It does not compare names with other rows, it
                    // does not reset the row's status, and the write bypasses the two-at-a-time
                    // limit in _backup.
                    if (string.IsNullOrEmpty(aPlaylist.SaveFileName))
                    {
                        aPlaylist.BackupStatus = BackupStatus.Fail;
                        aPlaylist.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");
                        return;
                    }

                    var filepath = Path.Combine(BackupFolder, aPlaylist.SaveFileName + ".pls");

                    if (File.Exists(filepath))
                    {
                        WarningDialog dialog = new WarningDialog(ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile"), ManagerService.LangManager.Text("Text.Global.Continue"), null);
                        dialog.Owner = this;
                        var result = dialog.ShowDialog();
                        if (result == false)
                        {
                            return;
                        }                        
                    }

                    btnBackup.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    // The main buttons come back on the UI thread once this single write ends,
                    // whatever its outcome.
                    aPlaylist.BackupAsync(BackupFolder).ContinueWith((prevTask)=>{

                        btnBackup.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                            

                    },TaskScheduler.FromCurrentSynchronizationContext());
                    
                }
            }
        }

        private void btnOverwrite_Click(object sender, RoutedEventArgs e)
        {
            var itemDataContainer = UIHelper.FindVisualParent<ListBoxItem>(sender as Button);
            if (itemDataContainer != null)
            {
                var aPlaylist = itemDataContainer.DataContext as PlaylistBackupInfo;
                if (aPlaylist != null)
                {
                    if (string.IsNullOrEmpty(aPlaylist.SaveFileName))
                    {
                        aPlaylist.BackupStatus = BackupStatus.Fail;
                        aPlaylist.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");
                        return;
                    }

                    // Duplicate means the Overwrite button was shown and pressed, so the write
                    // goes ahead. Otherwise the existing file is flagged first, which shows the
                    // Overwrite and Skip buttons.
                    if (aPlaylist.BackupStatus != BackupStatus.Duplicate)
                    {
                        var filepath = Path.Combine(BackupFolder, aPlaylist.SaveFileName + ".pls");

                        if (File.Exists(filepath))
                        {
                            aPlaylist.BackupStatus = BackupStatus.Duplicate;
                            // This message is built from the full path rather than taken from the
                            // language manager.
                            aPlaylist.ErrorMessage = "File: " + filepath + " already exist";
                            return;
                        }
                    }                     

                    btnBackup.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    // Reached either after an Overwrite press on a Duplicate row or when no file
                    // exists yet. It writes without a confirmation dialog.
                    aPlaylist.BackupAsync(BackupFolder).ContinueWith((prevTask) =>{

                        btnBackup.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                            

                    },TaskScheduler.FromCurrentSynchronizationContext());

                }
            }
        }
        #endregion

        /// <summary>
        /// Marks only the clicked row and starts no write.
        /// </summary>
        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            var itemDataContainer = UIHelper.FindVisualParent<ListBoxItem>(sender as Button);
            if (itemDataContainer != null)
            {
                var aPlaylist = itemDataContainer.DataContext as PlaylistBackupInfo;
                if (aPlaylist != null)
                {
                    // Skip hides the Overwrite and Skip buttons, which only show for Duplicate.
                    // It is also one of the two statuses _backup passes over.
                    aPlaylist.BackupStatus = BackupStatus.Skip;
                }
            }
        }


       
    }
}
