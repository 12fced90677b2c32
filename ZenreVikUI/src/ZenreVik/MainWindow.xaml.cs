/*
 * Hosts the application's current page and toolbar and routes every application command, first to
 * the active page and then to its own defaults. Navigation goes through _excute_go_to_page, which
 * sets ViewManager.CurrentPage; the window listens to ViewManager.CurrentPageChanged and assigns
 * CurrentPageViewModel from it, and that setter picks the toolbar and refreshes the title. Export
 * runs on a BackgroundWorker. DoWork validates the current playlist and produces a snapshot, and
 * the completion handler closes the progress dialog and then syncs over the network, uploads to
 * the server or writes to USB. While the view manager waits on a modal control, the window
 * disables every control outside that control's ancestor chain and records them in
 * _controls_disabled so it can re-enable them later. Shared state lives mostly in the
 * ManagerService singletons, plus the fields _prevPage, m_ProgressBarDialog and
 * _firmwareUpgradeFile.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;


using ZennoLix.Panda.Controls;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;

using HelperAdapter = ZenreVik.UI.Utility.Adapter;
using ZenreVik.UI;
using ZenreVik.UI.Page;
using ZenreVik.UI.Toolbar;

using SAService =  ZennoLix.Weblib.SAWebServiceManager;
using SAServiceStatusChangedEventArgs = ZennoLix.Weblib.SAServiceStatusChangedEventArgs;
using MessageBoxResult = System.Windows.MessageBoxResult;
using ExportMode = ZennoLix.Sign.Manager.ExportMode;

namespace ZenreVik
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window , INotifyPropertyChanged
    {
        #region ========== [static] ==========
        /// <summary>
        /// Set by the constructor to the most recently constructed window, so Instance returns null
        /// until a MainWindow exists.
        /// </summary>
        static MainWindow g_Instance;
        public static MainWindow Instance
        {
            get { return g_Instance; }
        }
        #endregion


        #region ========== WndProc ==========

        /// <summary>
        /// Retrieves information about the specified window. The function also retrieves the 32-bit (DWORD) value at the specified offset into the extra window memory.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Changes an attribute of the specified window. The function also sets the 32-bit (LONG) value at the specified offset into the extra window memory.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nIndex"></param>
        /// <param name="dwNewLong"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        /// <summary>
        /// Win32 index of the window style value, used by both GetWindowLong and SetWindowLong in
        /// _set_system_menu_enable.
        /// </summary>
        const int GWL_STYLE = -16;

        /// <summary>
        /// Win32 style bit that gives the window its caption system menu. _set_system_menu_enable
        /// sets or clears only this bit.
        /// </summary>
        const uint WS_SYSMENU = 0x80000;


      
        #endregion

        #region ========= Member variables =========

        /// <summary>
        /// Filled once in the constructor with four pages. Every lookup uses
        /// ViewManager.CurrentPage as the key, so a page value without an entry here throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<enumPage, IPage> _dicPages = new Dictionary<enumPage, IPage>();

        /// <summary>
        /// A single worker serves every export; CanExcute reports Export as unavailable while it is
        /// busy, so two exports never overlap.
        /// </summary>
        BackgroundWorker bgw_export = new BackgroundWorker();
        
        
        /// <summary>
        /// Enabled in OnSourceInitialized and fed every window message through WndProc.
        /// </summary>
        ZenreVik.Utility.FileDialogExtender _extender = new ZenreVik.Utility.FileDialogExtender();  

        /// <summary>
        /// Firmware file per player, recorded when an upgrade starts from the menu, so that
        /// RetryExport in Upgrade mode can rerun the upgrade with the same file. A later upgrade
        /// overwrites the player's entry.
        /// </summary>
        Dictionary<Guid, Uri> _firmwareUpgradeFile = new Dictionary<Guid, Uri>();


        /// <summary>
        /// A WinForms timer raises Tick on the UI thread. It is started only on first start-up, to
        /// run one silent update check.
        /// </summary>
        System.Windows.Forms.Timer _autoUpdateCheckTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Holds the last progress dialog created. Showing closes the previous one first, and
        /// hiding closes it but does not clear the field.
        /// </summary>
        private ProgressDialog m_ProgressBarDialog;

        /// <summary>
        /// The page that GoToPrevPage returns to. _viewManager_CurrentPageChanged resets it to
        /// PAGE_MAIN on every page change and sets it to the outgoing page only when the new page
        /// is the template selector.
        /// </summary>
        enumPage _prevPage = enumPage.PAGE_MAIN;


        #endregion

        #region ========== Public properties ==========

        /// <summary>
        /// Bound from XAML through DataContext = this. The setter does nothing when the same page
        /// object is assigned again.
        /// </summary>
        public IPage CurrentPageViewModel
        {
            get
            {
                return _currentPageViewModel;
            }
            private set
            {
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;

                    // The toolbar follows the page: System for main, Editor for editor and
                    // schedule, PrevNext otherwise. On PrevNext the caption comes from the add
                    // mode; Interactivity leaves it unchanged.
                    if (_currentPageViewModel is Page_Main)
                    {
                        // FirstOrDefault returns null if no toolbar of this type is present, so
                        // the constructor must fill Toolbars before the first page assignment.
                        CurrentToolbar = Toolbars.OfType<Toolbar_System>().FirstOrDefault();
                    }
                    else if (_currentPageViewModel is Page_TemplateEditor || _currentPageViewModel is Page_Schedule)
                    {
                        CurrentToolbar = Toolbars.OfType<Toolbar_Editor>().FirstOrDefault();
                    }
                    else
                    {
                        CurrentToolbar = Toolbars.OfType<Toolbar_PrevNext>().FirstOrDefault();

                        // In Playlist mode the caption is the function filter title of the pending
                        // creation parameter. If AddParam is not a PlaylistCreationParameter, the
                        // caption keeps its previous value.
                        if (EnumAddMode.Playlist == ManagerService.EditInfoManager.AddMode)
                        {
                            PlaylistCreationParameter parameter = ManagerService.EditInfoManager.AddParam as PlaylistCreationParameter;

                            if (parameter != null)
                            {
                                CurrentToolbar.Information = parameter.FuncFilter.FuncFilterTitle;
                            }
                        }
                        else if (EnumAddMode.Slide == ManagerService.EditInfoManager.AddMode)
                        {
                            // In Slide mode the caption follows the loaded playlist's filter,
                            // falling back to the NoFuncFilter title when no playlist is loaded.
                            Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;

                            if (playlist != null)
                            {
                                CurrentToolbar.Information = playlist.FuncFilter.FuncFilterTitle;
                            }
                            else
                            {
                                CurrentToolbar.Information = PlaylistFuncFilter.NoFuncFilter.FuncFilterTitle;
                            }
                        }
                    }

                    OnPropertyChanged("CurrentPageViewModel");
                    // _updateTitle reads ViewManager.CurrentPage rather than this property, so the
                    // title follows the view manager's page.
                    this._updateTitle();
                }
            }
        }
        private IPage _currentPageViewModel;

        /// <summary>
        /// Raises PropertyChanged only when a different toolbar object is assigned.
        /// </summary>
        public IToolbar CurrentToolbar
        {
            get 
            { 
                return _currentToolbar; 
            }
            private set
            {
                if (_currentToolbar != value)
                {
                    _currentToolbar = value;

                    OnPropertyChanged("CurrentToolbar");
                }
            }
        }
        private IToolbar _currentToolbar;

        /// <summary>
        /// Created lazily on first access. The constructor adds one System, one PrevNext and one
        /// Editor toolbar, and the page setter looks them up by type.
        /// </summary>
        public List<IToolbar> Toolbars
        {
            get
            {
                if (_toolbars == null)
                {
                    _toolbars = new List<IToolbar>();           
                }
                
                return _toolbars;
            }
        }
        private List<IToolbar> _toolbars;

        #endregion

        public MainWindow()
        {
            // Published before any other setup so that code run during construction can already
            // reach MainWindow.Instance.
            g_Instance = this;
 
            
            // The automatic update check runs only on the first start-up.
            if (ManagerService.Settings.FirstStartUp)
            {
                // 10 * 1000 ms gives a 10-second delay after construction.
                _autoUpdateCheckTimer.Interval = 10 * 1000;
                _autoUpdateCheckTimer.Tick +=
                    delegate
                    {
                        // The timer is stopped and disposed in its first Tick, so it fires exactly
                        // once.
                        _autoUpdateCheckTimer.Stop();
                        _autoUpdateCheckTimer.Dispose();

                        // The flag is cleared before the check starts, so the next launch skips
                        // the delayed check whatever the check's outcome.
                        ManagerService.Settings.FirstStartUp = false;
                        _software_update_check(notifyWhenNoUpdateAvailable: false);
                    };

                _autoUpdateCheckTimer.Start();
            }


            #region ========== Setting Page ==========

            // Each page is created once and reused for the window's lifetime, so the pages keep
            // their own state between visits.
            _dicPages[enumPage.PAGE_MAIN] = new Page_Main();
            _dicPages[enumPage.PAGE_PRESENTATION_EDITOR] = new Page_TemplateEditor();
            _dicPages[enumPage.PAGE_TEMPLATE_SELECT] = new Page_TemplateSelector();
            _dicPages[enumPage.PAGE_SCHEDULE] = new Page_Schedule();

            #endregion

            #region ========== Setting Toolbar ==========            

            // The System toolbar starts collapsed. Its visibility is not changed elsewhere in this
            // class.
            Toolbars.Add(new Toolbar_System() { Visibility = Visibility.Collapsed });
            Toolbars.Add(new Toolbar_PrevNext());
            Toolbars.Add(new Toolbar_Editor());

            #endregion
 
            // Must come after the toolbars are added, because the setter searches Toolbars. It
            // runs before InitializeComponent, so the title is set before the XAML loads.
            CurrentPageViewModel = _dicPages[ManagerService.ViewManager.CurrentPage];

            this.InitializeComponent();

            
            // Attaches the DoWork and completion handlers once for the window's lifetime.
            this.init_Bgw_export();
            // Lets the XAML bind to CurrentPageViewModel, CurrentToolbar and Toolbars on this
            // window.
            this.DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HwndSource for this window exists only from this point on, so the message hook
            // and the dialog extender are set up here rather than in the constructor.
            base.OnSourceInitialized(e);

            // Enable Open File dialog extender
            _extender.Enabled = true;
            _extender.DialogViewType = ZenreVik.Utility.FileDialogExtender.DialogViewTypes.Large_Icons;
            // The cast to HwndSource gives the hook target that receives the raw Win32 messages of
            // this window.
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            // call AddHook
            source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Handle the messages
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Wraps the raw message as a WinForms Message because the extender's WndProc takes
            // that type. Returning IntPtr.Zero leaves handled as the extender set it.
            System.Windows.Forms.Message message = System.Windows.Forms.Message.Create(hwnd, msg, wParam, lParam);
            // Handle Open File dialog messages
            _extender.WndProc(ref message, ref handled);

            return IntPtr.Zero;
        }

        #region ========== Private methods ==========

        /// <summary>
        /// The show path blocks: ShowDialog does not return until the dialog is closed, which the
        /// export completion handler or a ShowHideProgressBar(false) command does.
        /// </summary>
        private void _show_hide_ProgressBarDialog(bool bShow, Int32 downCountSeconds = 0)
        {
            if (bShow)
            {
                // Closes any earlier dialog before creating a new one, so at most one progress
                // dialog is open.
                if (null != m_ProgressBarDialog)
                {
                    m_ProgressBarDialog.Close();
                }

                m_ProgressBarDialog = ProgressDialog.Create(this, string.Empty, downCountSeconds);

                // The dialog has an indeterminate bar and no cancel button, so the user cannot end
                // the wait. Only the code path that shows it can close it.
                m_ProgressBarDialog.IsProgressBarIndeterminate = true;
                m_ProgressBarDialog.CancalButtonVisibility = false;
                m_ProgressBarDialog.ShowDialog();
            }
            else
            {
                if (null != m_ProgressBarDialog)
                {
                    m_ProgressBarDialog.Close();
                }
            }
        }


        /// <summary>
        /// Window load event handle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Init service, event listener ... etc</remarks>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached here rather than in the constructor, so they fire only once
            // the named XAML elements they touch (mnuLang, mnuGoogleService, pnlGoogleDriveIcon)
            // exist.
            ManagerService.ContentSynchronizer.ProcessWarning += new EventHandler<WarningEventArgs>(_syncManager_ProcessWarning);

            ManagerService.LangManager.CultureChanged += new EventHandler(_langManager_CultureChanged);

            ManagerService.PlaylistManager.StatusChanged += new EventHandler<PlaylistChangedEventArgs>(_playlistManager_StatusChanged);

         
            ManagerService.ViewManager.IsWaitingModalControlChanged += new EventHandler(_viewManager_IsWaitingModalControlChanged);
            ManagerService.ViewManager.CurrentPageChanged += new EventHandler(_viewManager_CurrentPageChanged);
          
            ManagerService.GoogleServiceManager.SAServiceStatusChanged += new SAService.SAServiceStatusChangedEventHandler(GoogleDriveManager_LoginStatusChanged);
            // Sets the service icon, account text and menu entries once for the current state.
            // Later changes arrive through SAServiceStatusChanged.
            _update_google_service_control();
            _initMenuItem();
            
        }


        private void GoogleDriveManager_LoginStatusChanged(object sender, SAServiceStatusChangedEventArgs e)
        {
            // BeginInvoke posts the update to the window's dispatcher without waiting, so the
            // status event may be raised from any thread.
            this.Dispatcher.BeginInvoke((Action)( 
                () => 
                {
                    _update_google_service_control();
                }));
        }


        /// <summary>
        /// Synchronizer process warning event handler
        /// </summary>
        private void _syncManager_ProcessWarning(object sender, WarningEventArgs e)
        {
            // Posts the dialog to the UI thread and then blocks the raising thread until the
            // dialog has run. The raiser then sees the Cancel value that
            // _show_synchronizer_warning_message wrote into the same args object.
            var wait_job = this.Dispatcher.BeginInvoke(new Func<WarningEventArgs, bool>(_show_synchronizer_warning_message), e);

            // Wait() returns the operation status, and the loop repeats until that status is
            // Completed.
            do
            {
                //wait for completed
            } while (System.Windows.Threading.DispatcherOperationStatus.Completed != wait_job.Wait());
        }


        /// <summary>
        /// Always returns true. The return value only gives the dispatched Func a result; the
        /// decision travels back through e.Cancel.
        /// </summary>
        private bool _show_synchronizer_warning_message(WarningEventArgs e)
        {
            // warning message only for export processing
            if (ProcessingStatus.export_processing != e.Status)
                return true;

            // The dialog title is the localized text of the export button in every branch.
            string warning_tltle = ManagerService.LangManager.Text("Button.Export");

            // archive fail, allow retry
            if (e.Retry)
            {
                // e.Cancel becomes false when the user picks Retry and true otherwise.
                e.Cancel = (ZennoLix.Panda.Controls.MessageBoxResult.Retry != ZennoLix.Panda.Controls.MessageBox.ShowRetry(e.Message, warning_tltle));

                return true;
            }

            // allow cancel, popup OkCancel MessageBox
            if (e.IsCancelable)
            {
                // Cancel is set to true unless the user picks OK, so closing the box also cancels.
                e.Cancel = !(MessageBoxResult.OK == ZennoLix.Panda.Controls.MessageBox.Show(e.Message, warning_tltle, MessageBoxButton.OKCancel, MessageBoxImage.Question));

                return true;
            }

            // info
            ZennoLix.Panda.Controls.MessageBox.Show(e.Message, warning_tltle, MessageBoxButton.OK, MessageBoxImage.Exclamation);

            return true;
        }


        /// <summary>
        /// Current page show event handler.
        /// </summary>
        private void _viewManager_CurrentPageChanged(object sender, EventArgs e)
        {
            // Computed before CurrentPageViewModel changes, so the loop still finds the outgoing
            // page. For example, going from the schedule to the template selector sets _prevPage
            // to PAGE_SCHEDULE, and GoToNextPage then returns to the schedule.
            this._prevPage = enumPage.PAGE_MAIN;

            if (enumPage.PAGE_TEMPLATE_SELECT == ManagerService.ViewManager.CurrentPage)
            {
                // Matches page objects by reference. Each page instance sits under exactly one
                // key, so at most one key matches.
                foreach (KeyValuePair<enumPage, IPage> kvp in _dicPages)
                {
                    if (kvp.Value == this.CurrentPageViewModel)
                    {
                        this._prevPage = kvp.Key;
                    }
                }
            }

            // Throws KeyNotFoundException if the view manager reports a page without an entry in
            // _dicPages.
            this.CurrentPageViewModel = _dicPages[ManagerService.ViewManager.CurrentPage];
        }

        /// <summary>
        /// Window unload event handler.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate built from the same method removes the earlier subscription, because
            // delegates compare by target and method.
            ManagerService.ContentSynchronizer.ProcessWarning -= new EventHandler<WarningEventArgs>(_syncManager_ProcessWarning);

            ManagerService.LangManager.CultureChanged -= new EventHandler(_langManager_CultureChanged);

            ManagerService.PlaylistManager.StatusChanged -= new EventHandler<PlaylistChangedEventArgs>(_playlistManager_StatusChanged);

      
            ManagerService.ViewManager.IsWaitingModalControlChanged -= new EventHandler(_viewManager_IsWaitingModalControlChanged);

            ManagerService.GoogleServiceManager.SAServiceStatusChanged -= new SAService.SAServiceStatusChangedEventHandler(GoogleDriveManager_LoginStatusChanged);
        }

        /// <summary>
        /// Playlist status changed event hadler.
        /// </summary>
        /// <remarks>handle save or refresh for playlist</remarks>
        private void _playlistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {
            // Update saves the playlist by id. Remove forces WPF to re-query CanExecute, so
            // commands that look up the removed playlist (Syncronize, UploadServer) disable
            // themselves. Other modes are ignored.
            switch (e.Mode)
            {
                case PlaylistChangedEventArgs.PlaylistChangedMode.Update:

                    ManagerService.PlaylistManager.SavePlaylist(e.PlaylistID);

                    break;
                case PlaylistChangedEventArgs.PlaylistChangedMode.Remove:
                    CommandManager.InvalidateRequerySuggested();

                    break;
            }
        }

        /// <summary>
        /// Culture changed event handler.
        /// </summary>
        private void _langManager_CultureChanged(object sender, EventArgs e)
        {
            // Rebuilds everything that shows localized text: the language menu and its checked
            // item, the service menu header, the title and each toolbar.
            this._update_language_menuitem();
            this._update_google_service_menuitem();

            this._updateTitle();

            foreach (IToolbar toolbar in Toolbars)
            {
                toolbar.CultureChanged();
            }
        }

        /// <summary>
        /// Waiting modal control visibility changed event handler
        /// </summary>
        private void _viewManager_IsWaitingModalControlChanged(object sender, EventArgs e)
        {
            // IsWaitingModalControl true means a modal control is active. In that case the window
            // disables everything except that control and its ancestors.
            bool enable = !ManagerService.ViewManager.IsWaitingModalControl;

            if (enable)
            {
                // enable controls
                foreach (DependencyObject control in _controls_disabled)
                {
                    Type t = control.GetType();
                    System.Reflection.PropertyInfo isEnabledProperty = t.GetProperty("IsEnabled");

                    if (null != isEnabledProperty)
                    {
                        isEnabledProperty.SetValue(control, true, null);
                    }
                }

                _controls_disabled.Clear();
            }
            else
            {
                // If ModalControl is null or not a DependencyObject, the exception list holds only
                // null. The walk below then disables the window itself.
                DependencyObject dobject = ManagerService.ViewManager.ModalControl as DependencyObject;

                List<DependencyObject> except = new List<DependencyObject>();
                except.Add(dobject);

                // Collects the ancestor chain up to and including the window. For window > grid >
                // panel > modal this gives [modal, panel, grid, window]. If the tree ends before
                // the window, null is added last.
                while (dobject != null)
                {
                    DependencyObject parent = VisualTreeHelper.GetParent(dobject);

                    except.Add(parent);

                    if (parent == this || parent == null)
                    {
                        break;
                    }

                    dobject = parent;
                }

                // disable controls
                this._disable_child_controls(this, ref except);
            }
        }
        /// <summary>
        /// Controls disabled during the current modal wait, in the order they were disabled. Only
        /// _viewManager_IsWaitingModalControlChanged clears it.
        /// </summary>
        List<DependencyObject> _controls_disabled = new List<DependencyObject>();
        /// <summary>
        /// Depth-first walk from d. An element outside the exception list that has an IsEnabled
        /// property is disabled, recorded, and its subtree is skipped, because in WPF a disabled
        /// element also disables its descendants. An element on the list is removed from it and the
        /// walk continues into its children.
        /// </summary>
        private void _disable_child_controls(DependencyObject d, ref List<DependencyObject> exceptelements)
        {
            if (!exceptelements.Contains(d))
            {
                Type t = d.GetType();
                // Looks IsEnabled up by reflection, so any type with a public IsEnabled property
                // qualifies. Visuals without one are walked through instead.
                System.Reflection.PropertyInfo isEnabledProperty = t.GetProperty("IsEnabled");

                if (null != isEnabledProperty)
                {
                    isEnabledProperty.SetValue(d, false, null);
                    _controls_disabled.Add(d);
                    return;
                }
            }
            else
            {
                // The list is passed by ref and shrinks as ancestors are met. Siblings visited
                // later therefore test against the reduced list.
                exceptelements.Remove(d);

                // Once the modal control itself is removed the list is empty, so its own children
                // are never visited and stay enabled.
                if (exceptelements.Count == 0)
                {
                    return;
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);

                this._disable_child_controls(child, ref exceptelements);
            }
        }

        /// <summary>
        /// enable/disable system menu.
        /// </summary>
        private void _set_system_menu_enable(bool enable)
        {
            // The handle is zero until the window's HwndSource exists, so this is only meaningful
            // after OnSourceInitialized.
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // Read-modify-write of the style bits, so all other style flags keep their values.
            uint windowStyle = GetWindowLong(hwnd, GWL_STYLE);

            if (enable)
                windowStyle |= WS_SYSMENU;
            else
                windowStyle &= ~WS_SYSMENU;

            SetWindowLong(hwnd, GWL_STYLE, windowStyle);
        }

        private void Window_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        
            // While a modal control is active, every keyboard focus change inside the window calls
            // ResetUICapture on that control.
            if(ManagerService.ViewManager.IsWaitingModalControl)
            {
            
                ManagerService.ViewManager.ModalControl.ResetUICapture();
            }
        }

        /// <summary>
        /// update item in menu
        /// </summary>
        private void _initMenuItem()
        {
            // Builds the language menu and sets the service menu header for the current state.
            _update_language_menuitem();
            _update_google_service_menuitem();
        }
        private void _update_language_menuitem()
        {
            // With one culture or none the whole language menu is hidden, because there is nothing
            // to switch to.
            if (ManagerService.LangManager.AvailableCultures.Count > 1)
            {
                mnuLang.Items.Clear();

                // The separator is added first and the current culture is inserted above it. For
                // cultures [en, fr, de] with fr current, the menu becomes fr (checked), separator,
                // en, de.
                Separator s = new Separator();
                mnuLang.Items.Add(s);

                foreach (CultureInfo culture in ManagerService.LangManager.AvailableCultures)
                {
                    MenuItem item = new MenuItem();
                    item.Header = culture.NativeName;
                    // The culture travels as CommandParameter, so CanExcute checks it against
                    // AvailableCultures and ExcuteCommand applies it.
                    item.CommandParameter = culture;
                    item.Command = Commands.ChangeLang;

                    if (culture == ManagerService.LangManager.Culture)
                    {
                        item.IsChecked = true;

                        mnuLang.Items.Insert(0, item);
                    }
                    else
                    {
                        mnuLang.Items.Add(item);
                    }
                }
            }
            else
            {
                mnuLang.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Init export background worker.
        /// </summary>
        private void init_Bgw_export()
        {
            // Attached once from the constructor. Attaching again would run each export step
            // twice.
            bgw_export.DoWork += new DoWorkEventHandler(bgw_export_DoWork);
            bgw_export.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_export_RunWorkerCompleted);

        }
        /// <summary>
        /// Runs on a worker thread. The result encodes the outcome for the completion handler: a
        /// list of names means files are missing, a Playlist means success, and null means data
        /// generation failed. If CurrentPlaylist is null, the exception surfaces as e.Error.
        /// </summary>
        private void bgw_export_DoWork(object sender, DoWorkEventArgs e)
        {
            // prepare result object
            e.Result = null;

            // cancel old export job
            ManagerService.ContentSynchronizer.CancelPlaylistExport(ManagerService.EditInfoManager.CurrentPlaylist.GUID);

            // check current presentation before export.
            IEnumerable<string> list = ManagerService.EditInfoManager.CheckCurrentPlaylist();

            // get checked result
            if (list.Count() > 0)
            {
                e.Result = list;
                return;
            }

            // Generate data for export
            if (ManagerService.TemplateManager.GenerateExportData())
            {
                e.Result = ManagerService.EditInfoManager.CurrentPlaylist.ContentSnapshoot;
            }
        }

        /// <summary>
        /// Raised on the UI thread because the worker was created there. The progress dialog is
        /// closed first, so it is gone before any message box or player dialog appears.
        /// </summary>
        private void bgw_export_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _show_hide_ProgressBarDialog(false);

            if (e.Error != null)
            {
                ZennoLix.Panda.Controls.MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Export.Fail"));

                return;
            }

            /**
             * error occure 
             * */ 
            if (e.Result is IEnumerable<string>)
            {
                 IEnumerable<string> miss_files = e.Result as IEnumerable<string>;

                 string missed = string.Join(System.Environment.NewLine, miss_files);

                 string message = string.Format(ManagerService.LangManager.Text("Text.Warning.Export.FileMissed"), System.Environment.NewLine + missed + System.Environment.NewLine);

                 ZennoLix.Panda.Controls.MessageBox.Show(message, ManagerService.LangManager.Text("Text.Warning.Export.Fail"));

                 return;
            }

            Playlist playlist = e.Result as Playlist;

            if (playlist == null)
            {
                string message = ManagerService.LangManager.Text("Text.Warning.Export.Fail");

                ZennoLix.Panda.Controls.MessageBox.Show(message);

                return;
            }

            // LastExportMode was updated by ExcuteCommand just before RunWorkerAsync, so it
            // matches the mode the user requested. Modes other than NETWORK and USB do nothing.
            switch (ManagerService.Settings.LastExportMode)
            {

                case ExportMode.NETWORK:


                    List<Guid> selected_players;

                    // A playlist without players asks for a selection first. Cancelling the
                    // picker, or exceeding the assigned-player limit, ends the export silently.
                    if (playlist.PlayersID.Count <= 0)
                    {
                        if (!_show_export_select_player_dialog(playlist.GUID, out selected_players))
                        {
                            return;
                        }

                        // Only players known to PlayerManager come back from the picker, and those
                        // are added to the playlist object itself.
                        foreach (Guid playerID in selected_players)
                        {
                            playlist.AddPlayer(playerID); //add output player
                        } 
                    }

                    // With the server service enabled, the export goes through the UploadServer
                    // command and needs a live connection. When disconnected it returns without
                    // any message.
                    if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                    {
                        if (!ManagerService.GoogleServiceManager.ServiceStatus.IsConnect)
                        {
                            return;
                        }

                        SyncronizeCommandParams paramters = new SyncronizeCommandParams(playlist.GUID, playlist.PlayersID);
                        // Goes through the command so the CanExcute checks (playlist still exists)
                        // apply here as well.
                        if (Commands.UploadServer.CanExecute(paramters))
                        {
                            Commands.UploadServer.Execute(paramters);
                        }



                    }
                    else
                    {
                        // Without the server service, the playlist is synced directly to the
                        // players assigned to its group. The null argument means no cache-invalid
                        // callback is given.
                        ManagerService.ContentSynchronizer.Synchronize(
                            playlist,
                            ZennoLix.Sign.Manager.PlayerGroupManager.GetInstance().GetAssignedPlayersByID(playlist.GUID),
                            null
                            );
                    }
                    break;

                case ExportMode.USB:
                    
                    Uri targetDrive;
                    string password;

                    // The USB export runs only if the user confirms the drive dialog. The chosen
                    // root and password go straight to the synchronizer.
                    if (_show_export_usb_dialog(out targetDrive, out password))
                    {
                        ManagerService.ContentSynchronizer.Synchronize(
                            playlist,
                            targetDrive,
                            password
                            );
                    }
                    break;
            }
        }

        /// <summary>
        /// On cancel the outputs stay null and empty. GetValueOrDefault treats a null dialog result
        /// as cancel.
        /// </summary>
        private bool _show_export_usb_dialog(out Uri rootpath, out string password)
        {
            rootpath = null;
            password = string.Empty;

            var dialog = new ZenreVik.UI.Utility.ExportToUsbDialog()
            {
                SelectedPath = _find_usb_path(),
                Owner = this
            };

            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return false;
            }

            // The selected path must be absolute, because the Uri constructor throws on a relative
            // path.
            rootpath = new Uri(dialog.SelectedPath);
            password = dialog.Password;
            return true;
        }

        /// <summary>
        /// Proposes a starting folder for the USB dialog. It is My Documents unless WMI finds a USB
        /// disk with a logical drive.
        /// </summary>
        private string _find_usb_path()
        {
            string result = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            try
            {
                // WMI query over the physical disks, walking disk to partition to logical disk to
                // reach drive letters.
                System.Management.ManagementObjectSearcher diskDriveSearcher = new System.Management.ManagementObjectSearcher("root\\CIMV2",
                  "SELECT * FROM Win32_DiskDrive");
                foreach (System.Management.ManagementObject diskDrive in diskDriveSearcher.Get())
                {
                    string interfaceType = diskDrive["InterfaceType"].ToString();

                    if (interfaceType == "USB")
                    {
                        foreach (System.Management.ManagementObject partition in diskDrive.GetRelated("Win32_DiskPartition"))
                        {
                            foreach (System.Management.ManagementObject logicaldisk in partition.GetRelated("Win32_LogicalDisk"))
                            {
                                // The break leaves only the innermost loop, so every USB partition
                                // overwrites the result. With USB drives E: and F: enumerated in
                                // that order, the result is "F:".
                                result = logicaldisk["Name"].ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Management.ManagementException)
            {
            }
            catch (System.Exception)
            {
            }

            // A bare drive letter becomes a root path: "F:" becomes "F:\".
            if (result.EndsWith(":"))
            {
                result += "\\";
            }

            return result;
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which can still cancel the exit.
            this.Close();
        }


        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            // Shows the product name and the version on two lines.
            ZennoLix.Panda.Controls.MessageBox.Show(
                string.Format("{0}{1}{2}", 
                    ManagerService.Settings.ProductName, 
                    System.Environment.NewLine,
                    ManagerService.Settings.Version
                )
            );
        }

        /// <summary>
        /// Does nothing when already on the target page. Otherwise it does the work tied to leaving
        /// the current page, then switches ViewManager.CurrentPage and sets up the RS232 menu
        /// entry.
        /// </summary>
        private void _excute_go_to_page(enumPage pagegoto)
        {
            if (ManagerService.ViewManager.CurrentPage == pagegoto)
            {
                return;
            }

            // The import menu is hidden on every page and shown again only when the target is the
            // main page.
            _menuPlaylistImport.Visibility = Visibility.Collapsed;
            switch (pagegoto)
            {
                case enumPage.PAGE_MAIN:
                    /**
                     * Return to main page, we have to confirm if it necessary to save edited data
                     * */
                    if (!this._confirmUnsavedData(true))
                    {
                        return;
                    }

                    /**
                     * Release current playlist's cache
                     * */
                    if (ZennoLix.Sign.Manager.EditInfoManager.GetInstance().CurrentPlaylist != null)
                    {
                        // The playlist object stays current after this, but its memory-cached data
                        // is released.
                        ZennoLix.Sign.Manager.EditInfoManager.GetInstance().CurrentPlaylist.ReleaseMemoryCachedData();
                    }
                    _menuPlaylistImport.Visibility = Visibility.Visible;
                    break;

                default:
                    /**
                     * Fire new template's data
                     * */
                    if (ManagerService.ViewManager.CurrentPage == enumPage.PAGE_TEMPLATE_SELECT)
                    {
                        /**
                         * selected template
                         * */
                        Page_TemplateSelector currentPage = this.CurrentPageViewModel as Page_TemplateSelector;

                        TaskFileInfo taskInfo;
                        // If the selected template cannot be found, nothing is added, but the page
                        // switch below still happens.
                        if (ManagerService.TemplateProvider.GetTemplate(currentPage.SelectedTaskID, out taskInfo))
                        {
                            bool createnewPlaylist = false;

                            // Each add mode is applied once and then reset to None, so
                            // navigating again does not add the same slide or playlist twice. Any
                            // other mode throws.
                            if (EnumAddMode.None != ManagerService.EditInfoManager.AddMode)
                            {
                                switch (ManagerService.EditInfoManager.AddMode)
                                {
                                    case EnumAddMode.Playlist:

                                        PlaylistCreationParameter parameter = ManagerService.EditInfoManager.AddParam as PlaylistCreationParameter;

                                        // Without a creation parameter no playlist is created, and
                                        // createnewPlaylist stays false, so nothing is saved
                                        // later.
                                        if (parameter != null)
                                        {
                                            ManagerService.EditInfoManager.CurrentPlaylist = ManagerService.PlaylistManager.CreatePlaylist(parameter.Name, parameter.FuncFilter, taskInfo.TemplateSpecialType);

                                            createnewPlaylist = true;
                                        }


                                        break;

                                    case EnumAddMode.Slide:

                                        // AddParam is passed on as is, even if the cast yields
                                        // null.
                                        SlideInfo slideInfo = ManagerService.EditInfoManager.AddParam as SlideInfo;

                                        ManagerService.EditInfoManager.AddSlide(slideInfo);

                                        ManagerService.EditInfoManager.CurrentSlide = slideInfo;

                                        break;

                                    case EnumAddMode.Interactivity:

                                        InteractivityInfo interactivityInfo = ManagerService.EditInfoManager.AddParam as InteractivityInfo;

                                        ManagerService.EditInfoManager.AddInteractivity(interactivityInfo);

                                        ManagerService.EditInfoManager.CurrentInteractivity = interactivityInfo;
                                        break;

                                    default:
                                        throw new NotImplementedException();
                                }

                                // Clearing the add mode also clears AddParam, so a later toolbar
                                // caption or title no longer uses it.
                                ManagerService.EditInfoManager.SetAddMode(EnumAddMode.None, null);
                            }

                            // Each added presentation gets a new GUID and a private temporary copy
                            // of the template, so edits never touch the unpacked template.
                            Guid presentationGUID = Guid.NewGuid();
                            Id id = Id.NewFromTime();
                            string presentationTempPath = System.IO.Path.Combine(ManagerService.Settings.TmpPath, id.ToString());
                            // The template folder is copied into a new subfolder of TmpPath named
                            // by id.ToString(), and the presentation points at that copy.
                            ZennoLix.Sign.Utility.DirectoryIO.Copy(taskInfo.UnzipPath, presentationTempPath, true);

                            Presentation newPresentation = new Presentation(new Uri(presentationTempPath), presentationGUID, taskInfo.IsEmptyLayout, taskInfo.TemplateSpecialType);

                            ManagerService.EditInfoManager.AddPresentation(newPresentation);

                            // A new playlist is saved only after its first presentation is added,
                            // so it is never saved empty.
                            if (createnewPlaylist)
                            {
                                ManagerService.EditInfoManager.CurrentPlaylist.Save();
                            }
                        }
                    }

                    break;
            }

            ManagerService.ViewManager.CurrentPage = pagegoto;

            // The RS232 entry shows only on the editor and schedule pages, and below it is hidden
            // again when the playlist's filter does not support RS232.
            if( enumPage.PAGE_PRESENTATION_EDITOR == pagegoto
                || enumPage.PAGE_SCHEDULE == pagegoto)
            {
                this.menuEnableRS232.Visibility = Visibility.Visible;
            }
            else
            {
                this.menuEnableRS232.Visibility = Visibility.Collapsed;
            }

            if (ManagerService.EditInfoManager.CurrentPlaylist != null)
            {
                if (!ManagerService.EditInfoManager.CurrentPlaylist.FuncFilter.Support_RS232)
                {
                    this.menuEnableRS232.Visibility = Visibility.Collapsed;
                }

                // This header is replaced by localized text whenever the Tools menu opens
                // (mnuTools_SubmenuOpened).
                if (ManagerService.EditInfoManager.CurrentPlaylist.IsRS232Enable)
                {
                    this.menuEnableRS232.Header = "Modify serial protocol";
                }
            }
        }

        /// <summary>
        /// Returns true when the caller may go on and false when the user chose Cancel. reloadplst
        /// decides whether a No discards edits by reloading. autoSave saves without asking.
        /// </summary>
        private bool _confirmUnsavedData(bool reloadplst, bool autoSave = false)
        {
            Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;

            if (playlist == null)
            {
                return true;
            }

            // Even when no edit was made, files may have changed on disk. UpdateFileModifyTime
            // returns their names, and any change triggers a save so the stored times stay
            // current.
            if (!playlist.ContentChanged)
            {
                IEnumerable<string> fileNames = playlist.UpdateFileModifyTime();

                if (fileNames.Count() > 0)
                {
                    playlist.Save();
                }

                return true;
            }

            string confirmSaveMessage;

            // The adapter is disposed right after producing the display name used in the prompt.
            using (ZenreVik.UI.Utility.Adapter.PlaylistInfo pi = new ZenreVik.UI.Utility.Adapter.PlaylistInfo(playlist))
            {
                confirmSaveMessage = string.Format(ManagerService.LangManager.Text("Text.Warning.Playlist.Save"), pi.DisplayName);
            }

            if (autoSave)
            {
                // Both save paths save the template cache before the playlist.
                ManagerService.TemplateManager.SaveCache();
                playlist.Save();
                return true;
            }

            MessageBoxResult answer = ZennoLix.Panda.Controls.MessageBox.Show(confirmSaveMessage, MessageBoxButton.YesNoCancel, MessageBoxImage.None);


            switch (answer)
            {
                case MessageBoxResult.Yes:

                    ManagerService.TemplateManager.SaveCache();
                    playlist.Save();
                    return true;

                case MessageBoxResult.No:

                    if (reloadplst)
                    {
                        // Discards the in-memory edits by loading the playlist again. Callers that
                        // are about to close pass false and skip this.
                        ManagerService.EditInfoManager.CurrentPlaylist.Load();
                    }
                    return true;

                case MessageBoxResult.Cancel:
                // Cancel, closing the box, or any other answer aborts the caller's action.
                default:

                    return false;
            }
        }


        #endregion

        #region ========== Public method ==========

        /// <summary>
        /// The current page is asked first through the ref args. If it sets handled, its result
        /// wins; otherwise the window's defaults below apply.
        /// </summary>
        public bool CanExcute(CommandType command, object parameter)
        {
            CommandExcuteArgs args = new CommandExcuteArgs(parameter);

            if (CurrentPageViewModel != null)
            {
                CurrentPageViewModel.CanExecute(ref args, command);

                if (args.handled)
                {
                    return args.result;
                }
            }


            switch (command)
            {
                case CommandType.ChangeLang:

                    // The culture must be one of the AvailableCultures, so only entries from the
                    // language menu pass.
                    return parameter is CultureInfo && ManagerService.LangManager.AvailableCultures.Contains((CultureInfo)parameter);

                case CommandType.Export:

                    // A running export blocks a new one. The parameter must be an ExportMode, or
                    // null to reuse the last mode.
                    if (bgw_export.IsBusy)
                    {
                        return false;
                    }

                    if (parameter is ExportMode)
                    {
                        return true;
                    }

                    if (parameter == null)
                    {
                        return true;
                    }

                    return false;

                case CommandType.GoToPage:

                    bool canAccess = parameter is enumPage;

                    // A page value is accepted only when it differs from the current page.
                    if (canAccess && ((enumPage)parameter == ManagerService.ViewManager.CurrentPage))
                    {
                        canAccess = false;
                    }

                    return canAccess;

                case CommandType.GoToPrevPage:

                    return true;
                
                case CommandType.GoToNextPage:

                    return true;

                case CommandType.Discrad:

                    bool canDiscard = false;

                    // Discard is offered only when a playlist is loaded and has unsaved content.
                    Playlist playlist = EditInfoManager.GetInstance().CurrentPlaylist;

                    if (playlist != null)
                    {
                        canDiscard = playlist.ContentChanged;
                    }

                    return canDiscard;

                case CommandType.SetConfig:

                    return false;

                case CommandType.ShowHideProgressBar:
                    // The parameter is unboxed directly, so a null or non-bool parameter throws.
                    // Hiding is allowed once a dialog has been created.
                    bool bShow = (bool)parameter;

                    if (!bShow && (m_ProgressBarDialog == null))
                        return false;

                    return true;

                case CommandType.RetryExport:

                    return true;

                case CommandType.ViewPlayerStatus:

                    if (parameter == null)
                        return false;

                    // The parameter is the list of player ids whose status is shown (Page_Main).
                    IEnumerable<Guid> statusPlayers = parameter as IEnumerable<Guid>;
                    // Requires at least one non-empty id. For example, [Guid.Empty] is rejected,
                    // and [Guid.Empty, id] is accepted.
                    return (statusPlayers != null && statusPlayers.Any(id => id != Guid.Empty));

                case CommandType.Syncronize:

                    SyncronizeCommandParams syncparam = parameter as SyncronizeCommandParams;

                    if (syncparam == null)
                    {
                        return false;
                    }

                    Playlist syncplaylist = PlaylistManager.GetInstance().GetPlaylist(syncparam.Content);

                    // Syncing needs an existing playlist and at least one player. UploadServer
                    // below accepts an empty player list.
                    return syncplaylist != null && (syncparam.Players.Count() > 0);

                case CommandType.CancelSyncronize:

                    return (parameter is Guid && (Guid)parameter != Guid.Empty);

                case CommandType.UploadServer:

                    SyncronizeCommandParams syncServer = parameter as SyncronizeCommandParams;

                    if (syncServer == null ) return false;

                    Playlist syncplaylistSer = PlaylistManager.GetInstance().GetPlaylist(syncServer.Content);

                    return syncplaylistSer != null;

                default:

                    return false;
            }
        }

        public void ExcuteCommand(CommandType command, object parameter)
        {
            // Focus is cleared before the page sees the command.
            Keyboard.ClearFocus();

            CommandExcuteArgs args = new CommandExcuteArgs(parameter);
            // Unlike CanExcute, there is no null check here. A page is always set from the
            // constructor on.
            CurrentPageViewModel.Execute(ref args, command);            

            if (args.handled)
            {
                return;
            }

            switch (command)
            {
                case CommandType.ChangeLang:

                    // The new culture raises CultureChanged, which rebuilds the menus and title.
                    // It is also stored as the last user language.
                    ManagerService.LangManager.Culture = (CultureInfo)parameter;
                    ManagerService.Settings.LastUserLanguage = ManagerService.LangManager.Culture.Name;

                    break;
                case CommandType.Export:

                    ExportMode exportMode;
                    if (parameter is ExportMode)
                    {
                        exportMode = (ExportMode)parameter;
                    }
                    else if (parameter == null)
                    {
                        exportMode = ManagerService.Settings.LastExportMode;
                    }
                    else
                    {
                        return;
                    }

                    if (exportMode != ManagerService.Settings.LastExportMode)
                    {
                        ManagerService.Settings.LastExportMode = exportMode;
                    }

                    // The worker must start before the modal progress dialog opens, because
                    // ShowDialog blocks until the completion handler closes it.
                    bgw_export.RunWorkerAsync();
                    _show_hide_ProgressBarDialog(true);

                    break;
                case CommandType.GoToPage:
                    {
                        enumPage pagegoto = (enumPage)parameter;

                        // The current page may veto the switch, for example to keep pending edits.
                        if (!CurrentPageViewModel.ConfirmSwitch(pagegoto))
                        {
                            return;
                        }

                        _excute_go_to_page(pagegoto);
                    }
                    break;

                case CommandType.GoToPrevPage:

                    // Going back from the template selector abandons the pending add mode, so
                    // nothing is added by a later visit.
                    if (enumPage.PAGE_TEMPLATE_SELECT == ManagerService.ViewManager.CurrentPage)
                    {
                        ManagerService.EditInfoManager.SetAddMode(EnumAddMode.None, null);
                    }

                    // Goes back without asking the page's ConfirmSwitch. Leaving for the main page
                    // still runs the unsaved-data prompt.
                    _excute_go_to_page(_prevPage);
                    break;

                case CommandType.GoToNextPage:

                    // The next page is the editor, except after coming to the selector from the
                    // schedule, when it is the schedule.
                    enumPage nextp = enumPage.PAGE_PRESENTATION_EDITOR;

                    if (_prevPage == enumPage.PAGE_SCHEDULE)
                    {
                        nextp = enumPage.PAGE_SCHEDULE;
                    }

                    if (!CurrentPageViewModel.ConfirmSwitch(nextp))
                    {
                        return;
                    }

                    _excute_go_to_page(nextp);
                    break;

                case CommandType.Discrad:
                    // Invoke runs the prompt synchronously on the UI thread and returns its bool
                    // as object.
                    object msgresult = this.Dispatcher.Invoke(
                        new Func<bool>(
                        () =>
                        {
                            string msg = ManagerService.LangManager.Text("Text.Warning.Discard");
                            return MessageBoxResult.Yes == ZennoLix.Panda.Controls.MessageBox.Show(msg, MessageBoxButton.YesNo, MessageBoxImage.None);
                        })
                    );

                    if (!(bool)msgresult)
                    {
                        return;
                    }

                    // The playlist is reloaded from disk. From the schedule the view then returns
                    // to the editor before the page is refreshed.
                    ManagerService.EditInfoManager.ReloadCurrentPlaylist();

                    if (enumPage.PAGE_SCHEDULE == ManagerService.ViewManager.CurrentPage)
                    {
                        ManagerService.ViewManager.CurrentPage = enumPage.PAGE_PRESENTATION_EDITOR;
                    }

                    CurrentPageViewModel.Refresh();
                    break;

                case CommandType.SetConfig:

                    break;
                case CommandType.ShowHideProgressBar:
                    _show_hide_ProgressBarDialog((bool)parameter);

                    break;

                case CommandType.RetryExport:

                    if (parameter is Guid)
                    {
                        // A Guid retries the failed export of that playlist. A RetryArgument
                        // retries a single player's export or firmware upgrade.
                        ManagerService.ContentSynchronizer.RetryFailExport((Guid)parameter, _cache_file_invalid);
                    }
                    else if (parameter is ZenreVik.UI.Utility.RetryArgument)
                    {
                        ZenreVik.UI.Utility.RetryArgument retry = (ZenreVik.UI.Utility.RetryArgument)parameter;

                        switch (retry.Mode)
                        {
                            case PlayerActionMode.Export:

                                ManagerService.ContentSynchronizer.RetryExport(retry.PlayerId, _cache_file_invalid);
                                
                                break;
                            case PlayerActionMode.Upgrade:
                                Uri firmwarepath;
                                // An upgrade can be retried only for players that this window
                                // started upgrading. Otherwise nothing happens.
                                if (!_firmwareUpgradeFile.TryGetValue(retry.PlayerId, out firmwarepath))
                                {
                                    return;
                                }

                                ManagerService.PlayerManager.LanJobUpgrade(retry.PlayerId, firmwarepath.LocalPath);                                

                                break;
                        }
                    }

                    break;

                case CommandType.ViewPlayerStatus:

                    if (parameter == null)
                        return;

                    IEnumerable<Guid> playerids = parameter as IEnumerable<Guid>;

                    // Repeats the CanExcute check, then shows the status dialog in export mode for
                    // those players.
                    if (playerids == null || !playerids.Any(id => id != Guid.Empty))
                        return;

                    _show_player_status_dialog(playerids, PlayerActionMode.Export);
                    break;

                case CommandType.Syncronize:

                    SyncronizeCommandParams syncparam = parameter as SyncronizeCommandParams;

                    // Relies on CanExcute having checked the parameter and the playlist. A direct
                    // call with bad input throws.
                    Playlist syncplaylist = PlaylistManager.GetInstance().GetPlaylist(syncparam.Content);

                    ManagerService.ContentSynchronizer.Synchronize(syncplaylist, syncparam.Players, this._cache_file_invalid);

                    break;

                case CommandType.CancelSyncronize:

                    // Unboxes the Guid; CanExcute has already rejected Guid.Empty.
                    ManagerService.ContentSynchronizer.CancelPlaylistExport((Guid)parameter);

                    break;

                case CommandType.UploadServer:

                    SyncronizeCommandParams syncServer = parameter as SyncronizeCommandParams;

                    Playlist syncplaylistSer = PlaylistManager.GetInstance().GetPlaylist(syncServer.Content);

                    ManagerService.ContentSynchronizer.SynchronizeToServer(syncplaylistSer, syncServer.Players, this._cache_file_invalid);
         
                    break;
            }
        }



        /// <summary>
        /// Callback handed to the synchronizer. Invoke blocks the calling thread until the user
        /// closes the message on the UI thread.
        /// </summary>
        private void _cache_file_invalid()
        {
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        string msg = ManagerService.LangManager.Text("Text.Warning.Syncronize.CacheInvalid");
                        ZennoLix.Panda.Controls.MessageBox.Show(msg, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                )
            );
        }


        #endregion
    




        private void _updateTitle()
        {
            // On the main page the title is only the product name. Elsewhere it is "{product} -
            // {display name}".
            if (enumPage.PAGE_MAIN == ManagerService.ViewManager.CurrentPage)
            {
                this.Title = ManagerService.Settings.ProductName;
            }
            else
            {
                HelperAdapter.PlaylistInfo info = null;

                try
                {
                    Playlist playlist = EditInfoManager.GetInstance().CurrentPlaylist;

                    if (playlist != null)
                    {
                        info = new HelperAdapter.PlaylistInfo(playlist);
                    }
                    else
                    {
                        // While a playlist is being created and none is loaded yet, the name comes
                        // from the pending creation parameter, or null when there is none.
                        info = new HelperAdapter.PlaylistInfo((EditInfoManager.GetInstance().AddParam as PlaylistCreationParameter)?.Name);
                    }

                    this.Title = string.Format("{0} - {1}", ManagerService.Settings.ProductName, info.DisplayName);
                }
                finally
                {
                    if (info != null)
                    {
                        info.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// output_players starts as an empty list, so callers never receive null. The method
        /// returns false if the playlist is unknown, the picker is cancelled, or the assignment
        /// limit would be exceeded.
        /// </summary>
        private bool _show_export_select_player_dialog(Guid playlistGuid, out List<Guid> output_players)
        {
            output_players = new List<Guid>();

            Playlist playlist = PlaylistManager.GetInstance().GetPlaylist(playlistGuid);

            if (playlist == null) return false;

            var playerSelectDialog = new ZenreVik.UI.Utility.SelectPlayerDialog()
            {
                Owner = this
            };

            if (!playerSelectDialog.ShowDialog().GetValueOrDefault())
            {
                return false;
            }

            var playerStatus = ManagerService.PlayerManager.Players;
            var assignPlayers = ManagerService.PlayerGroupManager.GetAllAssignedPlayersID();
            int newPlayers = 0;
            // Counts only picked players not yet assigned to any playlist. With 8 assigned, a
            // limit of 10, and a pick of 3 of which 1 is already assigned, 8 + 2 = 10 passes.
            // Picking 4 new players gives 12 and is refused.
            foreach (Guid playerid in playerSelectDialog.PlayersID)
            {
                if (!assignPlayers.Contains(playerid))
                {
                    newPlayers++;
                }
            }

            if (assignPlayers.Count + newPlayers > ManagerService.Settings.MaxAssignedPlayerCount)
            {
                System.Windows.MessageBox.Show("You already have " + assignPlayers.Count + " players which have been assigned to playlists. \r\nCurrent version does not allow more than " + ManagerService.Settings.MaxAssignedPlayerCount + " players to be assigned to playlists at the same time.");
                return false;
            }

            foreach (Guid playerid in playerSelectDialog.PlayersID)
            {
                // Every picked player is added to the playlist, but only those known to
                // PlayerManager are returned for syncing.
                ManagerService.PlaylistManager.AddPlayer(playlistGuid, playerid);

                if (playerStatus.FirstOrDefault(x => x.ID == playerid) != null)
                {
                    output_players.Add(playerid);
                }
            }

            // The picker is disposed only on this success path.
            playerSelectDialog.Dispose();

            return true;
        }


        private void _show_player_status_dialog(IEnumerable<Guid> players, PlayerActionMode mode, object parameter = null)
        {
            // The ids are copied into an array, so the dialog works on a snapshot of the players.
            var dialog = new ZenreVik.UI.Utility.PlayerStatusDialog(players.ToArray(), mode, parameter) { Owner = this };

            // The handler is attached only while the modal dialog is open; it adds to the playlist
            // of the players the dialog shows.
            ZenreVik.UI.Utility.PlayerStatusDialog.PlayerAddRequestEventHandler addPlayer = (m, cb) => AddPlayerHandlerEvent(m, cb, players);
            dialog.PlayerAddRequested += addPlayer;

            dialog.ShowDialog();

            // The dialog is modal, so the handler is detached as soon as it closes.
            dialog.PlayerAddRequested -= addPlayer;
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Editor mode is left first, so that open edits count toward the unsaved-data check
            // below.
            if (CurrentPageViewModel is Page_TemplateEditor)
            {
              
                Page_TemplateEditor editorPage = CurrentPageViewModel as Page_TemplateEditor;
          
                editorPage.Close_edit_mode();
            }

            Keyboard.ClearFocus();

            // Passing false keeps the edits in memory if the user declines to save.
            // Short-circuiting means the sync prompt appears only if the save prompt did not
            // cancel. Either Cancel keeps the window open.
            if (!this._confirmUnsavedData(false) || !this._confirm_stop_syncronize())
            {
                e.Cancel = true;
                return;
            }

            // Runs only when closing goes ahead.
            this._RemoveUnallocatedPlayer();
        }

        private bool _confirm_stop_syncronize()
        {
            // Asks at most once: the first playlist still processing decides, and answering
            // anything but Cancel allows the close.
            foreach (Playlist p in ManagerService.PlaylistManager.Playlists)
            {
                using (ZenreVik.UI.Utility.Adapter.ContentStatus cstatus = new ZenreVik.UI.Utility.Adapter.ContentStatus(p.GUID))
                {
                    if (cstatus.IsProcessing)
                    {
                        return (
                                MessageBoxResult.Cancel
                                !=
                                ZennoLix.Panda.Controls.MessageBox.Show(
                                    ManagerService.LangManager.Text("Text.Warning.ConfirmStopSyncronize")
                                    , MessageBoxButton.OKCancel
                                    , MessageBoxImage.Exclamation
                                )
                            );
                    }
                }
            }

            return true;
        }

        private void _RemoveUnallocatedPlayer()
        {
            foreach (var player in ManagerService.PlayerManager.Players)
            {
                // Guid.Empty as group id means the player belongs to no playlist group, so it is
                // dropped from the LAN players on exit.
                if (Guid.Empty == ManagerService.PlayerGroupManager.GetGroupID(player.ID))
                {
                    ManagerService.PlayerManager.RemoveLanPlayer(player.ID);
                }
            }

        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        #region for SA updater

        /// <summary>
        /// Created and configured on the first update check, then reused for later checks.
        /// </summary>
        private SAUpdater.InstallerUpdateWrapper _updater = null;

        private void menuUpdate_Click(object sender, RoutedEventArgs e)
        {
            _software_update_check();
        }

        private void _software_update_check(bool notifyWhenNoUpdateAvailable = true)
        {
            if (_updater == null)
            {
                // Update downloads go to an "update" folder under DataDir, and the updater
                // settings come from ManagerService.Settings.
                _updater = new SAUpdater.InstallerUpdateWrapper(System.IO.Path.Combine(ManagerService.Settings.DataDir, "update"));
                _updater.DeployLevel = ManagerService.Settings.DeployLevel;
                _updater.UpgradeCode = ManagerService.Settings.UpgradeCode;
                _updater.UpdateXmlName = ManagerService.Settings.UpdateXmlName;
                _updater.ProductName = ManagerService.Settings.ProductName;
                _updater.UpdateServerLocation = ZennoLix.Sign.Manager.Settings.GetInstance().UpdateServerURL;
            }
            else
            {
                // The handler is detached before it is attached again below, so repeated checks
                // never stack duplicate handlers.
                _updater.InstallerDownloadCompleted -= new SAUpdater.InstallerUpdateWrapper.InstallerDownloadCompletedHandler(_updater_InstallerDownloadCompleted);
            }


            // each check says whether it reports "no update" (the silent check at start does not)
            _updater.NotifyWhenNoUpdateAvailable = notifyWhenNoUpdateAvailable;
            _updater.InstallerDownloadCompleted += new SAUpdater.InstallerUpdateWrapper.InstallerDownloadCompletedHandler(_updater_InstallerDownloadCompleted);

            // Any exception from starting the check is discarded, so a failing check, including
            // the silent start-up one, never reaches the user.
            try
            {
                _updater.StartUpdate(null);
            }
            catch (Exception)
            {
            	
            }
}

        private void _updater_InstallerDownloadCompleted(object sender, SAUpdater.InstallerDownloadCompleteEventArgs args)
        {
            // The handler detaches itself, so each check reports a completed download once.
            _updater.InstallerDownloadCompleted -= new SAUpdater.InstallerUpdateWrapper.InstallerDownloadCompletedHandler(_updater_InstallerDownloadCompleted);
            // The installer is launched only for a download that neither failed nor was cancelled,
            // and only after the user settles unsaved changes. Close then runs the usual closing
            // checks.
            if (!args.IsFault && !args.IsCancel && this._confirmUnsavedData(false))
            {
                Process.Start(args.DownloadFilePath);
                this.Close();
            }
        }
#endregion

        private void menuFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ZenreVik.UI.Utility.FirmwareUpdateDialog() { Owner = this };
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // Copies the picked ids into a list before use, so the status dialog and the loop
            // below see the same snapshot.
            var players = new List<Guid>();
            foreach (Guid pid in dialog.PlayersID)
            {
                players.Add(pid);
            }

            foreach (Guid pid in players)
            {
                // Records the file per player before starting the upgrade, so a failed upgrade can
                // be retried through RetryExport.
                _firmwareUpgradeFile[pid] = new Uri(dialog.UpdateFirmwareFile);
                ManagerService.PlayerManager.LanJobUpgrade(pid, dialog.UpdateFirmwareFile);
            }

            // The firmware path is passed on to the status dialog as its parameter.
            _show_player_status_dialog(players, PlayerActionMode.Upgrade, dialog.UpdateFirmwareFile);
        }
        /// <summary>
        /// Only Export is supported. The players are added to the playlist (group) of the players
        /// shown. The callback always runs, with an empty list when the player picker was cancelled.
        /// </summary>
        private void AddPlayerHandlerEvent(PlayerActionMode mode, ZenreVik.UI.Utility.PlayerStatusDialog.PlayerAddDelegate callback, IEnumerable<Guid> shownPlayers)
        {
            if (PlayerActionMode.Export != mode)
                throw new NotImplementedException();

            // The playlist is the group of the first shown player. With no shown players, First
            // throws InvalidOperationException.
            Guid playlistGuid = ManagerService.PlayerGroupManager.GetGroupID(shownPlayers.First());

            List<Guid> player_set = null;

            if( this._show_export_select_player_dialog(playlistGuid, out player_set))
            {
                SyncronizeCommandParams paramters = new SyncronizeCommandParams(playlistGuid, player_set);


                // With the server service enabled the new players are served through UploadServer;
                // otherwise they are synced directly. Each route runs only if its CanExcute check
                // passes.
                if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                {

                    if (Commands.UploadServer.CanExecute(paramters))
                    {
                        Commands.UploadServer.Execute(paramters);
                    }

                 
                    
            }
                else
                {

                    if (Commands.Syncronize.CanExecute(paramters))
                    {
                        Commands.Syncronize.Execute(paramters);
                    }
                }
            }

            callback(player_set);

        }

        private void mnuGoogleService_Click(object sender, RoutedEventArgs e)
        {
            // Disabling takes effect immediately and shows a notice. Enabling first needs the user
            // to accept a warning dialog.
            if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
            {
                ManagerService.GoogleServiceManager.Disable();
                ZennoLix.Panda.Controls.MessageBox.Show(ManagerService.LangManager.Text("Text.Global.DisablePass"));

            }
            else
            {
                var confirmDialog = new ZenreVik.UI.Utility.WarningDialog(ManagerService.LangManager.Text("Text.GoogleService.Assertion"), ManagerService.LangManager.Text("Text.Global.Continue"),null);
                confirmDialog.Owner = this;
                if (confirmDialog.ShowDialog().GetValueOrDefault())
                {
                    ManagerService.GoogleServiceManager.Enable();
                }
                else
                {
                    return;
                }
            }
        }

        private void menuEnableRS232_Click(object sender, RoutedEventArgs e)
        {
            Playlist currentPlaylist = EditInfoManager.GetInstance().CurrentPlaylist;

            if (currentPlaylist == null)
            {
                return;
            }

            // The dialog is bound to the current playlist by its protocol name, GUID and name.
            // Nothing opens without a loaded playlist.
            RS232Dialog dlg = new RS232Dialog(currentPlaylist.SelectedRS232ProtcolName, currentPlaylist.GUID, RS232BindType.Playlist, currentPlaylist.Name);

            dlg.Owner = App.Current.MainWindow;
            
            dlg.ShowDialog();
        }

        private void menuPlaylistBackup_Click(object sender, RoutedEventArgs e)
        {
            // In the editor only the current playlist is backed up. On any other page the
            // multi-playlist dialog is shown over all playlists.
            if (this.CurrentPageViewModel is Page_TemplateEditor)
            {
              
                Page_TemplateEditor editorPage = this.CurrentPageViewModel as Page_TemplateEditor;
                editorPage.Close_edit_mode();

                /**
                 * Check if we have a playlist loaded
                 * */
                Playlist playlist = ManagerService.EditInfoManager.CurrentPlaylist;

                if (playlist != null)
                {
                    /**
                     * Check if playlist changed
                     * */
                    if (!playlist.ContentChanged)
                    {
                        // Without edits, the playlist is saved only if files changed on disk. With
                        // edits, only the template cache is saved here, and the playlist itself is
                        // saved once a folder is chosen.
                        IEnumerable<string> fileNames = playlist.UpdateFileModifyTime();

                        if (fileNames.Count() > 0)
                        {
                            playlist.Save();
                        }
                    }
                    else
                    {
                        /**
                         * These may be unsaved change
                         * */
                        ManagerService.TemplateManager.SaveCache();
                    }

                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                    System.Windows.Forms.DialogResult dr = dialog.ShowDialog();

                    if (dr == System.Windows.Forms.DialogResult.OK)
                    {
                        // Confirming the folder saves the playlist with any pending edits, without
                        // a prompt, before the backup dialog runs.
                        playlist.Save();

                        ZenreVik.UI.Utility.SinglePlaylistBackupDialog singlePlaylistBackupDialog = new ZenreVik.UI.Utility.SinglePlaylistBackupDialog(dialog.SelectedPath);
                        singlePlaylistBackupDialog.Owner = Application.Current.MainWindow;

                        if (!singlePlaylistBackupDialog.ShowDialog().GetValueOrDefault())
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                ZenreVik.UI.Utility.MultiPlaylistBackupDialog playlistBackupDialog = new ZenreVik.UI.Utility.MultiPlaylistBackupDialog(
                    ManagerService.PlaylistManager.Playlists,
                    ManagerService.Settings.LastBackupLocation
                    );

                playlistBackupDialog.Owner = Application.Current.MainWindow;

                if (!playlistBackupDialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // The chosen folder is remembered for the next backup, but only when the dialog
                // succeeds.
                ManagerService.Settings.LastBackupLocation = playlistBackupDialog.BackupFolder;

                playlistBackupDialog.Dispose();
                playlistBackupDialog = null;
            }
        }

        private void menuPlaylistImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // The filter lists only *.pls files, and several may be picked at once.
            openFileDialog.Filter = " | *.pls";
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                // The loader dialog receives every picked file and the playlist directory.
                ZenreVik.UI.Utility.PlaylistLoadDialog dialog = new ZenreVik.UI.Utility.PlaylistLoadDialog(openFileDialog.FileNames, ManagerService.Settings.PlaylistDir);
                dialog.Owner = this;
                dialog.ShowDialog();
            }
        }

        private void mnuTools_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Runs each time the Tools menu opens, so the RS232 header always reflects the current
            // playlist.
            Playlist currentPlaylist = EditInfoManager.GetInstance().CurrentPlaylist;

            if (currentPlaylist == null)
            {
                return;
            }

            if (currentPlaylist.IsRS232Enable)
            {
                // A playlist marked RS232-enabled keeps that state only while its protocol name is
                // set and still exists in RS232Manager.
                if (!string.IsNullOrEmpty(currentPlaylist.SelectedRS232ProtcolName)
                    &&
                    RS232Manager.GetInstance().CheckProtocolExist(currentPlaylist.SelectedRS232ProtcolName))
                {
                    menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Modify");
                }
                else
                {
                    menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Enable");
                    // Otherwise the playlist itself is switched back to disabled and its protocol
                    // name is cleared.
                    currentPlaylist.IsRS232Enable = false;
                    currentPlaylist.SelectedRS232ProtcolName = null;
                }
            }
            else
            {
                menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Enable");
            }
        }

        private void _update_google_service_control()
        {
            // The icon panel and account name appear only while the service is enabled. The
            // account text is empty otherwise.
            this.pnlGoogleDriveIcon.Visibility = ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            this.txAccount.Text = ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled ? ManagerService.GoogleServiceManager.Account : "";

            this._update_google_service_menuitem();
        }

        private void _update_google_service_menuitem()
        {
            if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
            {
                this.mnuGoogleService.Header = ManagerService.LangManager.Text("Menu.GoogleService.Disable");
                this.mnuGoogleService.IsEnabled = true;
            }
            else
            {
                // The localized enable text gets " (Beta)" appended. The menu item stays enabled
                // in both states.
                this.mnuGoogleService.Header = (ManagerService.LangManager.Text("Menu.GoogleService.Enable") + " (Beta)");
                this.mnuGoogleService.IsEnabled = true;
            }
        }

    }
}
