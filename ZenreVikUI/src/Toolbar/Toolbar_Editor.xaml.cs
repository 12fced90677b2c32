/*
 * Provides the editor toolbar as a WPF user control that is its own binding source, exposing the
 * shared GoToPage, Export and Discard commands plus computed values: the save-mode label, the save
 * icon, the schedule-button flag and a ContentStatus. The computed properties read ManagerService
 * state on every get and store nothing, so the manager event handlers only raise PropertyChanged
 * with the matching name to make bindings read again. UserControl_Loaded attaches four manager
 * handlers and creates a ContentStatus for the current playlist's GUID. UserControl_Unloaded
 * detaches the same handlers and disposes that status, so the two calls must stay paired.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;

namespace ZenreVik.UI.Toolbar
{
    /// <summary>
    /// Toolbar_Editor.xaml 的互動邏輯
    /// </summary>
    public partial class Toolbar_Editor : System.Windows.Controls.UserControl, IToolbar, INotifyPropertyChanged
    {
        public Toolbar_Editor()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }
        #region IToolbar 成員

        /// <summary>
        /// The save-mode label is the only value here built from language text, so it is the only
        /// one refreshed when the culture changes.
        /// </summary>
        void IToolbar.CultureChanged()
        {
            OnPropertyChanged("SaveModeDisplayString");
        }

        /// <summary>
        /// Holds a value only; assigning it raises no PropertyChanged, so bindings keep showing
        /// what they first read.
        /// </summary>
        public string Information
        {
            get;
            set;
        }
        #endregion

        #region INotifyPropertyChanged 成員

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match a property name exactly, or the binding that depends on it is
        /// not refreshed; when there are no subscribers nothing is raised.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        /// <summary>
        /// UserControl Events
        /// </summary>
        private ZenreVik.UI.Utility.Adapter.ContentStatus _contentSyncStatus = null;
        /// <summary>
        /// Each handler attached here is removed in UserControl_Unloaded. The two notifications
        /// afterwards make bindings re-read values that may have changed while the control was not
        /// loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.GoogleServiceManager.SAServiceStatusChanged += new SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleServiceManager_SAServiceStatusChanged);
            ManagerService.Settings.ExportModeChanged += new EventHandler(Settings_ExportModeChanged);
            ManagerService.ViewManager.CurrentPageChanged += new EventHandler(ViewManager_CurrentPageChanged);
            ManagerService.PlayerGroupManager.PlayerGroupChanged += new PlayerGroupManager.PlayerGroupChangeEventHandler(PlayerGroupManager_PlayerGroupChanged);
            // Going through the property disposes any ContentStatus left from an earlier load
            // before the new one for the current playlist is stored.
            SyncStatus = new UI.Utility.Adapter.ContentStatus(ManagerService.EditInfoManager.CurrentPlaylist.GUID);
            OnPropertyChanged("SaveIconPath");
            OnPropertyChanged("IsShowBtnSchedule");
        }

        /// <summary>
        /// Changes to player groups can change which WAN players the playlist uses, so SaveIconPath
        /// is recomputed.
        /// </summary>
        private void PlayerGroupManager_PlayerGroupChanged(object sender, PlayerGroupChangeEventArgs args)
        {
            OnPropertyChanged("SaveIconPath");
        }

        /// <summary>
        /// The Google service's enabled and connected flags feed SaveIconPath, so a status change
        /// refreshes the icon.
        /// </summary>
        void GoogleServiceManager_SAServiceStatusChanged(object sender, SAServiceStatusChangedEventArgs args)
        {
            OnPropertyChanged("SaveIconPath");
        }

        /// <summary>
        /// Only the schedule-button flag depends on the current page.
        /// </summary>
        private void ViewManager_CurrentPageChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsShowBtnSchedule");
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate built from the same method and target compares equal to the one added
            // in Loaded, so these lines remove the handlers that were attached there.
            ManagerService.GoogleServiceManager.SAServiceStatusChanged -= new SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleServiceManager_SAServiceStatusChanged);
            ManagerService.Settings.ExportModeChanged -= new EventHandler(Settings_ExportModeChanged);
            ManagerService.ViewManager.CurrentPageChanged -= new EventHandler(ViewManager_CurrentPageChanged);
            ManagerService.PlayerGroupManager.PlayerGroupChanged -= new PlayerGroupManager.PlayerGroupChangeEventHandler(PlayerGroupManager_PlayerGroupChanged);
            // Setting null through the property disposes the ContentStatus this control created.
            SyncStatus = null;
        }

        /// <summary>
        /// The export mode drives both the icon choice and the label, so both are re-read.
        /// </summary>
        private void Settings_ExportModeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("SaveIconPath");
            OnPropertyChanged("SaveModeDisplayString");
        }

        public string SaveModeDisplayString
        {
            get
            {
                // Modes other than USB and NETWORK give an empty string. Otherwise the text is
                // prefixed and lowercased with the current culture, e.g. "Sync" becomes "& sync".
                string save_name = string.Empty;
                switch (ManagerService.Settings.LastExportMode)
                {
                    case ExportMode.USB:
                        {
                            save_name = ManagerService.LangManager.Text("Button.ExportToUSB");
                        } break;
                    case ExportMode.NETWORK:
                        {
                            save_name = ManagerService.LangManager.Text("Button.Sync");
                        } break;
                }

                if (save_name != string.Empty)
                {
                    return "& " + save_name.ToLower();
                }
                else
                {
                    return save_name;
                }
            }
        }
        /// <summary>
        /// Showed on UI
        /// </summary>
        public ICommand GoPageCommand
        {
            get
            {
                return Commands.GoToPage;
            }
        }
        /// <summary>
        /// These command properties only hand the shared Commands objects to XAML bindings; how the
        /// commands run lies in Commands, not in this control.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return Commands.Export;
            }
        }
        public ICommand DiscardCommand
        {
            get
            {
                return Commands.Discard;
            }
        }
        /// <summary>
        /// False only while the current page is PAGE_SCHEDULE and true on every other page;
        /// ViewManager_CurrentPageChanged refreshes it.
        /// </summary>
        public bool IsShowBtnSchedule
        {
            get
            {
                return ManagerService.ViewManager.CurrentPage == enumPage.PAGE_SCHEDULE ? false : true;
            }
        }
        /// <summary>
        /// This control owns the ContentStatus it holds: the setter disposes the previous instance
        /// before it stores the new one and notifies bindings.
        /// </summary>
        public ZenreVik.UI.Utility.Adapter.ContentStatus SyncStatus
        {
            get
            {
                return _contentSyncStatus;
            }
            private set
            {
                if (_contentSyncStatus != null)
                {
                    _contentSyncStatus.Dispose();
                    _contentSyncStatus = null;
                }
                _contentSyncStatus = value;
                OnPropertyChanged("SyncStatus");
            }
        }
        public string SaveIconPath
        {
            get
            {
                // The Drive icon shows only in NETWORK mode, and then only when the Google service is
                // both enabled and connected, or when any player assigned to the current playlist
                // is a WAN player. Every other case, including an exception while checking, falls back
                // to the plain save icon.
                if (ExportMode.NETWORK == ManagerService.Settings.LastExportMode)
                {
                    try
                    {
                        if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled
                            && ManagerService.GoogleServiceManager.ServiceStatus.IsConnect)
                        { //Google Service is available
                            return "pack://application:,,,/AppData/images/icon_GoogleDrive-128.png";
                        }
                        // Keeps only the players whose ID appears in the current playlist's
                        // PlayersID. For example, with IDs {A, B}, player A on LAN and player B on
                        // WAN, the loop reaches B and returns the Drive icon. If the list is
                        // empty, the method falls through to the save icon.
                        var playerstatus_list = (from x in ManagerService.PlayerManager.Players
                                                 where ManagerService.EditInfoManager.CurrentPlaylist.PlayersID.Contains(x.ID)
                                                 select x).ToList();
                        foreach (var player in playerstatus_list)
                        {
                            if (PlayerCategory.WAN == player.Category)
                            {
                                return "pack://application:,,,/AppData/images/icon_GoogleDrive-128.png";
                            }
                        }
                    }
                    catch { }
                }
                return "pack://application:,,,/AppData/images/icon_save.png";
            }
        }
        #region btnSaveMode_Click
        /// <summary>
        /// PlacementTarget and Placement are set before IsOpen, so a left click opens the button's
        /// context menu directly below the button.
        /// </summary>
        private void btnSaveMode_Click(object sender, RoutedEventArgs e)
        {
            btnSaveMode.ContextMenu.PlacementTarget = btnSaveMode;
            btnSaveMode.ContextMenu.Placement = PlacementMode.Bottom;
            btnSaveMode.ContextMenu.IsOpen = true;
        }

        #endregion

    }
}
