/*
 * A static hub that holds one instance of each application manager and starts and stops them in a
 * fixed order. The instances are captured in static fields when the class is first used, and each
 * property returns one of those fields. StartUp and ShutDown are guarded by a running flag and a
 * shared lock. A repeated call does nothing until the opposite call has run. Other code reaches
 * the managers through these properties; for example, the status dialog subscribes to
 * PlayerManager.
 */
using System;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;
using ZennoLix.Sign.Synchronizer;
using System.IO;
using ZennoLix.Localization;
using System.Globalization;
using System.Linq;

namespace ZenreVik
{
    public sealed class ManagerService
    {
        /// <summary>
        /// Serializes StartUp and ShutDown, while g_Running records which of the two ran last.
        /// </summary>
        private static object m_Lock = new Object();
        private static bool g_Running;
        public static Settings Settings
        {
            get { return ManagerService.g_Setting; }
        }

        public static TemplateProvider TemplateProvider
        {
            get { return ManagerService.g_TemplateProvider; }
        }

        public static TemplateManager TemplateManager
        {
            get { return ManagerService.g_TemplateManager; }
        }

        public static PlaylistManager PlaylistManager
        {
            get { return ManagerService.g_PlaylistManager; }
        }

        public static EditInfoManager EditInfoManager
        {
            get { return ManagerService.g_EditInfoManager; }
        }

        public static ViewManager ViewManager
        {
            get { return ManagerService.g_ViewManager; }
        }

        public static ResourcePool ResourcePool
        {
            get { return ManagerService.g_ResourcePool; }
        }

        public static PlayerGroupManager PlayerGroupManager
        {
            get { return ManagerService.g_PlayerGroupManager; }
        }

        public static LangManager LangManager
        {
            get { return ManagerService.g_LangManager; }
        }

        public static ZennoLix.Sign.Manager.Recent Recent
        {
            get { return ManagerService.g_Recent; }
        }

        public static ContentSynchronizer ContentSynchronizer
        {
            get { return ManagerService.g_ContentSynchronizer; }
        }

        public static SAWebServiceManager GoogleServiceManager
        {
            get { return ManagerService.g_GoogleServiceManager; }
        }

        public static PlayerManager PlayerManager
        {
            get { return ManagerService.g_PlayerManager; }
        }
        #region fields
        /// <summary>
        /// Static field initializers run in textual order when the type is first touched, so every
        /// instance exists before StartUp, though none has been started yet.
        /// </summary>
        static Settings g_Setting = Settings.GetInstance();
        static TemplateProvider g_TemplateProvider = TemplateProvider.GetInstance();
        static TemplateManager g_TemplateManager = TemplateManager.GetInstance();
        static PlaylistManager g_PlaylistManager = PlaylistManager.GetInstance();
        static EditInfoManager g_EditInfoManager = EditInfoManager.GetInstance();

        static ViewManager g_ViewManager = ViewManager.Instatnce;

        static ResourcePool g_ResourcePool = ResourcePool.GetInstance();

        static PlayerGroupManager g_PlayerGroupManager = PlayerGroupManager.GetInstance();

        static LangManager g_LangManager = LangManager.GetInstance();

        static Recent g_Recent = Recent.GetInstance();

        static ContentSynchronizer g_ContentSynchronizer = ContentSynchronizer.GetInstance();

        /// <summary>
        /// The field is typed as the base service manager but filled from the derived manager's
        /// singleton.
        /// </summary>
        static SAWebServiceManager g_GoogleServiceManager = SAGoogleServiceManager.GetInstance();
        static PlayerManager g_PlayerManager = PlayerManager.GetInstance();
        #endregion
        private ManagerService()
        {

        }

        public static void StartUp()
        {
            // A second StartUp without an intervening ShutDown returns at once.
            if (g_Running)
                return;

            lock (m_Lock)
            {
                g_Running = true;

                // Recent is started before ResourcePool and TemplateManager, which are both handed
                // it below.
                Recent.Startup(Path.Combine(Settings.DataDir, "recent"), Settings.MaxDevicefilesInXml);
                LangManager.Startup(Settings.ApplicationStartupPath);

                // Restores the last UI language, falling back to en-US when that culture is not
                // among the available ones.
                var culture = CultureInfo.CreateSpecificCulture(Settings.LastUserLanguage);
                if (!LangManager.AvailableCultures.Contains(culture))
                {
                    culture = CultureInfo.CreateSpecificCulture("en-US");
                }

                LangManager.Culture = culture;


                ResourcePool.StartUp(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, "resourcePool")
                    , Settings.MaxResourcePoolFiles, Recent);
                TemplateProvider.Startup();
                TemplateManager.Startup(Recent);
                ZennoLix.Sign.Model.FunctionFilter.FunFilterManager.Load();

                // A case-insensitive match on the product name selects the two-directory playlist
                // startup, which adds a folder under the user's local application data.
                if (String.Compare(Settings.ProductName, "ContentSmart", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    PlaylistManager.Startup(Settings.PlaylistDir, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Content Smart", "playlist"));
                }
                else
                {
                    PlaylistManager.Startup(Settings.PlaylistDir);
                }

                EditInfoManager.Startup();


                ViewManager.Startup();


                PlayerManager.Startup();

                // The service manager is not started here; it is only given the log path.
                g_GoogleServiceManager.InitLog(Settings.LogPath);
                PlayerGroupManager.Startup();
                ContentSynchronizer.StartUp();
                PresentationParser.Startup(Settings.SignLibDataDir);
            }
        }

        public static void ShutDown()
        {
            if (!g_Running)
                return;

            lock (m_Lock)
            {
                g_Running = false;

                // Settings are saved before any manager closes.
                Settings.Save();

                // The synchronizer, the group manager and the content managers close roughly in
                // reverse of their startup order. PresentationParser, PlayerManager and the
                // service manager close last, after Recent is saved.
                ContentSynchronizer.Close();
                PlayerGroupManager.Close();
                ViewManager.Close();

                EditInfoManager.Close();
                PlaylistManager.Close();
                TemplateManager.Close();
                TemplateProvider.Close();
                ResourcePool.Close();

                Recent.Save();
                PresentationParser.Close();

                PlayerManager.Close();

                GoogleServiceManager.Close();
            }
        }

        /// <summary>
        /// Forwards to the player manager's configuration without checking the running flag.
        /// </summary>
        internal static void Configure()
        {
            ManagerService.PlayerManager.Configuration();
        }
    }
}
