using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using SAUpdater.MUI;

namespace SAUpdater
{
    #region EventArgs
    /// <summary>
    /// Download complete event args
    /// </summary>
    public class InstallerDownloadCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether the download action is cancelled by user.
        /// </summary>
        public bool IsCancel { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the download action is fault.
        /// </summary>
        public bool IsFault { get; private set; }
        /// <summary>
        /// Gets the local path where the latest installer stores.
        /// </summary>
        public string DownloadFilePath { get; private set; }
        /// <summary>
        /// Gets the reason for failed download.
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Create a instance of the success arguments.
        /// </summary>
        /// <param name="downloadPath"></param>
        /// <returns></returns>
        public static InstallerDownloadCompleteEventArgs CreateDownloadSuccessArgs(string downloadPath) 
        {
            return new InstallerDownloadCompleteEventArgs() 
            {
                IsCancel = false,
                IsFault = false,
                DownloadFilePath = downloadPath,
                Reason = null
            };
        }

        /// <summary>
        /// Create a instance of the failed arguments.
        /// </summary>
        /// <param name="reason">Reason for failure</param>
        /// <returns></returns>
        public static InstallerDownloadCompleteEventArgs CreateDownloadFailArgs(bool isCancel, string reason) 
        {
            return new InstallerDownloadCompleteEventArgs() 
            {
                IsCancel = isCancel,
                IsFault = true,
                DownloadFilePath = null,
                Reason = reason
            };
        }
    }
    #endregion

    /// <summary>
    /// Helps to check, download and report the update of the installer.
    /// </summary>
    public class InstallerUpdateWrapper
    {
        #region Singleton
        private static InstallerUpdateWrapper c_Instance;

        /// <summary>
        /// Get a singletone instance of the wrapper.
        /// </summary>
        /// <returns></returns>
        public static InstallerUpdateWrapper GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new InstallerUpdateWrapper();
            }
            return c_Instance;
        }
        #endregion

        public delegate void InstallerDownloadCompletedHandler(object sender, InstallerDownloadCompleteEventArgs args);

        /// <summary>
        /// Event fires when update finish. (Including download complete, failed and download cancel)
        /// </summary>
        public event InstallerUpdateWrapper.InstallerDownloadCompletedHandler InstallerDownloadCompleted;

        /// <summary>
        /// Gets or sets the server url that stores the latest version of installer.
        /// </summary>
        public string UpdateServerLocation { get; set; }
        /// <summary>
        /// Gets or sets the upgrade code of the client(app).
        /// </summary>
        public Guid UpgradeCode { get; set; }
        /// <summary>
        /// Gets or sets the name of the product. [ PROJECTNAME ] in URC installer
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// Gets or set the name of the xml file which stores the update info.
        /// </summary>
        public string UpdateXmlName { get; set; }
        /// <summary>
        /// Gets format the updater shoud show a message when there is no update available on server .
        /// </summary>
        public bool NotifyWhenNoUpdateAvailable { get; set; }
        /// <summary>
        /// Gets or sets the level of client checking update 
        /// </summary>
        public int DeployLevel { get; set; }

        /// <summary>
        /// Gets or sets the options for trunring on the log or not. 
        /// </summary>
        public bool TurnOnLog { get; set; }

        /// <summary>
        /// Initialize the instance of the wapper.
        /// </summary>
        /// <param name="localDownloadFolder">
        /// Local folder which stores the downloaded installer.
        /// If is null or empty, the local folder is "Temp/SignApp_Update".
        /// </param>
        public InstallerUpdateWrapper(string localDownloadFolder= null)
        {
            NotifyWhenNoUpdateAvailable = true;
            DeployLevel = 0;
            TurnOnLog = true;

            Guid id = Guid.Empty;
            Guid.TryParse("40C2E126-F367-4525-8530-C3F27DA9057A", out id);
            UpgradeCode = id;

            _updater = Updater.GetInstance();
            _localDownloadFolder = localDownloadFolder;

            if (string.IsNullOrEmpty(_localDownloadFolder))
            {
                _localDownloadFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(),"SignApp_Update");
            }
            
            try
            {
                if (Directory.Exists(_localDownloadFolder))
                {
                    DirectoryInfo info = new DirectoryInfo(_localDownloadFolder);
                    FileInfo[] files = info.GetFiles();
                    foreach (FileInfo file in files)
                    {
                        file.Delete();
                    }
                }
                else
                {
                    Directory.CreateDirectory(_localDownloadFolder);
                }

                _logFilePath = System.IO.Path.Combine(_localDownloadFolder, string.Format("setup_log_{0}.log",DateTime.Now.ToString("yyyyMMddHHmmss")));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Start update process.
        /// This method will check the current version and compare with the latest version on the server.
        /// It gets the version tag from current client(app) and xml configuration file (throught UpdateXmlName member).
        /// The xml configuration file needs to put in the folder (UpdateServerLocation) of update server.
        /// If found a new version, A window will appears to notice the user.
        /// As long as the latest version is downloaded successfully or failed to download, 
        /// the event (InstallerDownloadCompleted) fires
        /// </summary>
        public void StartUpdate(string currentVersion=null)
        {
            if (string.IsNullOrEmpty(UpdateServerLocation))
            {
                return;
            }
            if (string.IsNullOrEmpty(UpdateXmlName))
            {
                return;
            }
            if (string.IsNullOrEmpty(ProductName))
            {
                return;
            }
            Log(
                "----Property----"
                + ",DeployLevel: " + DeployLevel
                + ",ProductName: " + ProductName
                + ",Xml: " + UpdateXmlName
                + ",Server: " + UpdateServerLocation
                + ",UpgradeCode: " + UpgradeCode);
            #region initialize necessary parameters

            string oldVer = string.Empty;

            if (_updater == null)
            {
                _updater = Updater.GetInstance();
            }

            if (_updater.IsBusy)
            {
                _notify_ui_on_update_check("Last update is still in progress");
                return;
            }
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                _notify_ui_on_update_check("The network is disconnected.");
                return;
            }
            if (string.IsNullOrEmpty(currentVersion))
            {
                oldVer = _get_local_install_version();//get current client version from the reg, if current verison is null or emptry, get version from exe file
                Log("Current Product Version (From installed app): " + oldVer);
                if (string.IsNullOrEmpty(oldVer))
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    var attributes = entryAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    oldVer = attributes.Length > 0 ? ((AssemblyFileVersionAttribute)attributes[0]).Version : new Version().ToString();
                    Log("Current Product Version (From current exe): " + oldVer);
                }
            }
            else
            {
                oldVer = currentVersion;
                Log("Current Product Version (From UI input): " + oldVer);
            }

            if (string.IsNullOrEmpty(oldVer))
            {
                _notify_ui_on_update_check("Could not get the current version to compare.");
                return;
            }
            #endregion

            var t = _updater.CheckUpdateAvailableAsync(UpdateServerLocation, UpdateXmlName, UpgradeCode, new Version(oldVer), false, DeployLevel);
            t.ContinueWith((lastTask) =>
            {
                if (lastTask.IsCompleted && !lastTask.IsFaulted)
                {
                    var result = lastTask.Result;
                    if (result != null)
                    {
                        if (result.IsUpdateAvailable)
                        {
                            Log("Update is available: ");
                            _downloadDialog = UI.DownloadDialog.Create(ProductName, result.NewVersion, result.NewFeature);
                            _downloadDialog.UserActionUpdated += _downloadDialog_UserActionUpdated;
                            _downloadDialog.Show();
                        }
                        else
                        {
                            _notify_ui_on_update_check(result.Reason);
                        }
                    }
                    else
                    {
                        _notify_ui_on_update_check("Unknown error. Update Task fails.");
                    }
                }
                else
                {
                    _notify_ui_on_update_check("Unknown error. Update Task fails.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void _notify_ui_on_update_check(string message)
        {
            Log(message);
            if (NotifyWhenNoUpdateAvailable)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        System.Windows.MessageBox.Show(message);
                    }),
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
            if (InstallerDownloadCompleted != null)
            {
                InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(false, message));
            }
        }

        private Updater _updater;
        private UI.DownloadDialog _downloadDialog;
        private string _localDownloadFolder;
        public static readonly string LOCAL_UPDATE_FILENAME = "update.msi";


    
        private void Log(params string[] values)
        {
            if (TurnOnLog && values != null)
            {
                try
                {
                    using (_logWriter = new StreamWriter(_logFilePath, true, Encoding.UTF8))
                    {
                        string text = string.Empty;
                        foreach (string item in values)
                        {
                            text += item + "\r\n";
                        }
                        _logWriter.WriteLine(_format_message(text));
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        #region Private Methods
        private string _get_local_install_version()
        {
            string value = string.Empty;
            RegistryKey uninstallKey = null;
            if (IntPtr.Size == 8)
            {
                uninstallKey = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", false);
            }
            else
            {
                uninstallKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", false);
            }

            if (uninstallKey != null)
            {
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        var dnObj = subKey.GetValue("DisplayName", null);
                        if (dnObj != null)
                        {
                            string dn = dnObj.ToString();
                            if (string.Compare(dn, ProductName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                Log("Matched ProductName: " + ProductName);
                                var dvObj = subKey.GetValue("DisplayVersion", null);
                                if (dvObj != null)
                                {
                                    value = dvObj.ToString();
                                    break;
                                }
                            }
                        }
                        subKey.Close();
                    }
                }
                uninstallKey.Close();
            }
            return value;
        }

        private void _downloadDialog_UserActionUpdated(object sender, UI.UserActionUpdateEventArgs doUpdateArgs)
        {
            Log("Action : " + doUpdateArgs.ActionType);
            switch (doUpdateArgs.ActionType)
            {
                //go to download
                case UI.UserActionUpdateEventArgs.UserAction.DoUpdate:
                    {
                        if (_updater != null)
                        {
                            _updater.UpdateProgressChanged -= updater_UpdateProgressChanged;
                            _updater.UpdateCompleted -= updater_UpdateCompleted;
                            _updater.UpdateProgressChanged += updater_UpdateProgressChanged;
                            _updater.UpdateCompleted += updater_UpdateCompleted;
                            _updater.DownloadAsync(_localDownloadFolder, LOCAL_UPDATE_FILENAME);
                        }
                    }
                    break;
                //exit
                case UI.UserActionUpdateEventArgs.UserAction.SkipUpdate:
                    {
                        if (InstallerDownloadCompleted != null)
                        {
                            InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, "User do not want to download the new version."));
                        }
                    }
                    break;
                //cancel
                case UI.UserActionUpdateEventArgs.UserAction.CancelUpdate:
                    {
                        if (_updater != null && _updater.IsBusy)
                        {
                            _updater.CancelDownload();
                        }
                        else
                        {
                            if (InstallerDownloadCompleted != null)
                            {
                                InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, "Download process is being cancelled..."));
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void updater_UpdateCompleted(object sender, UpdateCompleteEventArgs args)
        {
            Log("[Update complete] IsCancel: " + args.IsCancel + ", Download Path: " + args.DownloadFilePath + ", Reason: " + args.Reason);
            if (InstallerDownloadCompleted != null)
            {
                if (args.IsCancel)
                {
                    InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(true, args.Reason));
                }
                else
                {
                    _downloadDialog.Close();
                    if (string.IsNullOrEmpty(args.DownloadFilePath) || !File.Exists(args.DownloadFilePath))
                    {
                        InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(false, "Could not get the path of the download file"));
                    }
                    else
                    {
                        InstallerDownloadCompleted(this, InstallerDownloadCompleteEventArgs.CreateDownloadSuccessArgs(args.DownloadFilePath));
                    }
                }
            }
        }

        private void updater_UpdateProgressChanged(object sender, UpdateProgressChangedEventArgs args)
        {
            _downloadDialog.Percentage = args.Percentage;
        }

        private string _logFilePath;
        private TextWriter _logWriter;

        private string _format_message(string msg)
        {
            return string.Format("{0}    {1}", DateTime.Now.ToString(), msg);
        }

        #endregion
    }
}
