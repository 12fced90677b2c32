using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// PlaylistLoadDialog.xaml 的互動邏輯
    /// </summary>
    public partial class PlaylistLoadDialog : Window, INotifyPropertyChanged
    {
        ObservableCollection<PlaylistLoadInfo> _loadInfos = new ObservableCollection<PlaylistLoadInfo>();
        /// <summary>
        /// Holds both the temporary folders, named after each archive file, and the loaded
        /// playlists, named by the identifier in config.xml. Cancel tells them apart by whether the
        /// folder name parses as a Guid.
        /// </summary>
        string _targetUnzipBaseFolder = string.Empty;
        string _warningMsg = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Despite the name, this returns every entry, not only failed ones. The list box binds to
        /// it.
        /// </summary>
        public ObservableCollection<PlaylistLoadInfo> FailInfos
        {
            get { return _loadInfos; }
        }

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

        /// <summary>
        /// Adds one entry per source path, in the given order. DataContext is the dialog itself so
        /// the XAML bindings resolve against these properties.
        /// </summary>
        public PlaylistLoadDialog(string[] srcPlaylistPaths,string targetUnzipBaseFolder)
        {
            InitializeComponent();

            foreach (string srcPath in srcPlaylistPaths)
            {
                var info = new PlaylistLoadInfo(srcPath);
                _loadInfos.Add(info);
            }

            _targetUnzipBaseFolder = targetUnzipBaseFolder;
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Cancel stays disabled while the import runs, because its cleanup deletes the
            // temporary folders this task is still filling.
            btnCancel.IsEnabled = false;

            Task.Factory.StartNew(() =>
            {
                string unzipInfo = string.Empty;
                bool zipSucc = false;

                foreach(var info in _loadInfos)
                {
                    info.LoadStatus = BackupStatus.InProgress;

                    // For example, "D:\backup\Lobby.zip" unpacks into "<base>\Lobby". This same
                    // name is rebuilt later by Skip, Overwrite and Continue to find the folder
                    // again.
                    var tempPlaylistFolder = Path.Combine(_targetUnzipBaseFolder, Path.GetFileNameWithoutExtension(info.SrcPath));
                    if (!Directory.Exists(tempPlaylistFolder))
                        Directory.CreateDirectory(tempPlaylistFolder);

                    zipSucc = CommonAPIs.ExtractZip(new Uri(info.SrcPath), new DirectoryInfo(tempPlaylistFolder), out unzipInfo);

                    if (zipSucc)
                    {
                        Guid guid = Guid.Empty;
                        var tempConfigFile = Path.Combine(tempPlaylistFolder, "config.xml");
                        if (!File.Exists(tempConfigFile))
                        {
                            info.LoadStatus = BackupStatus.Fail;
                            info.ErrorMessage = string.Format(ManagerService.LangManager.Text("Text.Global.FormatError"), "config.xml");
                            // A rejected archive's folder is removed at once, since no later step
                            // refers to it.
                            if (Directory.Exists(tempPlaylistFolder))
                                Directory.Delete(tempPlaylistFolder,true);
                            continue;
                        }

                        string configContents = File.ReadAllText(tempConfigFile, Encoding.UTF8);
                        XElement xmlGuid = null;
                        try
                        {
                            XElement xmlDoc = XElement.Parse(configContents);
                            xmlGuid = xmlDoc.Element("guid");
                        }
                        catch (System.Xml.XmlException)
                        {
                        }

                        // The playlist only gets a folder name that parses as a Guid. That is what
                        // keeps it from being deleted by Cancel. A config.xml that is not XML is
                        // rejected the same way.
                        if (xmlGuid == null || !Guid.TryParse(xmlGuid.Value,out guid))
                        {
                            info.LoadStatus = BackupStatus.Fail;
                            info.ErrorMessage = string.Format(ManagerService.LangManager.Text("Text.Global.FormatError"), "config.xml");
                            if (Directory.Exists(tempPlaylistFolder))
                                Directory.Delete(tempPlaylistFolder, true);
                            continue;
                        }

                        // The raw guid text is used as the folder name, not a reformatted Guid.
                        var targetFolder = Path.Combine(_targetUnzipBaseFolder, xmlGuid.Value);
                        // The temporary folder is left in place for a duplicate. Overwrite and
                        // Continue move it later, and Skip or Cancel delete it.
                        if (Directory.Exists(targetFolder))
                        {
                            info.LoadStatus = BackupStatus.Duplicate;
                            info.TargetFolder = targetFolder;
                        }
                        else
                        {
                            // The target is known not to exist here, so the move does not hit an
                            // existing destination.
                            Directory.Move(tempPlaylistFolder, targetFolder);
                            var loaded = ManagerService.PlaylistManager.LoadPlaylist(targetFolder);
                            if (loaded)
                            {
                                info.LoadStatus = BackupStatus.Success;
                                info.TargetFolder = targetFolder;
                            }
                            else
                            {
                                info.LoadStatus = BackupStatus.Fail;
                                info.ErrorMessage = string.Format(ManagerService.LangManager.Text("Text.Global.FormatError"), ManagerService.LangManager.Text("Header.Playlist"));
                            }
                        }
                    }
                    else
                    {
                        // Adds the extractor's own message in parentheses after the localized
                        // text.
                        info.ErrorMessage = ManagerService.LangManager.Text("Text.Global.ExtractFileFail") + "(" + unzipInfo + ")";
                        info.LoadStatus = BackupStatus.Fail;
                    }
                }
            }).ContinueWith(prevTask =>
            {
                btnCancel.IsEnabled = true;

                foreach (var loadInfo in _loadInfos)
                {
                    if (loadInfo.LoadStatus == BackupStatus.Duplicate)
                    {
                        WarningMessage = ManagerService.LangManager.Text("Text.Playlist.Warning.Overwrite");
                        btnContinue.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;
            btnContinue.IsEnabled = false;

            Task.Factory.StartNew(() =>
            {
                // Deletes every subfolder of the base folder whose name is not a Guid. This covers
                // all temporary folders, including any not created by this dialog.
                string[] tempPlaylistFolders = Directory.GetDirectories(_targetUnzipBaseFolder);
                foreach (string tempPlaylistFolder in tempPlaylistFolders)
                {
                    // Takes the text after the last backslash. If there is none, LastIndexOf gives
                    // -1 and the whole path is used.
                    int lastSlash = tempPlaylistFolder.LastIndexOf("\\");
                    string temp_playlist_folder_name = tempPlaylistFolder.Substring(lastSlash + 1);
                    Guid temp_playlist_guid = Guid.Empty;
                    bool is_temp_playlist_foler = Guid.TryParse(temp_playlist_folder_name, out temp_playlist_guid);
                    if (!is_temp_playlist_foler)
                    {
                        Directory.Delete(tempPlaylistFolder, true);
                    }
                }
            }).ContinueWith(prevTask =>
            {
                this.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The window has no system frame (WindowStyle None), so the title border is the drag
        /// handle.
        /// </summary>
        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            var listBoxItem = UIHelper.FindVisualParent<ListBoxItem>(sender as Button);
            if (listBoxItem != null)
            {
                var pToLoad = listBoxItem.DataContext as PlaylistLoadInfo;
                if (pToLoad != null)
                {
                    // The status changes right away on the UI thread, and only the folder removal
                    // runs in the background. A failed delete turns the entry into Fail with the
                    // exception text.
                    pToLoad.LoadStatus = BackupStatus.Skip;
                    Task.Factory.StartNew(() =>
                    {
                        var tempPlaylistFolder = Path.Combine(_targetUnzipBaseFolder, Path.GetFileNameWithoutExtension(pToLoad.SrcPath));
                        try
                        {
                            if(Directory.Exists(tempPlaylistFolder))
                                Directory.Delete(tempPlaylistFolder, true);
                        }
                        catch (Exception ex)
                        {
                            pToLoad.LoadStatus = BackupStatus.Fail;
                            pToLoad.ErrorMessage = ex.ToString();
                        }
                    });
                }
            }
        }

        private void btnOverwrite_Click(object sender, RoutedEventArgs e)
        {
            var listBoxItem = UIHelper.FindVisualParent<ListBoxItem>(sender as Button);
            if (listBoxItem != null)
            {
                var pToLoad = listBoxItem.DataContext as PlaylistLoadInfo;
                if (pToLoad != null)
                {
                    // Both buttons stay disabled until the continuation has re-counted the
                    // remaining duplicates.
                    btnCancel.IsEnabled = false;
                    btnContinue.IsEnabled = false;

                    Task.Factory.StartNew(() =>
                    {
                        pToLoad.LoadStatus = BackupStatus.InProgress;
                        var tempPlaylistFolder = Path.Combine(_targetUnzipBaseFolder, Path.GetFileNameWithoutExtension(pToLoad.SrcPath));
                        if (Directory.Exists(tempPlaylistFolder))
                        {
                            try
                            {
                                // The existing playlist folder is removed first because
                                // Directory.Move throws when the destination already exists.
                                if (Directory.Exists(pToLoad.TargetFolder))
                                    Directory.Delete(pToLoad.TargetFolder, true);

                                Directory.Move(tempPlaylistFolder, pToLoad.TargetFolder);
                            }
                            catch (Exception ex)
                            {
                                pToLoad.LoadStatus = BackupStatus.Fail;
                                pToLoad.ErrorMessage = ex.ToString();
                                // The entry stays in Fail. The continuation still runs and
                                // re-enables the buttons.
                                return;
                            }

                            var loaded = ManagerService.PlaylistManager.LoadPlaylist(pToLoad.TargetFolder);
                            if (loaded)
                            {
                                pToLoad.LoadStatus = BackupStatus.Success;
                            }
                            else
                            {
                                pToLoad.LoadStatus = BackupStatus.Fail;
                                pToLoad.ErrorMessage = "Load fail";
                            }
                        }
                        else
                        {
                            // The temporary folder is gone, for example after a Skip of the same
                            // entry, so there is nothing to move.
                            pToLoad.LoadStatus = BackupStatus.Fail;
                            pToLoad.ErrorMessage = "Folder: " + pToLoad.TargetFolder + " does not exist";
                        }

                    }).ContinueWith(prevTask =>
                    {
                        btnCancel.IsEnabled = true;

                        // Continue stays available only while duplicates remain. Otherwise the
                        // warning is cleared and the button hidden.
                        int duplicateCount = 0;
                        foreach (var loadInfo in _loadInfos)
                        {
                            if (loadInfo.LoadStatus == BackupStatus.Duplicate)
                            {
                                duplicateCount++;
                            }
                        }

                        if (duplicateCount > 0)
                        {
                            btnContinue.IsEnabled = true;
                        }
                        else
                        {
                            WarningMessage = string.Empty;
                            btnContinue.Visibility = Visibility.Collapsed;
                        }
                    },TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// Applies Overwrite to every entry still marked Duplicate.
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // The duplicates are collected on the UI thread before the task starts, so the batch
            // works on a fixed list.
            List<PlaylistLoadInfo> duplicateInfos = new List<PlaylistLoadInfo>();
            foreach (var loadInfo in _loadInfos)
            {
                if (loadInfo.LoadStatus == BackupStatus.Duplicate)
                {
                    duplicateInfos.Add(loadInfo);
                }
            }

            if (duplicateInfos.Count > 0)
            {
                btnCancel.IsEnabled = false;
                btnContinue.IsEnabled = false;

                Task.Factory.StartNew(() =>
                {
                    // All selected entries leave Duplicate before any work begins. This means none
                    // is counted again when the batch ends.
                    foreach (var loadInfo in duplicateInfos)
                    {
                        loadInfo.LoadStatus = BackupStatus.InProgress;
                    }

                    string tempPlaylistFolder;
                    foreach (var loadInfo in duplicateInfos)
                    {
                        tempPlaylistFolder = Path.Combine(_targetUnzipBaseFolder, Path.GetFileNameWithoutExtension(loadInfo.SrcPath));
                        if (Directory.Exists(tempPlaylistFolder))
                        {
                            try
                            {
                                if (Directory.Exists(loadInfo.TargetFolder))
                                    Directory.Delete(loadInfo.TargetFolder, true);

                                Directory.Move(tempPlaylistFolder, loadInfo.TargetFolder);
                            }
                            catch (Exception ex)
                            {
                                loadInfo.LoadStatus = BackupStatus.Fail;
                                loadInfo.ErrorMessage = ex.ToString();
                                // One failed move does not stop the remaining duplicates.
                                continue;
                            }

                            var loaded = ManagerService.PlaylistManager.LoadPlaylist(loadInfo.TargetFolder);
                            if (loaded)
                            {
                                loadInfo.LoadStatus = BackupStatus.Success;
                            }
                            else
                            {
                                loadInfo.LoadStatus = BackupStatus.Fail;
                                loadInfo.ErrorMessage = string.Format(ManagerService.LangManager.Text("Text.Global.FormatError"),ManagerService.LangManager.Text("Header.Playlist"));
                            }
                        }
                        else
                        {
                            loadInfo.LoadStatus = BackupStatus.Fail;
                            loadInfo.ErrorMessage = string.Format(ManagerService.LangManager.Text("Text.Global.FolderNotExist"), loadInfo.TargetFolder);
                        }
                    }

                }).ContinueWith(prevTask =>
                {
                    btnCancel.IsEnabled = true;
                    btnContinue.IsEnabled = true;

                    // After the batch no entry from it is still Duplicate, so normally the button
                    // is hidden here.
                    int duplicateCount = 0;
                    foreach (var loadInfo in _loadInfos)
                    {
                        if (loadInfo.LoadStatus == BackupStatus.Duplicate)
                        {
                            duplicateCount++;
                        }
                    }

                    if (duplicateCount > 0)
                    {
                        btnContinue.IsEnabled = true;
                    }
                    else
                    {
                        WarningMessage = string.Empty;
                        btnContinue.Visibility = Visibility.Collapsed;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
