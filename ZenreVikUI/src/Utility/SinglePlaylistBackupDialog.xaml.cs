/*
 * A dialog that saves the playlist currently being edited as a .pls file in a given folder. The
 * constructor wraps that playlist in a PlaylistBackupInfo, which is both the binding source and
 * the object that performs the asynchronous save. Both the backup and retry buttons run one
 * routine. It checks the file name, asks before reusing an existing file, disables the buttons
 * while the save runs, and hides the backup button after a successful save. Dispose releases the
 * wrapped info.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ZennoLix.Sign.Model;
using ASM = System.Reflection.Assembly;
using ZennoLix.Sign.Manager.Backup;
using System.Threading.Tasks;
// ----------------------------------------------------------------------------
namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for SinglePlaylistBackupDialog.xaml
    /// </summary>
    public partial class SinglePlaylistBackupDialog : Window, IDisposable
    {
        string _backupFolder = string.Empty;
        PlaylistBackupInfo _backupInfo = null;
        public SinglePlaylistBackupDialog(string backupFolder)
        {
            InitializeComponent();

            _backupFolder = backupFolder;
            _backupInfo = new PlaylistBackupInfo(ManagerService.EditInfoManager.CurrentPlaylist);
            this.DataContext = _backupInfo;
        }

        /// <summary>
        /// Releases the PlaylistBackupInfo that serves as DataContext, clears the field, and
        /// requests a garbage collection.
        /// </summary>
        public void Dispose()
        {
            _backupInfo.Dispose();
            _backupInfo = null;
            GC.Collect();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnRetryBackup_Click(object sender, RoutedEventArgs e)
        {
            _do_backup();
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            _do_backup();
        }

        private void _do_backup()
        {
            // IsValid is reset first, so a warning state left by an earlier attempt with an empty
            // name is cleared.
            _backupInfo.IsValid = true;
            if (string.IsNullOrEmpty(_backupInfo.SaveFileName))
            {
                tbWarning.Text = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");
                _backupInfo.IsValid = false;
                return;
            }

            // The .pls extension is appended before the check, so a name of Week1 is looked up as
            // Week1.pls inside the backup folder.
            if (File.Exists(Path.Combine(_backupFolder, _backupInfo.SaveFileName + ".pls")))
            {
                bool? answer = new WarningDialog(
                        ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile"),
                        ManagerService.LangManager.Text("Text.Global.Continue")
                    )
                { Owner = this }.ShowDialog();

                // Only a false answer stops the backup. True or null lets it continue.
                if (answer == false) return;
            }

            // The warning text is cleared and both buttons are disabled, so the user cannot start
            // a second save or close the dialog while this one runs.
            tbWarning.Text = null;
            btnBackup.IsEnabled = false;
            btnCancel.IsEnabled = false;

            var backupTask = _backupInfo.BackupAsync(_backupFolder);
            // The continuation runs on the UI synchronization context captured here, because it
            // touches controls. It has no continuation options, so it runs whether the task
            // succeeds or faults, and the buttons are re-enabled either way.
            backupTask.ContinueWith((Task<bool> prevTask) =>
            {
                btnBackup.IsEnabled = true;
                btnCancel.IsEnabled = true;

                // Result is read only after the IsFaulted check, because reading Result on a
                // faulted task rethrows its exception. A false result leaves the backup button
                // visible so the user can try again.
                if (!prevTask.IsFaulted &&
                    prevTask.IsCompleted &&
                    prevTask.Result == true)
                {
                    btnBackup.Visibility = Visibility.Collapsed;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The cancel button also closes the dialog with a true result.
            this.DialogResult = true;
        }
    }
}
