/*
 * Holds the application's settings as one lazily created shared instance, mixing fixed values
 * worked out at construction with user-changeable values that have defaults and are kept in a
 * "settings" file under the per-user data directory. Fixed values come from entry-assembly
 * attributes, a product profile read from an embedded XML resource, install and data paths, and
 * the limit constants below. Every property reads its string through GetValue by key and converts
 * it on each read to int, bool, Guid, Uri or ExportMode. The constructor's order matters: it loads
 * the product profile, registers the fixed and variable keys, points at the settings file, loads
 * it, and then creates the temp directory, which the finalizer deletes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;

using System.Linq;
using System.Collections.Generic;

using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Config;
using ZennoLix.Sign.Manager.Configuration;

namespace ZennoLix.Sign.Manager
{
    public sealed class Settings : SettingsBase
    {
        #region Light weight constant settings

        /// <summary>
        /// Serves both as the base that UpdateXmlFilePath combines with the product's update XML
        /// name to form the fixed deploy URL, and as the default value of the user-changeable
        /// update server URL.
        /// </summary>
        public static readonly string SERVER_URL = "http://updates.example/sites/default/files/sign";

        // 表示resource pool 和 device的檔案數量上限
        private const int MAX_DEVICE_FILES_IN_XML = 16 * 64;
        /// <summary>
        /// 16 * 256 = 4096, and the device limit above is 16 * 64 = 1024; like the other limits
        /// here, it is stored as a string fixed value and parsed back by its matching Max property.
        /// </summary>
        private const int MAX_RESOURCE_POOL_FILES = 16 * 256;

        // The max count of the playlist displays on DeviceView
        private const int MAX_PLAYLIST_COUNT = 50;

        // The max devices assigned count of the playlist
        private const int MAX_ASSIGNED_PLAYER_COUNT = 50;

        private const int MAX_SCHEDULE_COUNT = 50;

        private const int MAX_PRESENTATION_COUNT = 50;

        private const int MAX_GPIO_COUNT = 40;
        #endregion

        /// <summary>
        /// Starting with an empty delegate lets LastExportMode raise the event without a null
        /// check, even when nothing has subscribed.
        /// </summary>
        public event EventHandler ExportModeChanged = delegate { };

        // Singleton
        private static Lazy<Settings> c_Instance = new Lazy<Settings>(() => new Settings());

        #region Var settingds's key
        /// <summary>
        /// This key is registered with the variable settings, so UpdateServerURL can change it.
        /// </summary>
        private static readonly string STR_UPDATE_SERVER_URL = "UpdateServerURL";
        #endregion

        #region Fix settings's key
        // Product info
        private static readonly string STR_PRODUCT_NAME = "ProductName";
        private static readonly string STR_PRODUCT_VERSION = "ProductVersion";
        /// <summary>
        /// This key is registered through InitVarSettings with default "0", even though it sits
        /// among the fixed keys.
        /// </summary>
        private static readonly string STR_PRODUCT_DEPLOY_LEVEL = "ProductDeployLevel";
        private static readonly string STR_PRODUCT_DEPLOY_URL = "ProductDeployUrl";
        private static readonly string STR_PRODUCT_UPDATE_XML = "ProductUpdateXmlName";
        private static readonly string STR_PRODUCT_UPGRADE_CODE = "ProductUpgradeCode";

        // Directories
        private static readonly string STR_DIR_APPLICATION = "ApplicationDir";
        private static readonly string STR_DIR_SYS_TEMPLATE = "SysTemplate";
        private static readonly string STR_DIR_INTERNAL_CONTENT = "internalContent";
        private static readonly string STR_DIR_INTERNAL_IMAGES = "internalImages";
        private static readonly string STR_DIR_SIGNLIBDATA = "SignLibData";
        private static readonly string STR_DIR_APPDATA = "AppDataDir";
        private static readonly string STR_DIR_PLAYLIST = "PlaylistDir";
        private static readonly string STR_DIR_TEMP = "TempDir";
        private static readonly string STR_DIR_LOG = "LogDir";

        // Others
        private static readonly string STR_USER_LANGUAGE = "UserLanguage";
        private static readonly string STR_EXPORT_MODE = "ExportMode";

        private static readonly string STR_MAX_DEVICE_FILES_IN_XML = "MaxDevicefilesInXml";
        private static readonly string STR_MAX_RESOURCE_POOL_FILES = "MaxResourcePoolFiles";
        private static readonly string STR_MAX_PLAYLIST_COUNT = "MaxPlaylistCount";
        private static readonly string STR_MAX_ASSIGNED_PLAYER_COUNT = "MaxAssignedPlayerCount";

        private static readonly string STR_MAX_SCHEDULE_COUNT = "MaxScheduleCount";
        private static readonly string STR_MAX_PRESENTATION_COUNT = "MaxPresentationCount";

        private static readonly string STR_MAX_GPIO_COUNT = "MaxGPIOCount";

        private static readonly string STR_FIRST_STARTUP = "FirstStartUp";
        private static readonly string STR_LAST_BACKUP_LOCATION = "LastBackupLocation";
        #endregion

        /// <summary>
        /// This pool is built from the embedded XML first, because ProductProfileFactory needs it
        /// to build _product.
        /// </summary>
        private ZennoLix.Sign.Manager.Configuration.PlayerProfilePool _player_profile_pool;
        /// <summary>
        /// This must be set before InitFixSettings runs, because UpgradeCodeString,
        /// UpdateXmlFilePath and UpdateXmlFileName all read it while the fixed values are being
        /// built.
        /// </summary>
        private ZennoLix.Sign.Manager.Configuration.IProductProfile _product;

        /// <summary>
        /// Lazy&lt;T&gt; runs the private constructor only on the first call, so all callers share
        /// one instance and its loaded settings.
        /// </summary>
        public static Settings GetInstance() { return c_Instance.Value; }

        public string ProductName { get { return GetValue(STR_PRODUCT_NAME); } }
        public string Version { get { return GetValue(STR_PRODUCT_VERSION); } }
        /// <summary>
        /// Parses the stored string on every read, so a value that is not a GUID throws
        /// FormatException here.
        /// </summary>
        public Guid UpgradeCode { get { return new Guid(GetValue(STR_PRODUCT_UPGRADE_CODE)); } }

        // Directory
        public string ApplicationStartupPath { get { return GetValue(STR_DIR_APPLICATION); } }
        public string SysTemplateDir { get { return GetValue(STR_DIR_SYS_TEMPLATE); } }
        public string InternalContentDir { get { return GetValue(STR_DIR_INTERNAL_CONTENT); } }
        public string InternalImagesDir { get { return GetValue(STR_DIR_INTERNAL_IMAGES); } }
        public string SignLibDataDir { get { return GetValue(STR_DIR_SIGNLIBDATA); } }
        public string DataDir { get { return GetValue(STR_DIR_APPDATA); } }
        public string PlaylistDir { get { return GetValue(STR_DIR_PLAYLIST); } }
        public string TmpPath { get { return GetValue(STR_DIR_TEMP); } }
        public string LogPath { get { return GetValue(STR_DIR_LOG); } }

        /// <summary>
        /// int.Parse runs on every read; a stored value that is not an integer throws
        /// FormatException instead of falling back to the constant.
        /// </summary>
        public int MaxDevicefilesInXml { get { return int.Parse(GetValue(STR_MAX_DEVICE_FILES_IN_XML)); } }
        public int MaxResourcePoolFiles { get { return int.Parse(GetValue(STR_MAX_RESOURCE_POOL_FILES)); } }
        public int MaxAssignedPlayerCount { get { return int.Parse(GetValue(STR_MAX_ASSIGNED_PLAYER_COUNT)); } }
        public int MaxPlaylistCount { get { return int.Parse(GetValue(STR_MAX_PLAYLIST_COUNT)); } }

        public int MaxScheduleCount { get { return int.Parse(GetValue(STR_MAX_SCHEDULE_COUNT)); } }
        public int MaxPresentationCount { get { return int.Parse(GetValue(STR_MAX_PRESENTATION_COUNT)); } }

        public int MaxGPIOCount { get { return int.Parse(GetValue(STR_MAX_GPIO_COUNT)); } }

        // URL
        public Uri DeployUrl { get { return new Uri(GetValue(STR_PRODUCT_DEPLOY_URL)); } }

        /// <summary>
        /// This returns the fixed copy registered at construction, not the product profile's
        /// current value.
        /// </summary>
        public string UpdateXmlName { get { return GetValue(STR_PRODUCT_UPDATE_XML); } }

        // The unique machine ID
        public string MachineId { get { return Panda.MachineId.GetInstance().Id; } }

        // The filter for the template
        public string TemplateFilterKey { get { return _product.TemplateFilterKey; } }

        /// <summary>
        /// The name of the update xml file.
        /// </summary>
        private string UpdateXmlFileName { get { return _product.UpdateXMLFileName; } }

        /// <summary>
        /// The path of the update xml file.
        /// </summary>
        private string UpdateXmlFilePath { get { return Path.Combine(SERVER_URL, _product.UpdateXMLFileName); } }

        /// <summary>
        /// The upgrade code for the purchased app
        /// </summary>
        private string UpgradeCodeString { get { return _product.UpgradeCode.ToString(); } }

        /// <summary>
        /// 取得所有的Player Profiles
        /// </summary>
        public List<ZennoLix.Panda.Configuration.Profile> PlayerProfiles
        {
            // Builds a new list on each call by taking the inner Profile of every player profile
            // in the product profile, so changes to the list do not reach the product.
            get { return _product.PlayerProfiles.Select(p => p.PlayerProfile.Profile).ToList(); }
        }

        // User's last choice of language
        public string LastUserLanguage {
            get
            {
                // The default is the current culture's name when first registered, for example
                // "en-US", unless the settings file stored another value.
                return GetValue(STR_USER_LANGUAGE);
            }
            set
            {
                // The value is written through SetValue, and it only reaches disk when Save is
                // called.
                SetValue(STR_USER_LANGUAGE, value);
            }
        }

        // Is this our first start up
        public bool FirstStartUp {
            get
            {
                bool ret;
                // If TryParse fails, ret is false, so a missing or garbled value reads as
                // not-first-startup; the default registered in the constructor is "True".
                bool.TryParse(GetValue(STR_FIRST_STARTUP), out ret);
                return ret;
            }
            set
            {
                SetValue(STR_FIRST_STARTUP, value.ToString());
            }
        }

        // backup and restore path
        public string LastBackupLocation
        {
            get { return GetValue(STR_LAST_BACKUP_LOCATION); }
            set { SetValue(STR_LAST_BACKUP_LOCATION, value); }
        }

        // update server URL
        public string UpdateServerURL
        {
            // The default is SERVER_URL until a stored value replaces it.
            get { return GetValue(STR_UPDATE_SERVER_URL); }
            set { SetValue(STR_UPDATE_SERVER_URL, value); } 
        }

        public ExportMode LastExportMode {
            get
            {
                string v = GetValue(STR_EXPORT_MODE);

                ExportMode enumValue = ExportMode.NETWORK;
                try
                {
                    // Matches case-insensitively, so "usb" or "USB" both parse to ExportMode.USB.
                    enumValue = (ExportMode)Enum.Parse(typeof(ExportMode), v, true);
                }
                catch
                {
                    // Any parse failure, including a null or unknown name, reads as NETWORK, while
                    // the default registered in the constructor is USB.
                    enumValue = ExportMode.NETWORK;
                }

                return enumValue;
            }
            set
            {
                // Comparing against the parsed current value means setting the same mode again
                // neither writes nor raises ExportModeChanged.
                if (value != LastExportMode)
                {
                    string v = value.ToString();
                    SetValue(STR_EXPORT_MODE, v);

                    // The event is raised only after the new value has been stored, so handlers
                    // that read LastExportMode see the new mode.
                    ExportModeChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The value specifies whether to display the SoldaFen Free Plan button.
        ///     0 ... display
        ///     1 ... not display
        /// </summary>
        public int DeployLevel
        {
            get
            {
                int v = 0;
                // When TryParse fails, v becomes 0, so an unreadable value acts like the
                // registered default "0".
                int.TryParse(GetValue(STR_PRODUCT_DEPLOY_LEVEL), out v);

                return v;
            }
        }

        /// <summary>
        /// This is a plain auto-property that never goes through SetValue, so it lives only in
        /// memory and is not saved.
        /// </summary>
        public String SelectProtocolID{get;set;}

        private Settings()
        {
            const string DEFAULT_PRODUCT_NAME = "SignApps Express";
            const string DEFAULT_PRODUCT_VERSION = "0.1.0";

            // Product name and version come from the entry assembly's title and file-version
            // attributes; if an attribute is absent, the defaults above are used.
            var context = Assembly.GetEntryAssembly();
            var attProductName = context.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            var attProductVersion = context.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

            var productName = attProductName.Count() > 0 ? ((AssemblyTitleAttribute)attProductName.First()).Title : DEFAULT_PRODUCT_NAME;
            var productVersion = attProductVersion.Count() > 0 ? ((AssemblyFileVersionAttribute)attProductVersion.First()).Version : DEFAULT_PRODUCT_VERSION;

            // 使用XML來建立Configuration
            using (var xmlStream = context.GetManifestResourceStream("ZenreVik.SignConfig.xml"))
            {
                // Both calls read from the same manifest resource stream, which is disposed after
                // the second call.
                _player_profile_pool = PlayerProfilePool.GetProfilePool(xmlStream);
                _product = ProductProfileFactory.GetProfile(xmlStream, productName, _player_profile_pool);
            }

            // The per-user data root is LocalApplicationData joined with the product name; the
            // playlist, Tmp and Log folders are placed under it below.
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);

            #region Load Setting FixValues

            // The arguments alternate key then value; the install-relative folders hang off
            // Application.StartupPath, and the limits are turned into strings with "" + constant.
            InitFixSettings(
                STR_PRODUCT_NAME, productName,
                STR_PRODUCT_VERSION, productVersion,
                STR_PRODUCT_UPGRADE_CODE, UpgradeCodeString,

                STR_DIR_APPLICATION, Application.StartupPath,
                STR_DIR_SYS_TEMPLATE, Path.Combine(Application.StartupPath, "Templates"),
                STR_DIR_INTERNAL_CONTENT, Path.Combine(Application.StartupPath, "AppData", "content"),
                STR_DIR_INTERNAL_IMAGES, Path.Combine(Application.StartupPath, "AppData", "images"),
                STR_DIR_SIGNLIBDATA, Path.Combine(Application.StartupPath, "SignLibData"),
                STR_DIR_APPDATA, dataDir,
                STR_DIR_PLAYLIST, Path.Combine(dataDir, "playlist"),
                STR_DIR_TEMP, Path.Combine(dataDir, "Tmp"),
                STR_DIR_LOG, Path.Combine(dataDir, "Log"),
                
                STR_MAX_DEVICE_FILES_IN_XML, "" + MAX_DEVICE_FILES_IN_XML,
                STR_MAX_RESOURCE_POOL_FILES, "" + MAX_RESOURCE_POOL_FILES,

                STR_PRODUCT_DEPLOY_URL, UpdateXmlFilePath,
                STR_PRODUCT_UPDATE_XML, UpdateXmlFileName,

                STR_MAX_ASSIGNED_PLAYER_COUNT, "" + MAX_ASSIGNED_PLAYER_COUNT,
                STR_MAX_PLAYLIST_COUNT, "" + MAX_PLAYLIST_COUNT,
              
                STR_MAX_SCHEDULE_COUNT, "" + MAX_SCHEDULE_COUNT,
                STR_MAX_PRESENTATION_COUNT, "" + MAX_PRESENTATION_COUNT,
                STR_MAX_GPIO_COUNT, "" + MAX_GPIO_COUNT
                );
            #endregion

            #region Load Setting VarValues

            // These are the defaults for the user-changeable keys, which a value loaded from the
            // settings file can replace.
            InitVarSettings(
                STR_USER_LANGUAGE, CultureInfo.CurrentCulture.Name,
                STR_EXPORT_MODE, ExportMode.USB.ToString(),
                STR_PRODUCT_DEPLOY_LEVEL, "0",
                STR_FIRST_STARTUP, true.ToString(),
                STR_LAST_BACKUP_LOCATION, Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                STR_UPDATE_SERVER_URL, SERVER_URL
            );
            #endregion

            // DataDir is read back through GetValue, so this call only works after InitFixSettings
            // has registered the AppDataDir key.
            SetVarSettingsFile(Path.Combine(DataDir, "settings"));

            // 讀取使用者設定
            Load(productName);

            // 建立使用的目錄
            if (!Directory.Exists(TmpPath))
            {
                // The temp folder is created only after loading, so the path is the one held in
                // the loaded settings.
                Directory.CreateDirectory(TmpPath);
            }
        }

        ~Settings()
        {
            // The finalizer removes the whole temp folder when the singleton is collected, so
            // files there do not outlive the process.
            if (Directory.Exists(TmpPath))
            {
                DirectoryIO.Delete(TmpPath);
            }
        }

        /// <summary>
        /// 儲存使用者各項設定
        /// </summary>
        public void Save()
        {
            // This writes the current settings through the base class; changes made with SetValue
            // are only in memory until this is called.
            base.Save();
        }
    }
}
