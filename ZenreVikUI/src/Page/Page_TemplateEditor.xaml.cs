/*
 * Drives the template editing page: it shows a scaled preview of the current presentation, tracks
 * which template element lies under the cursor, and places an editor over the element being
 * edited. Selection flows from mouse moves (FocusID) through clicks into CurrEditID, whose setter
 * picks the edit mode, hands a wrapper to EditInfoManager, hides the live element and refreshes
 * the option panel, which in turn rebuilds the overlay. TemplateManager and EditInfoManager
 * events, subscribed in Loaded and removed in Unloaded, drive reloads, thumbnail refreshes and
 * editor rebuilds, and several of them post their work to the Dispatcher first. Coordinates move
 * between preview pixels and template page units through the two conversion methods, and files
 * reach playloops through dialogs or drag and drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows.Markup;
using System.IO;
using System.Collections.Concurrent;
using ZennoLix.Panda.Controls;
using System.Linq.Expressions;
using ZennoLix.Sign;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.UI.Controls;
using ZenreVik.UI.Utility;
using ZenreVik.UI.Utility.Adapter;
using ZenreVik.UI.Utility.ItemEditor;
using ZenreVik.UI.Utility.OptionPanel;

namespace ZenreVik.UI.Page
{
    /// <summary>
    /// Page_Templateditor.xaml 的互動邏輯
    /// </summary>
    public partial class Page_TemplateEditor : System.Windows.Controls.UserControl, IPage, System.ComponentModel.INotifyPropertyChanged
    {
        #region public methods

        /// <summary>
        /// Rebuilds the whole page from EditInfoManager's current playlist and presentation,
        /// dropping any focus, editor and preview image first.
        /// </summary>
        public void Refresh()
        {
            this._loadEditData();
        }

        /// <summary>
        /// Runs when leaving the page. Edit mode is closed before TemplateManager.SaveCache, so no
        /// editor or text dialog is still open when the cache is written. The method never vetoes
        /// the switch and always returns true.
        /// </summary>
        public bool ConfirmSwitch(ZenreVik.UI.enumPage page)
        {
            #region 離開此頁面時
            #region 關閉任何編輯(Media,Text)選項
            this.Close_edit_mode();
            #endregion
            #region 將本頁面目前所記錄的 TemplateData 存回cache
            ManagerService.TemplateManager.SaveCache();
            #endregion
            #endregion
            return true;
        }
        /// <summary>
        /// Only Export is acted on: open editors and the text dialog are closed before the export
        /// goes ahead. Every other command is ignored.
        /// </summary>
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.Export:
                    #region 關閉任何編輯(Media,Text)選項
                    this.Close_edit_mode();
                    #endregion
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Answers whether Discard is available: args.result mirrors the current playlist's
        /// ContentChanged flag. The command is marked handled even without a playlist, and in that
        /// case result keeps whatever value the caller put in args.
        /// </summary>
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.Discrad:
                    ZennoLix.Sign.Model.Playlist currentPlaylist = ManagerService.EditInfoManager.CurrentPlaylist;
                    if (null != currentPlaylist)
                    {
                        args.result = currentPlaylist.ContentChanged;
                    }
                    args.handled = true;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that bindings to PreviewImage pick up a new thumbnail. Nothing
        /// happens when no listener is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Shortcut to the stored default screen-off slot. It is read anew on each access, so it
        /// reflects EditInfoManager's value at that moment.
        /// </summary>
        private ZennoLix.Sign.Manager.Utility.TimeSlotInfo defaultScreenOff
        {
            get
            {
                return ManagerService.EditInfoManager.DefaultScreenOff;
            }
        }

        #region PreviewImage

        /// <summary>
        /// Bound preview image of the current presentation. The setter disposes the image it held
        /// before it stores the new one, then notifies bindings. Assigning null simply clears the
        /// preview.
        /// </summary>
        public System.Drawing.Image PreviewImage
        {
            get { return _previewImage; }
            private set
            {
                if (null != _previewImage)
                {
                    _previewImage.Dispose();
                }
                _previewImage = value;
                this.OnPropertyChanged("PreviewImage");
            }
        }
        private System.Drawing.Image _previewImage;
        #endregion

        #region enum EditMode
        /// <summary>
        /// Edit state of the page. MediaItem and Logo blur and gray the preview under an overlay
        /// editor. Text shows the text dialog with a highlight. TextGroup is entered from Text only
        /// while the mouse is over the option panel, and it highlights every element of the text's
        /// group.
        /// </summary>
        private enum EditMode
        {
            None,
            MediaItem,
            Text,
            TextGroup,
            Logo
        }
        #endregion

        #region idlist
        /// <summary>
        /// 游標目前所在元件
        /// </summary>
        private string _strFocusID = string.Empty;

        /// <summary>
        /// Text之間有依附關係的元件，當游標移到text元件時，会將此訊息記錄在_listAffectedTextElement。
        /// 並在Text的編輯區內，高亮顯示。
        /// </summary>
        private List<FrameworkElement> _listAffectedTextElement = new List<FrameworkElement>();

        /// <summary>
        /// 点选元件时記錄當下FocusID，以作為判斷元件是否異動的依據
        /// </summary>
        private string _focusIDOnClicked = string.Empty;
        #endregion

        #region lockobj
        /// <summary>
        /// Guards _operation_update_thumbnail. TemplateManager_UpdateThumbnailEvent replaces that
        /// operation and _loadEditData clears it.
        /// </summary>
        private object lockobj_update_thumbnail = new object();

        /// <summary>
        /// 切換編輯模式時使用的鎖定物件
        /// </summary>
        private object lock_object_change_edit_mode = new object();
        #endregion

        #region UserControl members

        /// <summary>
        /// The blur used while an overlay editor is open is built once and frozen. This makes it
        /// read-only and lets it be shared by every later assignment to _imagePreview.Effect.
        /// </summary>
        public Page_TemplateEditor()
        {
            InitializeComponent();

            this.m_BlurEffect = new System.Windows.Media.Effects.BlurEffect();
            this.m_BlurEffect.RenderingBias = RenderingBias.Quality;
            this.m_BlurEffect.Radius = 10;
            this.m_BlurEffect.Freeze();
        }

        #region event handler

        /// <summary>
        /// Every subscription made here is removed one for one in UserControl_Unloaded, so a new
        /// handler needs its removal there too. The click timer is created after the data load, and
        /// each Loaded creates a fresh one.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            #region 註冊 TemplateManager 相關事件
            ManagerService.TemplateManager.LoadStartEvent += new LoadStartEventHandler(TemplateManager_LoadStartEvent);
            ManagerService.TemplateManager.LoadCompletedEvent += new LoadCompletedEventHandler(TemplateManager_LoadCompletedEvent);
            ManagerService.TemplateManager.UpdateThumbnailEvent += new ZennoLix.Sign.Manager.UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.TemplateManager.PlayloopChangedEvent += new PlayloopChangedEventHandler(TemplateManager_PlayloopChangedEvent);
            ManagerService.TemplateManager.PlayloopPreviewIndexChangedEvent += new PlayloopPreviewIndexChangedEventHandler(TemplateManager_PlayloopPreviewIndexChangedEvent);
            ManagerService.TemplateManager.PlayloopItemChangedEvent += new PlayloopItemChangedEventHandler(TemplateManager_PlayloopItemChangedEvent);
            ManagerService.TemplateManager.LogoChangedEvent += new LogoChangedEventHandler(TemplateManager_LogoChangedEvent);
            ManagerService.TemplateManager.BgmEnableChangedEvent += new BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.TemplateManager.TickerChangedEvent += new TickerChangedEventHandler(TemplateManager_TickerChangedEvent);
            #endregion
            #region 註冊 EditInfoManager 相關事件
            ManagerService.EditInfoManager.CurrentPresentationChanged += new EventHandler(EditInfoManager_CurrentPresentationChanged);
            #endregion
            #region 註冊 EditInfoManager 相關事件
            ManagerService.EditInfoManager.PlaylistUpdated += new EventHandler(EditInfoManager_PlaylistUpdated);
            #endregion
            #region 註冊 LangManager 相關事件
            ManagerService.LangManager.CultureChanged += new EventHandler(LangManager_CultureChanged);
            #endregion

            #region 初始化時間選項
            this._clear_screenOff_panel();
            #endregion

            #region 根據 EditInfoManager 保有的資訊來呼叫 TemplateManager 來編輯
            this._loadEditData();
            #endregion
            this.ToolPanel.ShowDetail = true;
            // Background-priority timer of 150 ms that delays single-click handling, so a double
            // click arriving within that window can still cancel it (see btnFocus_Click).
            this._clickWaitTimer = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Threading.Dispatcher.CurrentDispatcher);
            this._clickWaitTimer.Tick += new EventHandler(mouseWaitTimer_Tick);
            this._clickWaitTimer.Interval = TimeSpan.FromMilliseconds(150);
        }

        /// <summary>
        /// Removing handlers through new delegate instances works because delegate equality
        /// compares target and method. Clearing edit mode and focus here also makes the hidden
        /// edited element visible again, through the CurrEditID setter.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ManagerService.TemplateManager.LoadStartEvent -= new LoadStartEventHandler(TemplateManager_LoadStartEvent);
            ManagerService.TemplateManager.LoadCompletedEvent -= new LoadCompletedEventHandler(TemplateManager_LoadCompletedEvent);
            ManagerService.TemplateManager.UpdateThumbnailEvent -= new ZennoLix.Sign.Manager.UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.TemplateManager.PlayloopChangedEvent -= new PlayloopChangedEventHandler(TemplateManager_PlayloopChangedEvent);
            ManagerService.TemplateManager.PlayloopPreviewIndexChangedEvent -= new PlayloopPreviewIndexChangedEventHandler(TemplateManager_PlayloopPreviewIndexChangedEvent);
            ManagerService.TemplateManager.PlayloopItemChangedEvent -= new PlayloopItemChangedEventHandler(TemplateManager_PlayloopItemChangedEvent);
            ManagerService.TemplateManager.LogoChangedEvent -= new LogoChangedEventHandler(TemplateManager_LogoChangedEvent);
            ManagerService.TemplateManager.BgmEnableChangedEvent -= new BgmChangedEventHandler(TemplateManager_BgmEnableChangedEvent);
            ManagerService.TemplateManager.TickerChangedEvent -= new TickerChangedEventHandler(TemplateManager_TickerChangedEvent);
            ManagerService.EditInfoManager.CurrentPresentationChanged -= new EventHandler(EditInfoManager_CurrentPresentationChanged);
            ManagerService.EditInfoManager.PlaylistUpdated -= new EventHandler(EditInfoManager_PlaylistUpdated);
            ManagerService.LangManager.CultureChanged -= new EventHandler(LangManager_CultureChanged);
            this.Close_edit_mode();
            this.FocusID = string.Empty;
        }

        /// <summary>
        /// Any change of presentation reloads the page from scratch.
        /// </summary>
        private void EditInfoManager_CurrentPresentationChanged(object sender, EventArgs e)
        {
            this._loadEditData();
        }

        /// <summary>
        /// The work is posted to the Dispatcher. CurrEditID is read now and passed as the argument,
        /// so the editor that reopens is the one being edited when the event arrived, even if the
        /// selection changes before the callback runs.
        /// </summary>
        private void EditInfoManager_PlaylistUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action<string>((string elementID) =>
            {
                // Order: rebuild the playloop cache, reposition the video icon, then reopen the
                // editor. _resetMediaItemEdit does nothing when the captured ID is empty.
                this._prepare_playloop_data();
                this._showHideVideoIcon();
                this._resetMediaItemEdit(elementID);
            }), CurrEditID);
        }

        /// <summary>
        /// On a language switch the option panel relabels itself. When the element being edited is
        /// a playloop, its wrapper is told as well.
        /// </summary>
        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            #region 儀表板
            this._option_panel.CultureChanged();
            #endregion
            #region 更新目前編輯的多媒體顯示物件
            object obj = ManagerService.EditInfoManager.CurrEditElementMetaData;
            if (obj is WrapPlayloop)
            {
                (obj as WrapPlayloop).CultureChanged();
            }
            #endregion
        }
        #endregion
        #endregion

        #region private methods
        /// <summary>
        /// 开启編輯區
        /// </summary>
        private void _loadEditData()
        {
            // clear operation
            // This is the same lock as in TemplateManager_UpdateThumbnailEvent. That handler
            // only posts work to the Dispatcher, so it can be raised from another thread.
            // Dropping the reference does not abort a refresh that is already queued, and that
            // refresh can still run after this reload.
            lock (this.lockobj_update_thumbnail)
            {
                _operation_update_thumbnail = null;
            }

            #region clear data
            #region clear image preview
            // Clearing goes through _setImageSource(null), which also removes the text highlights.
            this._clear_ImagePreviewSource();
            #endregion
            #region clear edit area
            // Close_edit_mode empties CurrEditID, and that restores the visibility of the element
            // that was hidden while being edited.
            this.Close_edit_mode();
            #endregion
            #region clear focus
            this.FocusID = string.Empty;
            #endregion
            #endregion

            #region update option panel
            // CurrEditID is empty at this point, so the option panel receives an empty ID and the
            // overlays are laid out again.
            this._updateOptionPanel();
            #endregion

            #region get current edit playlist
            Playlist currplaylist = ManagerService.EditInfoManager.CurrentPlaylist;
            if (null != currplaylist)
            {
                #region get current edit presentation
                Presentation currpresentation = ManagerService.EditInfoManager.CurrentPresentation;
                // A missing or screen-off presentation cannot be edited. The manager is asked to
                // move to a valid one and this pass ends without opening a template. If that move
                // raises CurrentPresentationChanged, its handler runs this method again.
                if (null == currpresentation || currpresentation.IsScreenOff)
                {
                    ManagerService.EditInfoManager.ChangeCurrentPresentationToValid();
                    return;
                }
                #endregion


                #region template special preference
                // The tool panel is shown only for the plain (None) template type.
                if (currpresentation.TemplateSpecialType == ZennoLix.Sign.Model.TemplateSpecialType.None)
                {
                    this.ToolPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.ToolPanel.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 更新音量顯示值
                // Volume, screen-off panel and slide counter are refreshed before the template
                // opens, so they already show the new playlist.
                this._update_volumectrl();
                #endregion
                #region 更新重播起始時間顯示值
                this._updateScreenOffPanel();
                #endregion
                #region 更新 presentation 資訊
                this._update_presentations_info();
                #endregion

                #region 開啟範本
                // The page follows the load through the TemplateManager load events subscribed in
                // Loaded. The playlist's FuncFilter is passed along with the presentation.
                ManagerService.TemplateManager.Open(currpresentation, ManagerService.EditInfoManager.CurrentPlaylist.FuncFilter);
                #endregion
                // Shows the presentation's stored thumbnail now. Later UpdateThumbnailEvent calls
                // replace it.
                this._setImagePreviewSource();
            }
            #endregion
        }

        /// <summary>
        /// Resets both time pickers to the stored default screen-off begin and end times.
        /// </summary>
        private void _clear_screenOff_panel()
        {
            this.timeScreenOffBegin2.Value = defaultScreenOff.BeginTime;
            this.timeScreenOffEnd2.Value = defaultScreenOff.EndTime;
        }

        /// <summary>
        /// The screen-off panel belongs only to the default time slot. When the default screen-off
        /// is enabled, the pickers are reloaded from the stored slot. When it is disabled, the
        /// pickers keep whatever they were showing.
        /// </summary>
        private void _updateScreenOffPanel()
        {
            if (ManagerService.EditInfoManager.CurrentTimeSlot.IsDefault)
            {
                this.panelScreenOff.Visibility = Visibility.Visible;
                this.ckboxScreenOff.IsChecked = ManagerService.EditInfoManager.IsEnableDefaultScreenOff;
                if (this.ckboxScreenOff.IsChecked == true)
                {
                    this._clear_screenOff_panel();
                    return;
                }
            }
            else
            {
                this.panelScreenOff.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a "current / total" counter only when there is more than one presentation. For
        /// example, index 0 of 3 presentations displays "1 / 3".
        /// </summary>
        private void _update_presentations_info()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<Presentation> presentations = ManagerService.EditInfoManager.Presentations;
            if (presentations.Count > 1)
            {
                this.tbCurrSlide.Text = string.Format("{0} / {1}", this.CurrPresentationIndex + 1, presentations.Count);
                this.pnlPresentations.Visibility = Visibility.Visible;
            }
            else
            {
                this.pnlPresentations.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Zero-based position of the current presentation in EditInfoManager's list. It is -1 when
        /// the presentation is not in the list, and the counter would then show 0.
        /// </summary>
        private int CurrPresentationIndex
        {
            get
            {
                return ManagerService.EditInfoManager.Presentations.IndexOf(ManagerService.EditInfoManager.CurrentPresentation);
            }
        }

        #region TemplateManager events

        /// <summary>
        /// The start of a template load is posted to the Dispatcher instead of being handled here.
        /// </summary>
        private void TemplateManager_LoadStartEvent()
        {
            this.Dispatcher.BeginInvoke(new LoadStartCallback(_templateLoadStart), null); ;
        }

        /// <summary>
        /// While a presentation loads, the focus button, video icon and overlays are removed and
        /// the tool panel content is disabled, so nothing can be picked or edited until loading
        /// completes. The progress-bar command is then asked to show the bar.
        /// </summary>
        private void _templateLoadStart()
        {
            //載入最新Presentation時, 先暫時設定預留位置不可使用
            this.btnFocus.Visibility = Visibility.Hidden;

            this.panelVideoIcon.Visibility = Visibility.Hidden;
            this.Close_edit_mode();

            if (null != this.ToolPanel.OpenPanelContent)
            {
                this.ToolPanel.OpenPanelContent.IsEnabled = false;
            }

            #region display unavailable cursor

            System.Windows.Input.ICommand command = Commands.ShowHideProgressBar;
            if (command.CanExecute(true))
            {
                command.Execute(true);
            }

            #endregion
        }

        private delegate void LoadStartCallback();

        /// <summary>
        /// Load completion is also posted to the Dispatcher.
        /// </summary>
        private void TemplateManager_LoadCompletedEvent()
        {
            this.Dispatcher.BeginInvoke(new LoadCompletedCallback(_presentationLoadCompleted), null);
        }

        /// <summary>
        /// Completes a load. The three setting controls are created on first use and reused
        /// afterwards. Their visibility follows the presentation type, fresh data wrappers replace
        /// the old ones, and the tool panel is assembled once and enabled again. The video icon and
        /// playloop cache are refreshed before the progress bar is hidden.
        /// </summary>
        private void _presentationLoadCompleted()
        {
            #region 準備 PresentationSetting
            // 準備 DefaultPresentationSetting 與 InteractivityPresentationSetting
            if (null == this._ctrlDefaultPresentationSetting)
            {
                this._ctrlDefaultPresentationSetting = new CtrlDefaultPresentationSetting();
                this._ctrlDefaultPresentationSetting.MouseDoubleClick += new MouseButtonEventHandler(_ctrlDefaultPresentationSetting_MouseDoubleClick);
            }
            if (null == this._ctrlInteractivityPresentationSetting)
            {
                this._ctrlInteractivityPresentationSetting = new CtrlInteractivityPresentationSetting();
                this._ctrlInteractivityPresentationSetting.MouseDoubleClick += new MouseButtonEventHandler(_ctrlInteractivityPresentationSetting_MouseDoubleClick);
            }
            if (null == this._ctrlPresentationContent)
            {
                this._ctrlPresentationContent = new ZenreVik.UI.Utility.PresentationSetting();
            }
            // 分別根據 presentation 類型來呈現訊息
            switch (ManagerService.EditInfoManager.CurrentPresentType)
            {
                // Default type: slide options appear only when EditInfoManager reports more than
                // one slide. Interactivity options are always hidden.
                case ZennoLix.Sign.Manager.EditInfoManager.PresentationType.Default:
                    #region 在 _ctrlPresentationContent 關聯 OptionPanel
                    // 呈現 幻燈片 選項
                    if (1 < ManagerService.EditInfoManager.Slides.Count())
                    {
                        this._ctrlDefaultPresentationSetting.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this._ctrlDefaultPresentationSetting.Visibility = Visibility.Collapsed;
                    }
                    // 隱藏 互動 選項
                    this._ctrlInteractivityPresentationSetting.Visibility = Visibility.Collapsed;
                    #endregion
                    break;
                case ZennoLix.Sign.Manager.EditInfoManager.PresentationType.Interactivity:
                    #region 在 _ctrlPresentationContent 關聯 OptionPanel
                    // 呈現 互動 選項
                    this._ctrlInteractivityPresentationSetting.Visibility = Visibility.Visible;

                    // 隱藏 幻燈片 選項 
                    this._ctrlDefaultPresentationSetting.Visibility = Visibility.Collapsed;
                    #endregion
                    break;
                // None hides both option controls, and only the generic presentation content stays
                // visible.
                case ZennoLix.Sign.Manager.EditInfoManager.PresentationType.None:
                    this._ctrlDefaultPresentationSetting.Visibility = Visibility.Collapsed;
                    this._ctrlInteractivityPresentationSetting.Visibility = Visibility.Collapsed;
                    break;
            }
            this._ctrlPresentationContent.Visibility = Visibility.Visible;
            // Each visible control gets a new wrapper for the current slide. The old DataContext
            // is disposed first when it implements IDisposable, so the previous wrapper is
            // released before it is replaced.
            if (Visibility.Visible == this._ctrlDefaultPresentationSetting.Visibility)
            {
                (this._ctrlDefaultPresentationSetting.DataContext as IDisposable)?.Dispose();
                this._ctrlDefaultPresentationSetting.DataContext = new WrapSlideInfo(ManagerService.EditInfoManager.CurrentSlide);
            }
            if (Visibility.Visible == this._ctrlInteractivityPresentationSetting.Visibility)
            {
                (this._ctrlInteractivityPresentationSetting.DataContext as IDisposable)?.Dispose();
                this._ctrlInteractivityPresentationSetting.DataContext = new WrapInteractivityInfo(
                    ManagerService.EditInfoManager.CurrentSlide, 
                    ManagerService.EditInfoManager.CurrentInteractivity
                    );
            }
            this._ctrlPresentationContent.Refresh();
            // The panel content is built only on the first completed load. Later loads reuse the
            // same StackPanel holding the three controls.
            if (null == this.ToolPanel.OpenPanelContent)
            {
                StackPanel panel = new StackPanel();
                panel.Children.Add(this._ctrlDefaultPresentationSetting);
                panel.Children.Add(this._ctrlInteractivityPresentationSetting);
                panel.Children.Add(this._ctrlPresentationContent);
                this.ToolPanel.OpenPanelContent = new ContentControl()
                {
                    Content = panel
                };
            }
            // Undoes the disabling done in _templateLoadStart.
            this.ToolPanel.OpenPanelContent.IsEnabled = true;
            #endregion
            #region display or hide wait mouse cursor
            this._showHideVideoIcon();
            #endregion
            #region prepare playloop data
            this._prepare_playloop_data();
            #endregion

            #region displace available cursor

            // Passing false to ShowHideProgressBar hides the bar that _templateLoadStart showed by
            // passing true.
            System.Windows.Input.ICommand command = Commands.ShowHideProgressBar;
            if (command.CanExecute(false))
            {
                command.Execute(false);
            }
            #endregion
        }

        private delegate void LoadCompletedCallback();

        /// <summary>
        /// Rebuilds the _dicPlayloop cache that drag and drop on the focus button relies on, one
        /// wrapper per element. A missing or screen-off presentation leaves the cache untouched.
        /// Non-playloop IDs are skipped inside _update_playloop_data.
        /// </summary>
        private void _prepare_playloop_data()
        {
            Presentation currpresentation = ManagerService.EditInfoManager.CurrentPresentation;
            if (null != currpresentation && !currpresentation.IsScreenOff)
            {
                foreach (var id in currpresentation.ElementIDs)
                {
                    this._update_playloop_data(id);
                }
            }
        }

        /// <summary>
        /// Double-clicking the slide settings opens the slide dialog for the wrapper held in that
        /// control's DataContext.
        /// </summary>
        private void _ctrlDefaultPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapSlideInfo wsld = (sender as Control).DataContext as WrapSlideInfo;
            this._show_set_slide_dialog(wsld);
        }

        private void _show_set_slide_dialog(WrapSlideInfo wsld)
        {
            SlideSettingDialog dlg = new SlideSettingDialog(wsld);
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            // Only an explicit false result skips the update. A true or null dialog result commits
            // wsld.Content to EditInfoManager.
            if (false == dlg.ShowDialog()) return;
            ManagerService.EditInfoManager.UpdateSlide(wsld.Content);
        }

        private void _ctrlInteractivityPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           WrapInteractivityInfo w = (sender as Control).DataContext as WrapInteractivityInfo;
           this._do_set_interactivity(w);
        }

        /// <summary>
        /// Commits the edited interactivity only when the dialog was not cancelled.
        /// </summary>
        private void _do_set_interactivity(WrapInteractivityInfo w)
        {
            if (this._show_set_interactivity_dialog(w))
            {
                ManagerService.EditInfoManager.UpdateInteractivity(w.Content);
            }
        }

        /// <summary>
        /// Returns false only for a false dialog result. A true or null result counts as accepted.
        /// </summary>
        private bool _show_set_interactivity_dialog(WrapInteractivityInfo wact)
        {
            InteractivitySettingDialog dlg = new InteractivitySettingDialog(wact);
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            if (false == dlg.ShowDialog())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only thumbnails of the current presentation matter. Under the lock, the refresh is only
        /// posted to the Dispatcher and is not run here.
        /// </summary>
        private void TemplateManager_UpdateThumbnailEvent(object sender, UpdateThumbnailEventArgs e)
        {
           if (e.Information.id.Equals(ManagerService.EditInfoManager.CurrentPresentation.UUID))
            {
                lock (this.lockobj_update_thumbnail)
                {
                    _invoke_update_thumbnail(this._setImagePreviewSource, ref this._operation_update_thumbnail);
                }
            }
          
        }
        /// <summary>
        /// Coalesces refreshes. A queued refresh that has not completed is aborted before the new
        /// one is posted, so a burst of updates leaves at most one pending refresh. The new
        /// operation is written back through the ref parameter.
        /// </summary>
        private void _invoke_update_thumbnail(UpdateThumbnailCallback callback, ref DispatcherOperation operation)
        {
            if (null != operation && operation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                operation.Abort();
            }
            operation = this.Dispatcher.BeginInvoke(callback);
        }

        private delegate void UpdateThumbnailCallback();

        /// <summary>
        /// A structural change to a playloop. The overlay is rebuilt only if that playloop is being
        /// edited, while the video icon and the cached wrapper are refreshed regardless.
        /// </summary>
        private void TemplateManager_PlayloopChangedEvent(string strID)
        {
            if (this.CurrEditID == strID)
            {
                this._resetMediaItemEdit(strID);
            }
            this._showHideVideoIcon();
            this._update_playloop_data(strID);
        }

        /// <summary>
        /// The previewed item of a playloop switched, so an open editor for that playloop is
        /// rebuilt to show the new item.
        /// </summary>
        private void TemplateManager_PlayloopPreviewIndexChangedEvent(string strID)
        {
            if (this.CurrEditID == strID)
            {
                this._resetMediaItemEdit(strID);
            }
        }

        /// <summary>
        /// An item changed inside a playloop. The editor is rebuilt only when the changed index is
        /// the one being previewed: while item 2 is previewed, a change to item 5 leaves the editor
        /// alone. The cache entry is refreshed in every case.
        /// </summary>
        private void TemplateManager_PlayloopItemChangedEvent(string strID, int index)
        {
            if (CurrEditID == strID && index == ManagerService.TemplateManager.GetCurrPreviewIndex(strID))
            {
                this._resetMediaItemEdit(strID);
            }
            this._update_playloop_data(strID);
        }

        /// <summary>
        /// Turning the logo on focuses the element with the fixed ID "logo" and opens its editor.
        /// Turning it off ends editing only if the logo is what is being edited.
        /// </summary>
        private void TemplateManager_LogoChangedEvent(string strID)
        {
            if (ManagerService.TemplateManager.IsLogoEnabled)
            {
                this.FocusID = "logo";
                this._showMediaItemEdit(this.FocusID);
            }
            else
            {
                if (ELEMENT_TYPE.Logo == ManagerService.TemplateManager.GetElementType(CurrEditID))
                {
                    this.FocusID = string.Empty;
                    this._hideMediaItemEdit();
                }
            }
        }

        /// <summary>
        /// Background music was toggled, so the current editor, if there is one, is rebuilt. An
        /// empty CurrEditID makes this a no-op.
        /// </summary>
        private void TemplateManager_BgmEnableChangedEvent(string strID)
        {
            this._resetMediaItemEdit(CurrEditID);
        }
        /// <summary>
        /// Ticker toggled: any focus or editor on the ticker is dropped first. When the ticker is
        /// now on but has no items, the user picks a mode and a file at once. If that does not end
        /// in a successful append (cancelled dialog, no file, or AppendFiles returning false), the
        /// ticker is switched off again.
        /// </summary>
        private void TemplateManager_TickerChangedEvent(string strID)
        {
            if (strID == FocusID)
            {
                FocusID = string.Empty;
            }
            if (strID == CurrEditID)
            {
                _hideMediaItemEdit();
            }
            if (ManagerService.TemplateManager.IsTickerEnable)
            {
                ReadonlyPlayloop playloop = ManagerService.TemplateManager.GetPlayloop(strID);
                if (0 >= playloop.Items.Count)
                {
                    // Making the ticker the edit element creates its WrapPlayloop in
                    // EditInfoManager, and that wrapper is what receives the file.
                    this.CurrEditID = strID;
                    WrapPlayloop wpl = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                    if (null == wpl)
                    {
                        return;
                    }
                    TickerModeDialog dlg = new TickerModeDialog();
                    dlg.Owner = System.Windows.Application.Current.MainWindow;
                    bool result = false;
                    if (true == dlg.ShowDialog())
                    {
                        List<Type> confineTypeList = new List<Type>();
                        // TextFile mode accepts only ticker text files. Any other mode limits the
                        // picker to widgets.
                        switch (dlg.TickerMode)
                        {
                            case TickerMode.TextFile:
                                confineTypeList.Add(typeof(TickerPlayitem));
                                break;
                            default:
                                confineTypeList.Add(typeof(WidgetPlayitem));
                                break;
                        }

                        string file = this._select_file(strID, confineTypeList);
                        if (!string.IsNullOrEmpty(file))
                        {
                            List<string> filelist = new List<string>();
                            filelist.Add(file);
                            if (confineTypeList.Count > 0)
                            {
                                result = wpl.AppendFiles(confineTypeList, filelist);
                            }
                            else
                            {
                                result = wpl.AppendFiles(filelist);
                            }
                        }
                    }
                    if (!result)
                    {
                        ManagerService.TemplateManager.IsTickerEnable = false;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 更新 FocusID 並重新顯示媒體編輯區
        /// </summary>
        /// <param name="strID"></param>
        private void _resetMediaItemEdit(string strID)
        {
            // Empty IDs are ignored, so callers may pass CurrEditID even when nothing is being
            // edited. Otherwise focus moves to the element and its overlay editor is built again
            // from current data.
            if (string.IsNullOrEmpty(strID))
            {
                return;
            }
            this.FocusID = strID;
            this._showMediaItemEdit(strID);
        }

        /// <summary>
        /// Fires once the double-click window has passed without a double click. The timer is
        /// stopped, so it acts only once per click.
        /// </summary>
        private void mouseWaitTimer_Tick(object sender, EventArgs e)
        {
            this._clickWaitTimer.Stop();
            this._handle_one_click_event();
        }

        /// <summary>
        /// Acts on the element under the cursor. While a modal editor is waiting, the click only
        /// makes it hint. Text opens the text dialog. A playloop with nothing edited becomes
        /// CurrEditID, and the setter leads through _updateOptionPanel to its editor; in an edit
        /// mode the editor is rebuilt for it directly. A logo opens its editor, and anything else
        /// ends editing.
        /// </summary>
        private void _handle_one_click_event()
        {
            // 有訊息提示時，只做提示不動作
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                ManagerService.ViewManager.ModalControl.Hint();
                return;
            }

            switch (ManagerService.TemplateManager.GetElementType(this.FocusID))
            {
                case ELEMENT_TYPE.Text:
                    #region 点选文字元件
                    this._showTextEditDialog();
                    #endregion
                    break;
                case ELEMENT_TYPE.Playloop:
                    #region 点选 playloop
                    if (Page_TemplateEditor.EditMode.None == this.CurrEditMode)
                    {
                        this.CurrEditID = this.FocusID;
                    }
                    else
                    {
                        this._showMediaItemEdit(this.FocusID);
                    }
                    #endregion
                    break;
                case ELEMENT_TYPE.Logo:
                    #region 点选 logo
                    this._showMediaItemEdit(this.FocusID);
                    #endregion
                    break;
                default:
                    #region 其他目前皆不支援，因此关闭编辑模式
                    this.Close_edit_mode();
                    #endregion
                    break;
            }
            // Cleared last, so that mouse moves can update FocusID again.
            this._duringSelection = false;
        }

        /// <summary>
        /// Marks a selection in progress, so mouse moves stop changing FocusID, and remembers the
        /// focused ID for a possible double click. With nothing being edited, the action waits for
        /// the 150 ms timer. In an edit mode it runs at once.
        /// </summary>
        private void btnFocus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this._duringSelection = true;
            this._focusIDOnClicked = this.FocusID;
            if (Page_TemplateEditor.EditMode.None == CurrEditMode)
            {
                this._clickWaitTimer.Start();
            }
            else
            {
                this._handle_one_click_event();
            }
        }

        /// <summary>
        /// A double click cancels the pending single-click action and, for a playloop, opens its
        /// previewed item in the associated Windows program. It uses the ID recorded at the click,
        /// because FocusID may have moved since then.
        /// </summary>
        private void btnFocus_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this._clickWaitTimer.Stop();
            #region double click
            switch (ManagerService.TemplateManager.GetElementType(_focusIDOnClicked))
            {
                case ELEMENT_TYPE.Playloop:
                    this._open_playitem_by_windows_program(this._focusIDOnClicked);
                    break;
                default:
                    break;
            }
            #endregion
            e.Handled = true;
            this._duringSelection = false;
        }

        /// <summary>
        /// Nothing happens when the playloop has no previewed item, or when its wrapper reports
        /// that the item cannot be opened by a Windows program.
        /// </summary>
        private void _open_playitem_by_windows_program(string id)
        {
            Playitem item = ManagerService.TemplateManager.GetCurrPreviewPlayItem(id);
            if (null != item)
            {
                WrapPlayitem wit = WrapPlayitem.GenerateWrapPlayitem(item, FocusID);
                if (wit.CanOpenedByWindowsProgram)
                {
                    wit.OpenByWindowsProgram();
                }
            }
        }

        /// <summary>
        /// Applies the open editor's result. For images the target item is the playloop's previewed
        /// item or the logo's item, and a null item ends the method without saving.
        /// </summary>
        private void _mediaItemEdit_SaveClickEvent()
        {
            #region apply preference
            if (this.m_MediaItemEditor is ZenreVik.UI.Utility.ItemEditor.ImageEditor)
            {
                #region image editor
                ELEMENT_TYPE type = ManagerService.TemplateManager.GetElementType(CurrEditID);
                #region get current playitem
                ImagePlayitem playitem = null;
                if (ELEMENT_TYPE.Playloop == type)
                {
                    playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(CurrEditID) as ImagePlayitem;
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    playitem = ManagerService.TemplateManager.GetLogo(CurrEditID).Item;
                }
                if (null == playitem)
                {
                    return;
                }
                #endregion
                ZenreVik.UI.Utility.ItemEditor.ImageEditor editor = this.m_MediaItemEditor as ZenreVik.UI.Utility.ItemEditor.ImageEditor;
                switch (editor.Fill)
                {
                    case ZennoLix.Sign.Model.Playloops.FillOption.Crop:
                        // Crop maps the image's on-screen corners into page units. The preview's
                        // centering offset is subtracted first, because _convertImagePtToBrowser
                        // expects coordinates relative to _imagePreview. Width is the image's span
                        // in page units. LeftTop stores where the element's top-left corner sits
                        // inside the image: an element at (100, 50) over an image at (80, 30)
                        // gives (20, 20).
                        System.Drawing.Point ptImageLeftTop = this._convertImagePtToBrowser(
                            new Point(
                            Canvas.GetLeft(editor) + editor.WholeImage.Left - ((_imagePreviewPanel.Width - _imagePreview.ActualWidth) / 2),
                            Canvas.GetTop(editor) + editor.WholeImage.Top - ((_imagePreviewPanel.Height - _imagePreview.ActualHeight) / 2)
                            ));
                        System.Drawing.Point ptImageRightBottom = this._convertImagePtToBrowser(
                            new Point(
                            Canvas.GetLeft(editor) + editor.WholeImage.Right - ((_imagePreviewPanel.Width - _imagePreview.ActualWidth) / 2),
                            Canvas.GetTop(editor) + editor.WholeImage.Top - ((_imagePreviewPanel.Height - _imagePreview.ActualHeight) / 2)
                            ));
                        System.Drawing.Rectangle rectComponent = ManagerService.TemplateManager.GetElementRect(CurrEditID);
                        System.Drawing.Point ptComponentLeftTop = new System.Drawing.Point(rectComponent.Left, rectComponent.Top);

                        playitem.FillOption = ZennoLix.Sign.Model.Playloops.FillOption.Crop;
                        playitem.Width = ptImageRightBottom.X - ptImageLeftTop.X;
                        playitem.LeftTop = new System.Drawing.Point(ptComponentLeftTop.X - ptImageLeftTop.X, ptComponentLeftTop.Y - ptImageLeftTop.Y);
                        break;
                    // Fit and stretch only record the option. Width and offset keep their previous
                    // values.
                    case ZennoLix.Sign.Model.Playloops.FillOption.Fit:
                    case ZennoLix.Sign.Model.Playloops.FillOption.Strech:
                        playitem.FillOption = editor.Fill;
                        break;
                }
                // Write-back depends on the source. Playloop items replace the previewed index
                // through the wrapper, and logos go through SetLogo.
                if (ELEMENT_TYPE.Playloop == type)
                {
                    WrapPlayloop wplayloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                    if (null != wplayloop)
                    {
                        wplayloop.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(CurrEditID), playitem);
                    }
                }
                else if (ELEMENT_TYPE.Logo == type)
                {
                    ManagerService.TemplateManager.SetLogo(CurrEditID, playitem);
                }
                // After saving, the editor is rebuilt when the option panel is showing. Otherwise
                // editing closes.
                if (Visibility.Visible == this._option_panel.Visibility)
                {
                    this._resetMediaItemEdit(CurrEditID);
                }
                else
                {
                    this._hideMediaItemEdit();
                }
                #endregion
            }
            else if (this.m_MediaItemEditor is ZenreVik.UI.Utility.ItemEditor.VideoEditor)
            {
                #region video editor
                // Video-like items carry only a fill option. Each of the three concrete types gets
                // it, and the item then replaces the previewed index. Any other item type is
                // written back unchanged.
                ZenreVik.UI.Utility.ItemEditor.VideoEditor editor = this.m_MediaItemEditor as ZenreVik.UI.Utility.ItemEditor.VideoEditor;
                Playitem playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(CurrEditID);
                if (playitem is VideoPlayitem)
                {
                    (playitem as VideoPlayitem).FillOption = editor.Fill;
                }
                else if (playitem is VideoinPlayitem)
                {
                    (playitem as VideoinPlayitem).FillOption = editor.Fill;
                }
                else if (playitem is PowerPointPlayitem)
                {
                    (playitem as PowerPointPlayitem).FillOption = editor.Fill;
                }
                WrapPlayloop wplayloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
                if (null != wplayloop)
                {
                    wplayloop.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(CurrEditID), playitem);
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Swaps the previewed item of a playloop, or the logo image, for a new one. Videoin needs
        /// no file. Widgets and logos limit the file dialog to one type, and any other type leaves
        /// the list empty so the dialog offers the playloop's own extensions. When no item results
        /// (cancel, failed generation, no wrapper), nothing changes.
        /// </summary>
        private void _change_current_playitem(string strID, Type type)
        {
            ELEMENT_TYPE eType = ManagerService.TemplateManager.GetElementType(strID);
            WrapPlayloop wplayloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            Playitem newPlayitem = null;
            if (typeof(VideoinPlayitem) == type)
            {
                #region Direct Input
                newPlayitem = new VideoinPlayitem();
                #endregion
            }
            else
            {
                #region 開啟檔案
                List<Type> confineTypeList = new List<Type>();
                if (typeof(WidgetPlayitem) == type)
                {
                    confineTypeList.Add(typeof(WidgetPlayitem));
                }
                else if (eType == ELEMENT_TYPE.Logo)
                {
                    confineTypeList.Add(typeof(ImagePlayitem));
                }
                string file = this._select_file(strID, confineTypeList);

                if (!string.IsNullOrEmpty(file))
                {
                    if (eType == ELEMENT_TYPE.Logo)
                    {
                        newPlayitem = WrapPlayitem.GeneratePlayitemByFile(strID, confineTypeList, file);
                    }
                    else if (wplayloop != null)
                    {
                        WrapPlayitem wItem = null;
                        if (confineTypeList.Count > 0)
                        {
                            if (wplayloop.GenerateWrapPlayitem(ref wItem, confineTypeList, file))
                            {
                                newPlayitem = wItem.Item;
                            }
                        }
                        else
                        {
                            if (wplayloop.GenerateWrapPlayitem(ref wItem, file))
                            {
                                newPlayitem = wItem.Item;
                            }
                        }

                    }
                }
                #endregion
            }

            if (null == newPlayitem)
            {
                return;
            }

            #region replace current item
            // With no valid preview index (a negative value) the item is appended instead of
            // replacing one.
            if (ELEMENT_TYPE.Playloop == eType)
            {
                int currindex = ManagerService.TemplateManager.GetCurrPreviewIndex(strID);
                if (0 <= currindex)
                {
                    wplayloop.ReplacePlayitem(currindex, newPlayitem);
                }
                else
                {
                    wplayloop.AppendPlayitem(newPlayitem);
                }
                this._showHideVideoIcon();
            }
            else if (ELEMENT_TYPE.Logo == eType)
            {
                ManagerService.TemplateManager.SetLogo(strID, newPlayitem as ImagePlayitem);
            }
            #endregion
            // The editor is rebuilt when the option panel is shown. Otherwise a playloop editor
            // closes, while the logo editor stays open.
            if (Visibility.Visible == this._option_panel.Visibility)
            {
                this._resetMediaItemEdit(strID);
            }
            else if (eType != ELEMENT_TYPE.Logo)
            {
                this._hideMediaItemEdit();
            }

        }

        /// <summary>
        /// Shows the open-file dialog and returns the chosen path, or an empty string on cancel.
        /// The filter starts as a label followed by "|". For widgets, InitialDirectory points to
        /// the widget folder under the internal content directory, and the label is set only if it
        /// is still empty. Any restricted type other than widget, ticker or image throws
        /// NotSupportedException.
        /// </summary>
        private string _select_file(string strID, List<Type> listConfineType)
        {
            List<string> listExt = new List<string>();
            OpenFileDialog ofDlg = new OpenFileDialog();
            if (listConfineType.Count > 0)
            {
                foreach (Type type in listConfineType)
                {
                    if (type == typeof(WidgetPlayitem))
                    {
                        foreach (string ext in WidgetPlayitem.SupportFileExtension)
                        {
                            // Extensions are lower-cased before they are handed to
                            // GetOpenFileFilter.
                            listExt.Add(ext.ToLower());
                        }
                        ofDlg.InitialDirectory = Path.Combine(ManagerService.Settings.InternalContentDir, "widget");
                        if (string.IsNullOrEmpty(ofDlg.Filter))
                        {
                            ofDlg.Filter = string.Format("{0}|", "Widget Files");
                        }
                    }
                    else if (type == typeof(TickerPlayitem))
                    {
                        foreach (string ext in TickerPlayitem.SupportFileExtension)
                        {
                            listExt.Add(ext.ToLower());
                        }
                        ofDlg.Filter = string.Format("{0}|", "Media Files");
                    }
                    else if (type == typeof(ImagePlayitem))
                    {
                        foreach (string ext in ImagePlayitem.SupportFileExtension)
                        {
                            listExt.Add(ext.ToLower());
                        }
                        ofDlg.Filter = string.Format("{0}|", "Media Files");
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
            else
            {
                // With no restriction, the playloop's own supported extensions are offered.
                foreach (string ext in ManagerService.TemplateManager.GetPlayloopSupportFileExtension(strID))
                {
                    listExt.Add(ext.ToLower());
                }
                ofDlg.Filter = string.Format("{0}|", "Media Files");
            }

            // For the plain (None) type, GetOpenFileFilter appends the patterns after the label.
            // For any other type the filter is replaced by a fixed list, and listExt is not used.
            if (ManagerService.EditInfoManager.CurrentPlaylist.TemplateSpecialType == ZennoLix.Sign.Model.TemplateSpecialType.None)
            {
                ofDlg.Filter += WrapPlayitem.GetOpenFileFilter(listExt);
            }
            else
            {
                ofDlg.Filter = "Media Files (MP3, MPEG-1, DivX, JPEG) | *.mp3;*.mpg;*.mpeg;*.avi;*.divx;*.jpg;*.jpeg;";
            }

            // Only an explicit false result counts as a cancel here.
            if (ofDlg.ShowDialog(System.Windows.Application.Current.MainWindow) == false)
            {
                return string.Empty;
            }

            return ofDlg.FileName;
        }
        /// <summary>
        /// Lays out again everything drawn over the preview after its geometry may have changed.
        /// Text modes redraw the highlights, media or logo mode rebuilds the overlay editor, and
        /// then the focus button, gray panel and video icon are placed.
        /// </summary>
        private void _resetImageItem()
        {
            switch (CurrEditMode)
            {
                case Page_TemplateEditor.EditMode.Text:
                case Page_TemplateEditor.EditMode.TextGroup:

                    this._updateAffectedTextElement();

                    break;
                case Page_TemplateEditor.EditMode.MediaItem:
                case Page_TemplateEditor.EditMode.Logo:
                    this._resetMediaItemEdit(CurrEditID);
                    break;
                default:
                    break;
            }
            this._updateFocusBtn();
            this._resetPanelGrayPosition();
            this._showHideVideoIcon();
        }
        #endregion

        #region private methods - image preview panel

        /// <summary>
        /// The preview panel was resized, so the overlays are placed again for the new scale.
        /// </summary>
        private void _imagePreviewPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this._resetImageItem();
        }

        /// <summary>
        /// Places the gray panel at the top-left of the centered preview image. A panel 800 wide
        /// holding an image 600 wide gives Left = (800 - 600) / 2 = 100.
        /// </summary>
        private void _resetPanelGrayPosition()
        {
            this.panelGray.SetValue(Canvas.LeftProperty, (this._imagePreviewPanel.Width - this._imagePreview.ActualWidth) / 2);
            this.panelGray.SetValue(Canvas.TopProperty, (this._imagePreviewPanel.Height - this._imagePreview.ActualHeight) / 2);
        }
        #endregion

        #region public methods - section edit

        /// <summary>
        /// A press on the empty edit area ends editing. When a modal editor is waiting, the press
        /// only makes it hint.
        /// </summary>
        private void _EditArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                ManagerService.ViewManager.ModalControl.Hint();
                return;
            }
            this.Close_edit_mode();
        }
        #endregion
        #region private methods - image preview

        /// <summary>
        /// Hover hit-testing updates FocusID, except during a click selection, before the template
        /// has loaded, or while a modal editor is waiting.
        /// </summary>
        private void _imagePreview_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this._duringSelection)
            {
                return;
            }
            if (!ManagerService.TemplateManager.IsLoaded)
            {
                return;
            }
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                return;
            }
            this._setFocusElementByCursor(e.GetPosition(this._imagePreview));
        }

        /// <summary>
        /// Places the gray panel the same way as _resetPanelGrayPosition, and also moves the video
        /// icon to fit the new image size.
        /// </summary>
        private void _imagePreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.panelGray.SetValue(Canvas.LeftProperty, (this._imagePreviewPanel.Width - this._imagePreview.ActualWidth) / 2);
            this.panelGray.SetValue(Canvas.TopProperty, (this._imagePreviewPanel.Height - this._imagePreview.ActualHeight) / 2);
            this._showHideVideoIcon();
        }

        /// <summary>
        /// Moves over the focus button keep tracking the element under the cursor. The position is
        /// taken relative to _imagePreview, so no centering offset applies.
        /// </summary>
        private void btnFocus_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this._duringSelection)
            {
                return;
            }
            this._setFocusElementByCursor(e.GetPosition(this._imagePreview));
        }

        /// <summary>
        /// While the cursor is over the overlay editor, focus stays on the edited element, so
        /// hovering there does not select what lies beneath.
        /// </summary>
        private void mediaItemEdit_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.FocusID != this.CurrEditID)
            {
                this.FocusID = this.CurrEditID;
            }
        }

        #region 共用
        /// <summary>
        /// Maps the cursor into page units and asks TemplateManager which element is there. When
        /// nothing is hit, focus is cleared.
        /// </summary>
        private void _setFocusElementByCursor(System.Windows.Point ptClient)
        {
            System.Drawing.Point pt = this._convertImagePtToBrowser(ptClient);
            string id = ManagerService.TemplateManager.GetElementIDByCursor(pt);
            if (string.IsNullOrEmpty(id))
            {
                this.FocusID = string.Empty;
            }
            else
            {
                if (id != this.FocusID)
                {
                    this.FocusID = id;
                }
            }
        }
        #endregion
        #endregion

        #region private methods - ImagePreviewSource

        /// <summary>
        /// Clears the preview. The PreviewImage setter disposes the previous image.
        /// </summary>
        private void _clear_ImagePreviewSource()
        {
            this._setImageSource(null);
        }

        /// <summary>
        /// Does nothing when there is no current presentation, and the old preview then stays.
        /// </summary>
        private void _setImagePreviewSource()
        {
            if (null != ManagerService.EditInfoManager.CurrentPresentation)
            {
                this._setImageSource(ManagerService.EditInfoManager.CurrentPresentation.Thumbnail);
            }
        }

        /// <summary>
        /// 将文图档设定为预览图
        /// </summary>
        /// <param name="imagesource">文图档</param>
        private void _setImageSource(System.Drawing.Image imagesource)
        {
            // Text highlights are redrawn after each image change, because their positions are
            // derived from the preview's size.
            this.PreviewImage = imagesource;
            this._updateAffectedTextElement();
        }

        /// <summary>
        /// Fits the focus button over the focused element. Without focus, it is shrunk to zero size
        /// and hidden, and that zero width is what _option_panel_MouseEnter and
        /// _option_panel_MouseLeave test. A logo that is not being edited uses the drawn image's
        /// rectangle instead of the element box. An empty rectangle leaves the button as it was.
        /// </summary>
        private void _updateFocusBtn()
        {
            if (string.IsNullOrEmpty(this.FocusID))
            {
                this.btnFocus.SetValue(Canvas.LeftProperty, 0.0);
                this.btnFocus.SetValue(Canvas.TopProperty, 0.0);
                this.btnFocus.Width = 0.0;
                this.btnFocus.Height = 0.0;
                this.btnFocus.Visibility = Visibility.Hidden;
            }
            else
            {
                System.Drawing.Rectangle rect = System.Drawing.Rectangle.Empty;
                if (ELEMENT_TYPE.Logo == ManagerService.TemplateManager.GetElementType(FocusID) && CurrEditID != FocusID)
                {
                    System.Drawing.Rectangle rectImageF = ManagerService.TemplateManager.GetImageRectangle(FocusID, ManagerService.TemplateManager.GetLogo(FocusID).Item);
                    if (!rectImageF.IsEmpty)
                    {
                        rect = rectImageF;
                    }
                }
                else
                {
                    rect = ManagerService.TemplateManager.GetElementRect(FocusID);
                }
                if (!rect.IsEmpty)
                {
                    _set_canvas_child_position(btnFocus, rect);
                    this.btnFocus.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Converts a page-unit rectangle to preview coordinates, centering offset included, and
        /// applies it as canvas position and size. An empty rectangle is ignored.
        /// </summary>
        private void _set_canvas_child_position(System.Windows.FrameworkElement element, System.Drawing.Rectangle browserPosition)
        {
            if (browserPosition != System.Drawing.Rectangle.Empty)
            {
                Point logicalLeftTop = _convertBrowserPtToImage(new System.Drawing.Point(browserPosition.Left, browserPosition.Top));
                Point logicalRightBottom = _convertBrowserPtToImage(new System.Drawing.Point(browserPosition.Right, browserPosition.Bottom));
                element.SetValue(Canvas.LeftProperty, logicalLeftTop.X);
                element.SetValue(Canvas.TopProperty, logicalLeftTop.Y);
                element.Height = logicalRightBottom.Y - logicalLeftTop.Y;
                element.Width = logicalRightBottom.X - logicalLeftTop.X;
            }
        }

        #endregion

        #region media item edit
        /// <summary>
        /// Ends editing, then fits the focus button again to the focused element.
        /// </summary>
        private void _hideMediaItemEdit()
        {
            this.Close_edit_mode();
            this._updateFocusBtn();
        }

        /// <summary>
        /// 删除媒体编辑區.
        /// </summary>
        private void _clear_media_item_editor()
        {
            #region canvas
            // Tears down the overlay editor in the reverse order of _showMediaItemEdit. Editor
            // events are unhooked, the modal slot in ViewManager is released if the editor held
            // it, and the element's handlers and canvas entry are removed.
            if (this.m_MediaItemEditor is IItemEditor)
            {
                (this.m_MediaItemEditor as IItemEditor).EditorEvent -= new EventHandler<ItemEditorEventArgs>(this.mediaItemEdit_EditorEvent);
            }
            if (this.m_MediaItemEditor is IModalControl)
            {
                ManagerService.ViewManager.ModalControl = null;
            }
            if (null != this.m_MediaItemEditor)
            {
                this.m_MediaItemEditor.MouseMove -= new MouseEventHandler(this.mediaItemEdit_MouseMove);
                this.m_MediaItemEditor.PreviewDragEnter -= new DragEventHandler(this.mediaItemEditor_PreviewDragEnter);
                this.m_MediaItemEditor.DragEnter -= new DragEventHandler(this.mediaItemEditor_DragEnter);
                this.m_MediaItemEditor.DragLeave -= new DragEventHandler(this.mediaItemEditor_DragLeave);
                this.m_MediaItemEditor.DragOver -= new DragEventHandler(this.mediaItemEditor_DragOver);
                this.m_MediaItemEditor.Drop -= new DragEventHandler(this.mediaItemEditor_Drop);
                this.canvas.Children.Remove(this.m_MediaItemEditor);
                this.m_MediaItemEditor = null;
            }
            #endregion

        }

        /// <summary>
        /// Ends all editing. The overlay and the text dialog go first. Clearing CurrEditID then
        /// restores the hidden element, sets the mode to None (which removes blur and gray) and
        /// resets the option panel.
        /// </summary>
        public void Close_edit_mode()
        {
            #region media item edit area
            this._clear_media_item_editor();
            this._clear_text_editor();
            #endregion
            CurrEditID = string.Empty;
        }

        /// <summary>
        /// The four preview handlers share one rule: they compute the drop effect and mark the
        /// event handled when a drop is not allowed, so the bubbling drag handlers do not run.
        /// </summary>
        private void mediaItemEditor_PreviewDragEnter(object sender, DragEventArgs e)
        {
            this._preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDragLeave(object sender, DragEventArgs e)
        {
            this._preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDragOver(object sender, DragEventArgs e)
        {
            this._preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void mediaItemEditor_PreviewDrop(object sender, DragEventArgs e)
        {
            this._preview_drag_event(ref e, ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop);
        }

        private void _preview_drag_event(ref DragEventArgs e, WrapPlayloop playloop)
        {
            _update_drag_drop_effects(ref e, playloop);
            if (DragDropEffects.None == e.Effects)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A drop is allowed only onto a playloop wrapper, only when nothing is being edited or
        /// that wrapper is the one being edited, and only for files the playloop accepts. The
        /// effect is Copy masked by AllowedEffects, so a source that does not allow copying still
        /// gets None.
        /// </summary>
        private void _update_drag_drop_effects(ref DragEventArgs e, WrapPlayloop playloop)
        {
            e.Effects = DragDropEffects.None;
            if (null != playloop)
            {
                if (Page_TemplateEditor.EditMode.None == CurrEditMode || CurrEditID == playloop.PlayloopID)
                {
                    List<string> items = this._get_file_drop_list(e.Data);
                    e.Effects = playloop.IsAcceptableFile(items) ? (e.AllowedEffects & DragDropEffects.Copy) : DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Only DataObject instances yield a file drop list here. Any other data gives an empty
        /// list.
        /// </summary>
        private List<string> _get_file_drop_list(IDataObject data)
        {
            if (data is DataObject)
            {
                return (data as DataObject).GetFileDropList().Cast<string>().ToList();
            }
            return new List<string>();
        }

        private void mediaItemEditor_DragEnter(object sender, DragEventArgs e)
        {
            WrapPlayloop playloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            this._do_drag_enter(ref e, playloop);
        }

        /// <summary>
        /// Sets the drag overlay text. A single file dropped onto a playloop that already has items
        /// means replace, and anything else means add: three files onto a non-empty playloop read
        /// as add. With no files or no wrapper, nothing is shown.
        /// </summary>
        private void _do_drag_enter(ref DragEventArgs e, WrapPlayloop wplayloop)
        {
            List<string> items = this._get_file_drop_list(e.Data);
            if (0 == items.Count || null == wplayloop)
            {
                return;
            }
            string message = 1 == items.Count && 0 < wplayloop.Items.Count ? ManagerService.LangManager.Text("Text.DropFile.Replace") : ManagerService.LangManager.Text("Text.DropFile.Add");
            DropTargetHelper.DragEnter(System.Windows.Application.Current.MainWindow, e.Data, e.GetPosition(System.Windows.Application.Current.MainWindow), e.Effects, message, string.Empty);
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the drag overlay following the cursor, in main-window coordinates.
        /// </summary>
        private void mediaItemEditor_DragOver(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragOver(e.GetPosition(System.Windows.Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        private void mediaItemEditor_DragLeave(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        /// <summary>
        /// A successful drop changes the playloop's contents, so the option panel is refreshed.
        /// </summary>
        private void mediaItemEditor_Drop(object sender, DragEventArgs e)
        {
            WrapPlayloop playloop = ManagerService.EditInfoManager.CurrEditElementMetaData as WrapPlayloop;
            if (this._do_drop(ref e, playloop))
            {
                this._updateOptionPanel();
           }
        }

        /// <summary>
        /// Finishes the drag overlay first, then applies the same rule as _do_drag_enter: one file
        /// onto a non-empty playloop replaces the previewed item, otherwise all files are appended.
        /// It returns false without touching anything when there is no wrapper or no file.
        /// </summary>
        private bool _do_drop(ref DragEventArgs e, WrapPlayloop playloop)
        {
            DropTargetHelper.Drop(e.Data, e.GetPosition(System.Windows.Application.Current.MainWindow), e.Effects);
            List<string> items = this._get_file_drop_list(e.Data);
            if (null == playloop || 0 == items.Count)
            {
                return false;
            }
            if (1 == items.Count && 0 < playloop.Items.Count)
            {
                playloop.ReplacePlayitem(ManagerService.TemplateManager.GetCurrPreviewIndex(playloop.PlayloopID), items[0]);
            }
            else
            {
                playloop.AppendFiles(items);
            }
            e.Handled = true;
            return true;
        }

        /// <summary>
        /// Picks the overlay editor from the playitem's type, where rect is the element's box in
        /// preview coordinates. A missing item gets NoContentEditor. Null comes back when no editor
        /// applies: an image with no drawable rectangle, a video editor whose construction threw
        /// NullReferenceException, or a type not handled below. The caller then keeps its current
        /// overlay.
        /// </summary>
        private FrameworkElement _create_playitem_editor(string strID, System.Windows.Rect rect, Playitem playitem)
        {
            #region 1. produce media editor
            if (null == playitem)
            {
                return new NoContentEditor();
            }
            #region Suitable to any type of playloop
            FrameworkElement element = null;
            // Supported types are read as for a plain template. Widget and videoin options also
            // require the current presentation itself to be plain.
            List<Type> supportTypeList = ManagerService.TemplateManager.GetSupportedPlayloopItemType(strID, TemplateSpecialType.None);
            TemplateSpecialType specialTemplateFlag = ManagerService.EditInfoManager.CurrentPresentation.TemplateSpecialType;
            #endregion
            if (playitem is ImagePlayitem)
            {
                #region ImagePlayitem

                ImagePlayitem image = playitem as ImagePlayitem;
                if (image == null)
                    return null;
                // An empty image rectangle means there is nothing drawn to edit, so no editor is
                // made.
                System.Drawing.Rectangle imageRect = ManagerService.TemplateManager.GetImageRectangle(strID, image);
                if (imageRect.IsEmpty)
                {
                    return null;
                }
                ELEMENT_TYPE eType = ManagerService.TemplateManager.GetElementType(strID);
                System.Windows.Rect rectImage = new System.Windows.Rect(this._convertBrowserPtToImage(new System.Drawing.Point(imageRect.Left, imageRect.Top)),
                    this._convertBrowserPtToImage(new System.Drawing.Point(imageRect.Right, imageRect.Bottom)));
                // rectInsideImage places the drawn image relative to the element box.
                // rectInsideImagePercentage gives the element box as fractions of the image: an
                // element left of 150 over an image at left 100, 200 wide, gives an X fraction of
                // (150 - 100) / 200 = 0.25.
                System.Windows.Rect rectInsideImage = new System.Windows.Rect(rectImage.Left - rect.Left, rectImage.Top - rect.Top, rectImage.Width, rectImage.Height);
                System.Windows.Rect rectInsideImagePercentage = new System.Windows.Rect((rect.Left - rectImage.Left) / rectImage.Width, (rect.Top - rectImage.Top) / rectImage.Height, rect.Width / rectImage.Width, rect.Height / rectImage.Height);
                element = new ZenreVik.UI.Utility.ItemEditor.ImageEditor(image, rectInsideImage, rectInsideImagePercentage, ELEMENT_TYPE.Playloop == eType, ELEMENT_TYPE.Logo == eType, strID)
                {
                    IsSupportWidget = supportTypeList.Contains(typeof(WidgetPlayitem)) && specialTemplateFlag == TemplateSpecialType.None,
                    IsSupportVideoin = supportTypeList.Contains(typeof(VideoinPlayitem)) && specialTemplateFlag == TemplateSpecialType.None,
                    IsSupportChangeFillOption = ELEMENT_TYPE.Playloop == eType
                };
                #endregion
            }
            else if (playitem is VideoPlayitem || playitem is VideoinPlayitem || playitem is PowerPointPlayitem || playitem is WidgetPlayitem)
            {
                #region VideoPlayitem 或 PowerPointPlayitem 或 VideoinPlayitem 或 WidgetPlayitem

                WrapPlayitem wit = WrapPlayitem.GenerateWrapPlayitem(playitem, strID);
                try
                {
                    element = new ZenreVik.UI.Utility.ItemEditor.VideoEditor(wit, strID)
                    {
                        IsSupportWidget = supportTypeList.Contains(typeof(WidgetPlayitem)) && specialTemplateFlag == TemplateSpecialType.None,
                        IsSupportVideoin = supportTypeList.Contains(typeof(VideoinPlayitem)) && specialTemplateFlag == TemplateSpecialType.None
                    };
                }
                //此为防止空异常
                catch (NullReferenceException)
                {
                    element = null;
                }

                #endregion
            }
            else if (playitem is TickerPlayitem)
            {
                #region ticker
                // Tickers get a plain preview built from the wrapper's background color and
                // thumbnail path.
                WrapPlayitem wit = WrapPlayitem.GenerateWrapPlayitem(playitem, strID);
                element = new TickerEditor()
                {
                    Background = new System.Windows.Media.SolidColorBrush(wit.PreviewBackgroundColor),
                    ThumbnailFilePath = wit.PreviewThumbnail
                };
                #endregion
            }
            // Only editors implementing IItemEditor report save, cancel and file actions back to
            // this page. The subscription is undone in _clear_media_item_editor.
            if (element is IItemEditor)
            {
                (element as IItemEditor).EditorEvent += new EventHandler<ItemEditorEventArgs>(mediaItemEdit_EditorEvent);
            }
            return element;
            #endregion
        }

        /// <summary>
        /// Routes editor commands. Double click opens the item externally, Save writes it back, and
        /// Cancel rebuilds or closes the editor the same way as after a save. The three file
        /// actions replace the previewed item with a new one of the requested kind.
        /// </summary>
        private void mediaItemEdit_EditorEvent(object sender, ItemEditorEventArgs e)
        {
            switch (e.EventType)
            {
                case ItemEditorEvent.DoubleClick:
                    this._open_playitem_by_windows_program(this.CurrEditID);
                    break;
                case ItemEditorEvent.Save:
                    this._mediaItemEdit_SaveClickEvent();
                    break;
                case ItemEditorEvent.Cancel:
                    if (Visibility.Visible == this._option_panel.Visibility)
                    {
                        this._resetMediaItemEdit(this.CurrEditID);
                    }
                    else
                    {
                        this._hideMediaItemEdit();
                    }
                    break;
                case ItemEditorEvent.AddVideoin:
                    this._change_current_playitem(this.CurrEditID, typeof(VideoinPlayitem));
                    break;
                case ItemEditorEvent.SelectFile:
                    this._change_current_playitem(this.CurrEditID, typeof(FilePlayitem));
                    break;
                case ItemEditorEvent.SelectWidget:
                    this._change_current_playitem(this.CurrEditID, typeof(WidgetPlayitem));
                    break;
            }
        }
        #endregion

        #region text editor
        private void _clear_text_editor()
        {
            // When the dialog's Closed event is raised, its handler nulls _dlgTextEdit and calls
            // Close_edit_mode, which comes back here; the null check keeps that pass from closing
            // again. The highlight rectangles are then taken off the canvas.
            if (null != this._dlgTextEdit)
                this._dlgTextEdit.Close();
            foreach (FrameworkElement element in this._listAffectedTextElement)
            {
                this.canvas.Children.Remove(element);
            }
            this._listAffectedTextElement.Clear();

        }
        #endregion

        #region OptionPanel

        /// <summary>
        /// Hands the edited element to the option panel when it is a playloop, text or logo, and an
        /// empty ID otherwise. The overlays are then laid out again, which in MediaItem or Logo
        /// mode also rebuilds the media editor.
        /// </summary>
        private void _updateOptionPanel()
        {
            ELEMENT_TYPE eType = ManagerService.TemplateManager.GetElementType(CurrEditID);
            if (eType == ELEMENT_TYPE.Playloop || eType == ELEMENT_TYPE.Text || eType == ELEMENT_TYPE.Logo)
            {
                _option_panel.ChangeContent(CurrEditID);
            }
            else
            {
                _option_panel.ChangeContent(string.Empty);
            }
            this._resetImageItem();
        }

        #endregion

        #region private members

        /// <summary>
        /// The last queued thumbnail refresh, kept so that TemplateManager_UpdateThumbnailEvent can
        /// abort it when a newer one arrives.
        /// </summary>
        private DispatcherOperation _operation_update_thumbnail = null;

        /// <summary>
        /// Playloop wrappers keyed by element ID, used for drops onto the focus button without
        /// opening an editor. Replacing an entry disposes the old wrapper.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, WrapPlayloop> _dicPlayloop = new System.Collections.Concurrent.ConcurrentDictionary<string, WrapPlayloop>();
        /// <summary>
        /// The overlay editor on the canvas, or null. _showMediaItemEdit sets it and
        /// _clear_media_item_editor removes it.
        /// </summary>
        private FrameworkElement m_MediaItemEditor;
        private BlurEffect m_BlurEffect;
        private DispatcherTimer _clickWaitTimer;
        /// <summary>
        /// True from a click on the focus button until its single or double click has been handled.
        /// While it is set, hover does not change FocusID.
        /// </summary>
        private bool _duringSelection;

        private ZenreVik.UI.Utility.TextEditDialog _dlgTextEdit;
        /// <summary>
        /// Backing value of CurrEditMode, read and written only under that property's lock.
        /// </summary>
        private EditMode _editmode { get; set; }

        private ZenreVik.UI.Utility.CtrlDefaultPresentationSetting _ctrlDefaultPresentationSetting;
        private ZenreVik.UI.Utility.CtrlInteractivityPresentationSetting _ctrlInteractivityPresentationSetting;
        private ZenreVik.UI.Utility.PresentationSetting _ctrlPresentationContent;
        /// <summary>
        /// Element under the cursor. Setting a new value fits the focus button again; setting the
        /// same value does nothing.
        /// </summary>
        private string FocusID
        {
            get { return this._strFocusID; }
            set
            {
                if (this.FocusID != value)
                {
                    this._strFocusID = value;
                    this._updateFocusBtn();
                }
            }
        }

        /// <summary>
        /// 设定與取得目前元件編號。設定此編號會連带影響：
        /// 1) 编輯元件類型
        /// 2) MetaData
        /// 3) ManagerService.EditInfoManager.CurrEditElementID
        /// 將原編號代表之元件Visibility設為可見
        /// 編號為空字串時將編輯元件設為無
        /// 編號有效時將編輯元件設為有
        /// 編號為 playloop 編號時自動觸發 playloop 編輯模式
        /// 編號為 text 編號時自動觸發 text 編輯模式
        /// </summary>
        private string CurrEditID
        {
            // The edited element's ID is stored in EditInfoManager, so this page and the manager
            // share one value.
            get { return ManagerService.EditInfoManager.CurrEditElementID; }
            set
            {
                // These steps must keep their order. The old element is made visible while
                // CurrEditID still returns the old ID. SetCurrEditElement then switches the ID,
                // the mode is applied, and only then is the new element hidden so the overlay
                // editor stands in for it. Element types not listed, and Unknown, leave the mode
                // at None.
                if (this.CurrEditID == value)
                {
                    return;
                }
                ManagerService.TemplateManager.SetElementVisibility(this.CurrEditID, true);
                EditMode mode = Page_TemplateEditor.EditMode.None;
                object meta = null;
                switch (ManagerService.TemplateManager.GetElementType(value))
                {
                    case ELEMENT_TYPE.Playloop:
                        mode = Page_TemplateEditor.EditMode.MediaItem;
                        // Only playloops get a wrapper as metadata. Logo and text pass null.
                        meta = new WrapPlayloop(value, true);
                        break;
                    case ELEMENT_TYPE.Logo:
                        mode = Page_TemplateEditor.EditMode.Logo;
                        break;
                    case ELEMENT_TYPE.Text:
                        mode = Page_TemplateEditor.EditMode.Text;
                        break;
                    case ELEMENT_TYPE.Unknown:
                        mode = Page_TemplateEditor.EditMode.None;
                        break;
                }
                ManagerService.EditInfoManager.SetCurrEditElement(value, meta);
                this.CurrEditMode = mode;
                if (this.CurrEditMode == Page_TemplateEditor.EditMode.MediaItem || this.CurrEditMode == Page_TemplateEditor.EditMode.Logo)
                {
                    ManagerService.TemplateManager.SetElementVisibility(CurrEditID, false);
                }
                // Refreshing the option panel lays out the overlays again and, in MediaItem or
                // Logo mode, rebuilds the editor through _resetMediaItemEdit.
                this._updateOptionPanel();
            }
        }

        /// <summary>
        /// The lock covers only the field. The visual switch below runs after the lock is released.
        /// </summary>
        private EditMode CurrEditMode
        {
            get
            {
                lock (this.lock_object_change_edit_mode)
                {
                    return this._editmode;
                }
            }
            set
            {
                lock (this.lock_object_change_edit_mode)
                {
                    this._editmode = value;
                }
                // Applies the visuals for the new mode. Media and logo editing gray the preview
                // and apply the shared frozen blur. Text modes remove both, show the dialog only
                // in Text, and redraw the highlights.
                switch (this.CurrEditMode)
                {
                    case Page_TemplateEditor.EditMode.None:
                        #region 单一媒体与文字编辑完成, 关闭灰色背景及模糊化图面功能
                        this.panelGray.Visibility = Visibility.Hidden;
                        this._imagePreview.Effect = null;

                        #endregion
                        break;
                    case Page_TemplateEditor.EditMode.MediaItem:
                        #region 当单独编辑多媒体元件时，灰化背景，并模糊化预览图
                        this.panelGray.Visibility = Visibility.Visible;
                        this._imagePreview.Effect = this.m_BlurEffect;

                        #endregion
                        break;
                    case Page_TemplateEditor.EditMode.Text:
                    case Page_TemplateEditor.EditMode.TextGroup:
                        #region 当单独编辑文字元件时
                        this.panelGray.Visibility = Visibility.Hidden;
                        this._imagePreview.Effect = null;
                        if (null != this._dlgTextEdit)
                        {
                            this._dlgTextEdit.Visibility = this.CurrEditMode == Page_TemplateEditor.EditMode.Text ? Visibility.Visible : Visibility.Hidden;
                        }
                        this._updateAffectedTextElement();
                        #endregion
                        break;
                    case Page_TemplateEditor.EditMode.Logo:
                        #region 当单独编辑 logo 元件时，灰化背景，并模糊化预览图
                        this.panelGray.Visibility = Visibility.Visible;
                        this._imagePreview.Effect = this.m_BlurEffect;

                        #endregion
                        break;
                }
            }
        }

        /// <summary>
        /// text
        /// </summary>
        private void _updateAffectedTextElement()
        {
            // Highlights are rebuilt from scratch on each call: old rectangles are removed, then
            // one dashed yellow rectangle is drawn per element. In Text that is only the edited
            // text; in TextGroup it is every element of its group. Outside the text modes the
            // canvas is left without highlights.
            foreach (FrameworkElement element in this._listAffectedTextElement)
            {
                this.canvas.Children.Remove(element);
            }
            this._listAffectedTextElement.Clear();
            if (this.CurrEditMode == Page_TemplateEditor.EditMode.Text || this.CurrEditMode == Page_TemplateEditor.EditMode.TextGroup)
            {
                string group = ManagerService.TemplateManager.GetGroupName(CurrEditID);
                List<string> elements = new List<string>();
                if (this.CurrEditMode == Page_TemplateEditor.EditMode.Text)
                {
                    elements.Add(CurrEditID);
                }
                else
                {
                    foreach (string element in ManagerService.TemplateManager.GetElementIDByGroup(group))
                    {
                        elements.Add(element);
                    }
                }
                foreach (string element in elements)
                {
                    System.Windows.Shapes.Rectangle highlightRectangle = new System.Windows.Shapes.Rectangle();
                    highlightRectangle.Stroke = Brushes.Yellow;
                    highlightRectangle.StrokeDashArray = new DoubleCollection(new double[] { 2 });
                    highlightRectangle.StrokeThickness = 4;
                    System.Drawing.Rectangle rectElement = ManagerService.TemplateManager.GetElementRect(element);
                    // Each rectangle goes through the same conversion as the focus button, so it
                    // lines up with the element's box.
                    _set_canvas_child_position(highlightRectangle, rectElement);
                    this._listAffectedTextElement.Add(highlightRectangle);
                    this.canvas.Children.Add(highlightRectangle);
                }

            }
        }
        #endregion

        #region conversion methods
        /// <summary>
        /// 從影像預覽區座標轉換為瀏覽器座標
        /// </summary>
        /// <param name="ptImage"></param>
        /// <returns></returns>
        private System.Drawing.Point _convertImagePtToBrowser(System.Windows.Point ptImage)
        {
            #region get element size
            // Converts preview pixels to page units without a centering offset, so ptImage must be
            // relative to _imagePreview. With ActualWidth 400 and PageWidth 1920, x = 100 maps to
            // 100 / 400 * 1920 = 480. A zero size on either side yields 0 for that axis.
            // Convert.ToInt32 rounds to the nearest integer and sends halves to even.
            double actualImageWidth = this._imagePreview.ActualWidth;
            double actualImageHeight = this._imagePreview.ActualHeight;
            double logicalImageWidth = ManagerService.TemplateManager.PageWidth;
            double logicalImageHeight = ManagerService.TemplateManager.PageHeight;
            #endregion
            #region convert
            double convertX = 0;
            double convertY = 0;
            if (actualImageWidth != 0 && logicalImageWidth != 0)
                convertX = ptImage.X / actualImageWidth * logicalImageWidth;
            if (actualImageHeight != 0 && logicalImageHeight != 0)
                convertY = ptImage.Y / actualImageHeight * logicalImageHeight;
            return new System.Drawing.Point(
                Convert.ToInt32(convertX),
                Convert.ToInt32(convertY)
                );
            #endregion
        }

        /// <summary>
        /// 據瀏覽器座標轉換為影像預覽區座標
        /// </summary>
        /// <param name="ptBrowser"></param>
        /// <returns></returns>
        private System.Windows.Point _convertBrowserPtToImage(System.Drawing.Point ptBrowser)
        {
            #region get element size
            // Converts page units to canvas coordinates: the inverse scale, plus the offset of the
            // centered image inside _imagePreviewPanel. With PageWidth 1920, ActualWidth 400 and a
            // panel 500 wide, x = 480 becomes 480 * 400 / 1920 + (500 - 400) / 2 = 150. A zero
            // page size leaves only the offset.
            double actualImageWidth = this._imagePreview.ActualWidth;
            double actualImageHeight = this._imagePreview.ActualHeight;
            double logicalImageWidth = ManagerService.TemplateManager.PageWidth;
            double logicalImageHeight = ManagerService.TemplateManager.PageHeight;
            #endregion
            #region convert
            double convertX = 0;
            double convertY = 0;
            if (logicalImageWidth != 0)
                convertX = ptBrowser.X * actualImageWidth / logicalImageWidth;
            if (logicalImageHeight != 0)
                convertY = ptBrowser.Y * actualImageHeight / logicalImageHeight;
            convertX += (_imagePreviewPanel.Width - actualImageWidth) / 2;
            convertY += (_imagePreviewPanel.Height - actualImageHeight) / 2;
            return new System.Windows.Point(
                convertX,
                convertY
                );
            #endregion
        }
        #endregion

        #region private methods - 显示文字编辑对話窗
        /// <summary>
        /// Opens the modeless text dialog for the focused text element. Existing editors are
        /// cleared first, and nothing opens if TemplateManager cannot supply the text. CurrEditID
        /// is set before Show, so the Text mode and highlight are in place when the dialog appears.
        /// </summary>
        private void _showTextEditDialog()
        {
            this._clear_media_item_editor();
            this._clear_text_editor();
            string content;
            bool acceptnewline;
            if (!ManagerService.TemplateManager.GetText(out content, out acceptnewline, this.FocusID)) return;
            this._dlgTextEdit = new ZenreVik.UI.Utility.TextEditDialog()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                TextContent = content,
                AcceptNewLine = acceptnewline
            };
            this._dlgTextEdit.TextChanged += new EventHandler(_dlgTextEdit_TextChanged);
            this._dlgTextEdit.Closed += new EventHandler(_dlgTextEdit_Closed);
            this.CurrEditID = this.FocusID;
            this._dlgTextEdit.Show();
        }

        /// <summary>
        /// Unhooks and drops the dialog before calling Close_edit_mode, so the _clear_text_editor
        /// call inside it finds no dialog to close.
        /// </summary>
        private void _dlgTextEdit_Closed(object sender, EventArgs e)
        {
            if (null != this._dlgTextEdit)
            {
                this._dlgTextEdit.TextChanged -= new EventHandler(this._dlgTextEdit_TextChanged);
                this._dlgTextEdit.Closed -= new EventHandler(this._dlgTextEdit_Closed);
                this._dlgTextEdit = null;
            }
            this.Close_edit_mode();
        }

        /// <summary>
        /// Pushes every edit straight into the template under CurrEditID. There is no separate
        /// commit step.
        /// </summary>
        private void _dlgTextEdit_TextChanged(object sender, EventArgs e)
        {
            string text = this._dlgTextEdit.TextContent;
            ManagerService.TemplateManager.SetText(this.CurrEditID, text);
        }
        #endregion

        #region private methods - 显示图文编辑器
        /// <summary>
        /// Builds the overlay editor for a playloop's previewed item or for the logo, and places it
        /// over the element's box in preview coordinates. Other element types are ignored, and an
        /// element without a box ends editing. The old editor is removed only once a new one
        /// exists. CurrEditID is set afterwards, and that can come back here through the option
        /// panel refresh.
        /// </summary>
        private void _showMediaItemEdit(string strID)
        {
            ELEMENT_TYPE type = ManagerService.TemplateManager.GetElementType(strID);
            System.Drawing.Rectangle rectComponent = ManagerService.TemplateManager.GetElementRect(strID);
            Playitem playitem;
            if (ELEMENT_TYPE.Playloop == type)
            {
                playitem = ManagerService.TemplateManager.GetCurrPreviewPlayItem(strID);
            }
            else if (ELEMENT_TYPE.Logo == type)
            {
                playitem = ManagerService.TemplateManager.GetLogo(strID).Item;
            }
            else
            {
                return;
            }
            if (rectComponent == System.Drawing.Rectangle.Empty)
            {
                this._hideMediaItemEdit();
                return;
            }
            Rect rect = new Rect(this._convertBrowserPtToImage(new System.Drawing.Point(rectComponent.Left, rectComponent.Top)), this._convertBrowserPtToImage(new System.Drawing.Point(rectComponent.Right, rectComponent.Bottom)));
            FrameworkElement item = this._create_playitem_editor(strID, rect, playitem);
            if (null != item)
            {
                this._clear_media_item_editor();
                this._clear_text_editor();
                Panel.SetZIndex(item, 3);
                item.SetValue(Canvas.LeftProperty, rect.Left);
                item.SetValue(Canvas.TopProperty, rect.Top);
                item.Width = rect.Width;
                item.Height = rect.Height;
                item.Visibility = Visibility.Visible;
                item.MouseMove += new System.Windows.Input.MouseEventHandler(this.mediaItemEdit_MouseMove);
                item.AllowDrop = true;
              
                item.PreviewDragEnter += new DragEventHandler(this.mediaItemEditor_PreviewDragEnter);
                item.PreviewDragLeave += new DragEventHandler(this.mediaItemEditor_PreviewDragLeave);
                item.PreviewDragOver += new DragEventHandler(this.mediaItemEditor_PreviewDragOver);
                item.PreviewDrop += new DragEventHandler(this.mediaItemEditor_PreviewDrop);
                
                item.DragEnter += new DragEventHandler(this.mediaItemEditor_DragEnter);
                item.DragLeave += new DragEventHandler(this.mediaItemEditor_DragLeave);
                item.DragOver += new DragEventHandler(this.mediaItemEditor_DragOver);
                item.Drop += new DragEventHandler(this.mediaItemEditor_Drop);

                // Only one overlay editor is kept, and it is remembered here so it can be removed
                // later.
                this.m_MediaItemEditor = item;
                this.canvas.Children.Add(this.m_MediaItemEditor);
                if (this.m_MediaItemEditor is IModalControl)
                {
                    // A modal editor takes the ViewManager modal slot, and
                    // _clear_media_item_editor empties that slot again.
                    ManagerService.ViewManager.ModalControl = this.m_MediaItemEditor as IModalControl;
                }
            }
            this.CurrEditID = strID;
            this._updateFocusBtn();
        }
        #endregion

        #region video icon

        /// <summary>
        /// 當 template 包含影片元件時於該位置顯示影片圖示 反之則隱藏
        /// </summary>
        private void _showHideVideoIcon()
        {
            // Outlines the element that TemplateManager reports as holding video. An empty ID
            // hides the icon, while an element without a box leaves the icon as it was.
            String strVideoIDHeld = ManagerService.TemplateManager.GetElementIDHoldVideo();
            if (string.Empty != strVideoIDHeld)
            {
                System.Drawing.Rectangle rBulletin = ManagerService.TemplateManager.GetElementRect(strVideoIDHeld);
                if (rBulletin != System.Drawing.Rectangle.Empty)
                {
                    System.Windows.Point leftTopBulletin = this._convertBrowserPtToImage(new System.Drawing.Point(rBulletin.Left, rBulletin.Top));
                    System.Windows.Point rightBottomBulletin = this._convertBrowserPtToImage(new System.Drawing.Point(rBulletin.Right, rBulletin.Bottom));
                    this.panelVideoIcon.SetValue(Canvas.LeftProperty, leftTopBulletin.X);
                    this.panelVideoIcon.SetValue(Canvas.TopProperty, leftTopBulletin.Y);
                    this.panelVideoIcon.Height = rightBottomBulletin.Y - leftTopBulletin.Y;
                    this.panelVideoIcon.Width = rightBottomBulletin.X - leftTopBulletin.X;
                    this.panelVideoIcon.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.panelVideoIcon.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region _option_panel mouse over/ mouse leave
        /// <summary>
        /// Leaving the option panel returns TextGroup to Text, which shows only the single
        /// highlight and the dialog again. The focus button reappears only if it has a width,
        /// meaning something is focused.
        /// </summary>
        private void _option_panel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.CurrEditMode == Page_TemplateEditor.EditMode.TextGroup)
            {
                this.CurrEditMode = Page_TemplateEditor.EditMode.Text;
                if (this.btnFocus.Width != 0)
                {
                    this.btnFocus.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Entering the option panel while editing text switches to TextGroup, which highlights the
        /// whole group and hides the dialog. The focus button is hidden meanwhile.
        /// </summary>
        private void _option_panel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.CurrEditMode == Page_TemplateEditor.EditMode.Text)
            {
                this.CurrEditMode = Page_TemplateEditor.EditMode.TextGroup;
                if (this.btnFocus.Width != 0)
                {
                    this.btnFocus.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region 重播起始時間

        /// <summary>
        /// Stores the checkbox state as the enable flag. When enabled, the picker times, cut to
        /// hours and minutes, become the default slot with AllTimes off, and the changed slot is
        /// assigned back.
        /// </summary>
        private void ckboxScreenOff_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.IsEnableDefaultScreenOff = ((this.ckboxScreenOff.IsChecked == true) ? true : false);
            if (ManagerService.EditInfoManager.IsEnableDefaultScreenOff)
            {
                TimeSlotInfo oneDayCfg = ManagerService.EditInfoManager.DefaultScreenOff;
                oneDayCfg.AllTimes = false;
                oneDayCfg.BeginTime = new TimeSpan(this.timeScreenOffBegin2.Value.Hours, this.timeScreenOffBegin2.Value.Minutes, 0);
                oneDayCfg.EndTime = new TimeSpan(this.timeScreenOffEnd2.Value.Hours, this.timeScreenOffEnd2.Value.Minutes, 0);
                ManagerService.EditInfoManager.DefaultScreenOff = oneDayCfg;
            }
        }

        /// <summary>
        /// Stores a new begin time at minute precision. Begin and end must differ: an equal end is
        /// pushed one hour later and wraps past midnight, so 23:00 to 23:00 becomes 23:00 to 00:00
        /// (24:00 minus one day).
        /// </summary>
        private void timeScreenOffBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            TimePickerValueChangeEventArgs args = e as TimePickerValueChangeEventArgs;
            if (null != args)
            {
                TimeSpan tsB = new TimeSpan(args.NewTime.Value.Hours, args.NewTime.Value.Minutes, 0);
                TimeSlotInfo oneDayCfg = ManagerService.EditInfoManager.DefaultScreenOff;
                oneDayCfg.AllTimes = false;
                oneDayCfg.BeginTime = tsB;
                ManagerService.EditInfoManager.DefaultScreenOff = oneDayCfg;

                TimeSpan tsE = new TimeSpan(this.timeScreenOffEnd2.Value.Hours, this.timeScreenOffEnd2.Value.Minutes, 0);
                if (tsB.Equals(tsE))
                {
                    tsE = tsE + new TimeSpan(1, 0, 0);
                    if (tsE.Days > 0)
                    {
                        tsE = tsE - new TimeSpan(1, 0, 0, 0);
                    }
                    this.timeScreenOffEnd2.Value = tsE;
                }
            }
        }

        /// <summary>
        /// Stores the new end time as given, with AllTimes off.
        /// </summary>
        private void timeScreenOffEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            TimePickerValueChangeEventArgs args = e as TimePickerValueChangeEventArgs;
            if (null != args)
            {
                TimeSlotInfo oneDayCfg = ManagerService.EditInfoManager.DefaultScreenOff;
                oneDayCfg.AllTimes = false;
                oneDayCfg.EndTime = args.NewTime.Value;
                ManagerService.EditInfoManager.DefaultScreenOff = oneDayCfg;
            }
        }
        #endregion

        #region page schedule

        /// <summary>
        /// Asks the shared GoToPage command to move to the schedule page, if the command allows it.
        /// </summary>
        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
            enumPage destPage = enumPage.PAGE_SCHEDULE;
            System.Windows.Input.ICommand command = Commands.GoToPage;
            if (command.CanExecute(destPage))
            {
                command.Execute(destPage);
            }
        }
        #endregion region

        #region presentations

        private void btnPrevPresentation_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.ChangeToPrevPresentation();
        }

        private void btnNextPresentation_Click(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.ChangeToNextPresentation();
        }
        #endregion

        #region volumn
        /// <summary>
        /// Writes only when the value differs, so _update_volumectrl setting the control from the
        /// playlist does not write the same volume back.
        /// </summary>
        private void ctlVolume_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (ManagerService.EditInfoManager.CurrentPlaylist.Volume != this.ctlVolume.Value)
            {
                ManagerService.EditInfoManager.CurrentPlaylist.Volume = this.ctlVolume.Value;
            }
        }

        private void _update_volumectrl()
        {
            this.ctlVolume.Value = ManagerService.EditInfoManager.CurrentPlaylist.Volume;
        }
        #endregion

        #region update interactive item

        /// <summary>
        /// Keeps one fresh WrapPlayloop per playloop ID. A new wrapper is created on every call,
        /// and an existing one is disposed inside the update delegate before it is replaced.
        /// Non-playloop IDs are ignored.
        /// </summary>
        private void _update_playloop_data(string id)
        {
            if (ManagerService.TemplateManager.GetElementType(id) == ELEMENT_TYPE.Playloop)
            {
                WrapPlayloop wp = new WrapPlayloop(id, true);
                _dicPlayloop.AddOrUpdate(id,
                        wp,
                        ((string key, WrapPlayloop oldValue) =>
                        {
                            oldValue.Dispose();
                            return wp;
                        }));
            }
        }

        /// <summary>
        /// Returns null for unknown IDs, and the drag rules then refuse the drop.
        /// </summary>
        private WrapPlayloop _get_playloop(string id)
        {
            WrapPlayloop wp = null;
            _dicPlayloop.TryGetValue(id, out wp);
            return wp;
        }

        /// <summary>
        /// Drops onto the focus button target the hovered playloop from the cache, so files can be
        /// dropped without opening its editor.
        /// </summary>
        private void btnFocus_PreviewDragEnter(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, this._get_playloop(this.FocusID));
        }

        private void btnFocus_PreviewDragLeave(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, this._get_playloop(this.FocusID));
        }

        /// <summary>
        /// While nothing is being edited, focus follows the cursor during a drag. If it moved to
        /// another element, the drag overlay is told to leave before the new target is checked.
        /// </summary>
        private void btnFocus_PreviewDragOver(object sender, DragEventArgs e)
        {
            string before_id = this.FocusID;
            if (this.CurrEditMode == EditMode.None)
            {
                this._setFocusElementByCursor(e.GetPosition(this._imagePreview));
            }
            if (before_id != this.FocusID)
            {
                DropTargetHelper.DragLeave(e.Data);
            }
            _preview_drag_event(ref e, this._get_playloop(this.FocusID));
        }

        private void btnFocus_PreviewDrop(object sender, DragEventArgs e)
        {
            _preview_drag_event(ref e, this._get_playloop(this.FocusID));
        }

        private void btnFocus_DragEnter(object sender, DragEventArgs e)
        {
            this._do_drag_enter(ref e, this._get_playloop(this.FocusID));
        }

        private void btnFocus_DragLeave(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        private void btnFocus_DragOver(object sender, DragEventArgs e)
        {
            DropTargetHelper.DragOver(e.GetPosition(System.Windows.Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        /// <summary>
        /// After a successful drop, the target's editor opens to show the result.
        /// </summary>
        private void btnFocus_Drop(object sender, DragEventArgs e)
        {
            if (this._do_drop(ref e, this._get_playloop(this.FocusID)))
            {
                this._showMediaItemEdit(this.FocusID);
            }
        }

        /// <summary>
        /// With nothing being edited, hover focus keeps tracking the cursor while something is
        /// dragged over the preview.
        /// </summary>
        private void _imagePreview_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (this.CurrEditMode == EditMode.None)
            {
                this._setFocusElementByCursor(e.GetPosition(this._imagePreview));
            }
        }

        /// <summary>
        /// The preview itself never accepts drops and always shows the no-drop effect.
        /// </summary>
        private void _imagePreview_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = System.Windows.DragDropEffects.None;
            DropTargetHelper.DragOver(e.GetPosition(System.Windows.Application.Current.MainWindow), e.Effects);
            e.Handled = true;
        }

        private void _imagePreview_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            DropTargetHelper.DragLeave(e.Data);
            e.Handled = true;
        }

        /// <summary>
        /// With an element focused, the press is marked handled here, so handlers later on the
        /// route for this press on the preview do not act on it.
        /// </summary>
        private void _imagePreview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.FocusID))
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
