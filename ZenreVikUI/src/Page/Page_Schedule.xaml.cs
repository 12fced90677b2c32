/*
 * Drives the schedule page: a list of time slots and, for the current time slot, a list of slides
 * that each carry trigger interactions. The page mirrors state held by
 * ManagerService.EditInfoManager, whose change events rebuild both lists through _loadTimeSlots
 * and _loadSlides, while user selections write back to the manager's current time slot, slide and
 * interaction. Two loading flags stop those rebuilds from echoing back into the selection
 * handlers. Duplicating time slots, slides and interactions runs on one BackgroundWorker and shows
 * a progress bar until it completes. Deletes from menus and buttons raise a Delete key on the
 * list, so single and multiple deletes share one confirmation path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;   // ToggleButton, ButtonBase
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;

using ZennoLix.Localization;
using ZennoLix.Panda.Controls;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.UI;

using ZenreVik.UI.Utility.Adapter;
using ZenreVik.UI.Utility;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ZenreVik.UI.Page
{
    /// <summary>
    /// Page_Schedule.xaml 的互動邏輯
    /// </summary>
    public partial class Page_Schedule : System.Windows.Controls.UserControl, IPage, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Argument bag for bgw_duplicate; the meaning of each param slot depends on enumtype and
        /// must match the order that bgw_duplicate_DoWork reads.
        /// </summary>
        private class ParamDuplicate
        {
            public enum DuplicateType
            {
                Unknown = 0,
                TimeSlot = 1,
                Slide = 2,
                Interactivity = 3
            }

            /// <summary>
            /// Selects which branch of bgw_duplicate_DoWork runs; Unknown matches no case, so the
            /// worker does nothing.
            /// </summary>
            public DuplicateType enumtype;
            /// <summary>
            /// TimeSlot: [new slot, source slot]; Slide: [slide list, target slot]; Interactivity:
            /// [source interaction, new interaction, owning slide].
            /// </summary>
            public object[] param;
        }

        #region IPage
        /// <summary>
        /// Rebuilds the time slots before the slides, because _loadSlides reads the current time
        /// slot, and _loadTimeSlots can set it when none is current.
        /// </summary>
        public void Refresh()
        {
            _loadTimeSlots();
            _loadSlides();
        }

        /// <summary>
        /// Leaving this page is never blocked, whatever the target page.
        /// </summary>
        public bool ConfirmSwitch(enumPage page)
        {
            return true;
        }

        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
        }

        /// <summary>
        /// Answers command availability for the host; commands not listed here leave args
        /// untouched, so the host's own default applies.
        /// </summary>
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                // Discard is available only when the playlist reports changes; with no playlist,
                // args.result keeps its incoming value but the command is still marked handled.
                case CommandType.Discrad:
                    {
                        Playlist pl = ManagerService.EditInfoManager.CurrentPlaylist;
                        if (pl != null)
                            args.result = pl.ContentChanged;
                        args.handled = true;
                    }
                    break;

                // Only the editor page is gated here; any other target page leaves args unhandled.
                case CommandType.GoToPage:
                    {
                        enumPage page = (enumPage)args.parameter;
                        if (page == enumPage.PAGE_PRESENTATION_EDITOR)
                        {   // 沒有目前的投影片時不可進入編輯頁
                            args.result = ManagerService.EditInfoManager.CurrentPresentation != null;
                            args.handled = true;
                        }
                    }
                    break;

                // Export is explicitly left unhandled, so args keep whatever the host set.
                case CommandType.Export:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 目前時段是否啟用觸發事件
        /// </summary>
        public bool EnableTrigger
        {
            get
            {
                // With no current time slot the trigger is reported as off, so the bound check box
                // shows unchecked.
                TimeSlotInfo timeslot = ManagerService.EditInfoManager.CurrentTimeSlot;
                return timeslot != null && timeslot.EnableTrigger;
            }
            set
            {
                // Returning early on an unchanged value also keeps a binding refresh from
                // re-prompting the user.
                if (value == EnableTrigger)
                    return;

                if (value == false)
                {
                    // 已有觸發事件時，停用前需要使用者確認
                    bool hasInteractivity = false;
                    // Scans the slide wrappers on screen, not the model, so the prompt reflects
                    // what the user can see in the current time slot.
                    foreach (WrapSlideInfo wsld in listSlide.Items)
                    {
                        if (wsld.Interactivity.Count > 0)
                        {
                            hasInteractivity = true;
                            break;
                        }
                    }

                    if (hasInteractivity)
                    {
                        string message = ManagerService.LangManager.Text("Text.Warning.DisableTriggerConfirm");
                        MessageBoxButton buttons = MessageBoxButton.YesNo;
                        // On any answer other than Yes the stored value is unchanged, but raising
                        // PropertyChanged makes the two-way bound check box read the getter again
                        // and revert.
                        if (MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(message, buttons, MessageBoxImage.None))
                        {
                            OnPropertyChanged("EnableTrigger");
                            return;
                        }
                    }
                }

                // The manager stores the flag on the time slot; the notification after it
                // refreshes the check box from the new state.
                ManagerService.EditInfoManager.EnableTrigger(ManagerService.EditInfoManager.CurrentTimeSlot, value);
                OnPropertyChanged("EnableTrigger");
            }
        }

        /// <summary>
        /// Read on every access from settings, so limit changes apply on the next reload;
        /// _loadTimeSlots compares the list count against it.
        /// </summary>
        public int MaxTimeSlotCount
        {
            get { return ManagerService.Settings.MaxScheduleCount; }
        }

        /// <summary>
        /// Used both to disable the add-slide button and to disable copy targets in
        /// _generate_copyMenuItems.
        /// </summary>
        public int MaxSlideCount
        {
            get { return ManagerService.Settings.MaxPresentationCount; }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// 當屬性被改變時引發
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// 引發屬性被改變事件
        /// </summary>
        /// <param name="name">The property that has a new value. 已被改變的屬性</param>
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means a subscriber removed between the check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// One worker serves every duplicate kind; a BackgroundWorker throws if RunWorkerAsync is
        /// called while it is busy, so a new duplication can only start after the previous one
        /// completes.
        /// </summary>
        BackgroundWorker bgw_duplicate = new BackgroundWorker();

        /// <summary>
        /// True while _loadTimeSlots rebuilds the list; listTimeSlot_SelectionChanged ignores
        /// events during that time so clearing or reselecting items does not write back to the
        /// manager.
        /// </summary>
        private bool m_bLoadingTimeSlot;
        /// <summary>
        /// Same guard for _loadSlides, checked by the slide and interaction selection handlers and
        /// by listInteractivity_SizeChanged.
        /// </summary>
        private bool m_bLoadingSlide;

        public Page_Schedule()
        {
            // InitializeComponent must run first so named controls such as listSlide exist before
            // anything touches them.
            InitializeComponent();

            // Bindings without an explicit source resolve against the page, which exposes
            // EnableTrigger and the count limits.
            this.DataContext = this;

            _init_backgroundworker();
        }

        /// <summary>
        /// Wired once in the constructor; attaching again would run each handler twice per job.
        /// </summary>
        private void _init_backgroundworker()
        {
            bgw_duplicate.DoWork += new DoWorkEventHandler(bgw_duplicate_DoWork);
            bgw_duplicate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_duplicate_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on a worker thread, so the manager calls below can raise its change events off the
        /// UI thread; the *Changed handlers marshal back through the Dispatcher for that reason.
        /// </summary>
        private void bgw_duplicate_DoWork(object sender, DoWorkEventArgs e)
        {
            ParamDuplicate param = e.Argument as ParamDuplicate;
            // An argument array with fewer than two entries is ignored and nothing is duplicated.
            if (param.param.Count() < 2)
                return;
            switch (param.enumtype)
            {
                case ParamDuplicate.DuplicateType.TimeSlot:
                    TimeSlotInfo copiedTimeSlot = param.param[0] as TimeSlotInfo;
                    TimeSlotInfo sourceTimeSlot = param.param[1] as TimeSlotInfo;
                    // The new slot is registered before its slides are copied into it from the
                    // source slot.
                    ManagerService.EditInfoManager.AddTimeSlot(copiedTimeSlot);
                    ManagerService.EditInfoManager.DuplicateSlides(copiedTimeSlot, sourceTimeSlot);
                    break;

                case ParamDuplicate.DuplicateType.Slide:
                    IEnumerable<SlideInfo> slidelist = param.param[0] as IEnumerable<SlideInfo>;
                    TimeSlotInfo targetTimeSlot = param.param[1] as TimeSlotInfo;
                    // The slide list arrives already in on-screen order from
                    // MenuItemSlideCopy_Click, so the copies keep that order.
                    ManagerService.EditInfoManager.DuplicateSlides(slidelist, targetTimeSlot);
                    break;

                case ParamDuplicate.DuplicateType.Interactivity:
                    InteractivityInfo from = param.param[0] as InteractivityInfo;
                    InteractivityInfo to = param.param[1] as InteractivityInfo;
                    SlideInfo slide = param.param[2] as SlideInfo;
                    // The new interaction already holds the user's dialog settings; the source
                    // supplies whatever the manager copies from it onto the slide.
                    ManagerService.EditInfoManager.DuplicateInteractivity(from, to, slide);
                    break;
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker (the UI thread here), so the command can
        /// touch UI; it hides the bar shown when the job started.
        /// </summary>
        private void bgw_duplicate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var showProgBarCmd = Commands.ShowHideProgressBar;
            if (showProgBarCmd.CanExecute(false))
                showProgBarCmd.Execute(false);

        }

        #region 用於 Copy, Paste Interactivity
        /// <summary>
        /// 被選來 copy 的 interactivity
        /// </summary>
        private WrapInteractivityInfo InteractivityToBeCopied
        {
            // Set by Copy and cleared at the end of every paste attempt that gets past the limit
            // check; Paste menu visibility and enabled state read it.
            get;
            set;
        }
        #endregion

        #region xaml 事件

        /// <summary>
        /// Subscribes on every load and unsubscribes on unload, so a page that leaves and returns
        /// does not collect duplicate handlers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.EditInfoManager.CurrentTimeSlotChanged += new EventHandler(EditInfoManager_CurrentTimeSlotChanged);
            ManagerService.EditInfoManager.CurrentSlideChanged += new EventHandler(EditInfoManager_CurrentSlideChanged);
            ManagerService.EditInfoManager.CurrentInteractivityChanged += new EventHandler(EditInfoManager_CurrentInteractivityChanged);
            ManagerService.EditInfoManager.TimeSlotsChanged += new EventHandler(EditInfoManager_TimeSlotsChanged);
            ManagerService.EditInfoManager.SlidesChanged += new EventHandler(EditInfoManager_SlidesChanged);
            ManagerService.EditInfoManager.InteractivitiesChanged += new EventHandler(EditInfoManager_InteractivitiesChanged);
            ManagerService.TemplateManager.UpdateThumbnailEvent += new UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.LangManager.CultureChanged += new EventHandler(LangManager_CultureChanged);

            // Clearing the copied interaction on each load means Paste is hidden until something
            // is copied again.
            this.InteractivityToBeCopied = null;

            // Lists are built before the cleanup below, so the fallback selection in _loadSlides
            // may already have set a current slide.
            _loadTimeSlots();
            _loadSlides();
            // A current slide with no current presentation is removed from the model by UUID; the
            // resulting SlidesChanged event rebuilds the slide list.
            if (ManagerService.EditInfoManager.CurrentPresentation == null && ManagerService.EditInfoManager.CurrentSlide != null)
            {
                Guid uuid = ManagerService.EditInfoManager.CurrentSlide.UUID;
                ManagerService.EditInfoManager.RemoveSlide(uuid);
            }

            // 讓 Trigger Enable 的 check box 可以顯示/隱藏
            Playlist pl = ManagerService.EditInfoManager.CurrentPlaylist;
            // With no playlist the check box keeps its existing visibility.
            if (pl != null)
            {
                if (pl.TemplateSpecialType == TemplateSpecialType.OneSlideWithDeviceTrigger)
                    ckbEnableTrigger.Visibility = System.Windows.Visibility.Visible;
                else
                    ckbEnableTrigger.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate works because delegate equality compares target and method,
            // so it matches the instance added in UserControl_Loaded.
            ManagerService.EditInfoManager.CurrentTimeSlotChanged -= new EventHandler(EditInfoManager_CurrentTimeSlotChanged);
            ManagerService.EditInfoManager.CurrentSlideChanged -= new EventHandler(EditInfoManager_CurrentSlideChanged);
            ManagerService.EditInfoManager.CurrentInteractivityChanged -= new EventHandler(EditInfoManager_CurrentInteractivityChanged);
            ManagerService.EditInfoManager.TimeSlotsChanged -= new EventHandler(EditInfoManager_TimeSlotsChanged);
            ManagerService.EditInfoManager.SlidesChanged -= new EventHandler(EditInfoManager_SlidesChanged);
            ManagerService.EditInfoManager.InteractivitiesChanged -= new EventHandler(EditInfoManager_InteractivitiesChanged);
            ManagerService.TemplateManager.UpdateThumbnailEvent -= new UpdateThumbnailEventHandler(TemplateManager_UpdateThumbnailEvent);
            ManagerService.LangManager.CultureChanged -= new EventHandler(LangManager_CultureChanged);
        }

        /// <summary>
        /// Syncs the list selection to the manager's current slot; the SelectionChanged this causes
        /// writes back the same slot.
        /// </summary>
        private void EditInfoManager_CurrentTimeSlotChanged(object sender, EventArgs e)
        {
            if (ManagerService.EditInfoManager.CurrentTimeSlot != null)
            {
                Guid guid = ManagerService.EditInfoManager.CurrentTimeSlot.UUID;
                foreach (WrapTimeSlotInfo wtsl in listTimeSlot.Items)
                {
                    // The loop does not stop at the first match; if UUIDs repeat, the last
                    // matching wrapper is selected.
                    if (wtsl.Content.UUID.Equals(guid))
                        listTimeSlot.SelectedItem = wtsl;
                }
            }
            else listTimeSlot.SelectedItem = null;
        }

        private void EditInfoManager_CurrentSlideChanged(object sender, EventArgs e)
        {
            // While an interaction is current, the slide list stays unselected so that only the
            // interaction appears highlighted.
            if (ManagerService.EditInfoManager.CurrentSlide != null && ManagerService.EditInfoManager.CurrentInteractivity == null)
            {
                Guid guid = ManagerService.EditInfoManager.CurrentSlide.UUID;
                foreach (WrapSlideInfo wsld in listSlide.Items)
                {
                    if (wsld.Content.UUID.Equals(guid))
                        listSlide.SelectedItem = wsld;
                }
            }
            else listSlide.SelectedItem = null;
        }

        private void EditInfoManager_CurrentInteractivityChanged(object sender, EventArgs e)
        {
            // Clearing slide selection first keeps a slide and an interaction from both looking
            // selected.
            InteractivityInfo currInteractivity = ManagerService.EditInfoManager.CurrentInteractivity;
            if (currInteractivity != null)
                listSlide.SelectedItems.Clear();

            // Every wrapper is visited so that previously highlighted interactions on other slides
            // are reset to Guid.Empty.
            foreach (WrapSlideInfo wsld in listSlide.Items)
            {
                if (currInteractivity != null)
                {
                    if (wsld.Interactivity.FirstOrDefault(a => a.UUID == currInteractivity.UUID) != null)
                        wsld.SelectedInteractivityID = currInteractivity.UUID;
                    else
                        wsld.SelectedInteractivityID = Guid.Empty;
                }
                else
                    wsld.SelectedInteractivityID = Guid.Empty;
            }
        }

        private void EditInfoManager_TimeSlotsChanged(object sender, EventArgs e)
        {
            // Change events may come from the duplicate worker thread; touching listTimeSlot there
            // would throw, so the reload is queued on the UI thread.
            if (this.Dispatcher.CheckAccess())
                _loadTimeSlots();
            else
            {
                // 在 Addslide 時，這邊會連動過來非上層執行緒，造成無法設定 SelectedItem 的問題(導致無法 enrter edit page)
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadTimeSlotsCallback(_loadTimeSlots));
            }
        }

        /// <summary>
        /// Same marshalling as for time slots; slide changes raised from the worker reload on the
        /// UI thread.
        /// </summary>
        private void EditInfoManager_SlidesChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                _loadSlides();
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadSlidesCallback(_loadSlides));
            }
        }

        /// <summary>
        /// Interactions are shown inside the slide wrappers, so an interaction change rebuilds the
        /// whole slide list.
        /// </summary>
        private void EditInfoManager_InteractivitiesChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                _loadSlides();
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new LoadSlidesCallback(_loadSlides));
            }
        }

        private void TemplateManager_UpdateThumbnailEvent(object sender, UpdateThumbnailEventArgs e)
        {
            // Always queued, even on the UI thread, so the reload runs after the current work and
            // picks up the new thumbnail.
            this.Dispatcher.BeginInvoke(new UpdateThumbnailCallback(_loadSlides));
        }

        /// <summary>
        /// Wrappers cache display text; each one is told to rebuild it, which avoids a full reload
        /// and keeps selection and expansion as they are.
        /// </summary>
        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            foreach (WrapTimeSlotInfo wtsl in listTimeSlot.Items)
            {
                wtsl.CultureChange();
            }
            foreach (WrapSlideInfo wsld in listSlide.Items)
            {
                wsld.CultureChange();
            }
        }

        /// <summary>
        /// 重新載入時段列表；預設 Screen Off 時段不列出，改附掛於預設時段
        /// </summary>
        private void _loadTimeSlots()
        {
            // Set before Items.Clear, which itself raises SelectionChanged, and reset in finally
            // so an exception cannot leave selection handling switched off.
            m_bLoadingTimeSlot = true;
            try
            {
                // One timestamp for all wrappers, so every slot computes its next occurrence from
                // the same moment.
                DateTime now = DateTime.Now;
                listTimeSlot.Items.Clear();

                WrapTimeSlotInfo selectedTimeSlot = null;
                WrapTimeSlotInfo defaultScreenOff = null;
                WrapTimeSlotInfo defaultTimeSlot = null;
                TimeSlotInfo currTimeSlot;
                foreach (TimeSlotInfo tsl in ManagerService.EditInfoManager.TimeSlots)
                {
                    WrapTimeSlotInfo wtsl = new WrapTimeSlotInfo(tsl);
                    wtsl.UpdateOcurrDateTime(now);

                    // The default screen-off slot is kept out of the list and only remembered, so
                    // it can be attached to the default slot below.
                    if (tsl.IsDefault && tsl.IsScreenOff)
                        defaultScreenOff = wtsl;
                    else
                    {
                        if (tsl.IsDefault)
                            defaultTimeSlot = wtsl;
                        listTimeSlot.Items.Add(wtsl);
                    }

                    // Matches by UUID, so a current slot that is the hidden screen-off slot is
                    // still found, but selecting that wrapper later does nothing visible.
                    currTimeSlot = ManagerService.EditInfoManager.CurrentTimeSlot;
                    if (currTimeSlot != null && tsl.UUID.Equals(currTimeSlot.UUID))
                        selectedTimeSlot = wtsl;
                }

                // Attached only when both exist; the time slot dialog then shows and edits the
                // screen-off times as extra info on the default slot.
                if (defaultTimeSlot != null && defaultScreenOff != null)
                {
                    defaultTimeSlot.HasExtraInfo = true;
                    defaultTimeSlot.ExtraInfo = defaultScreenOff;
                }

                if (listTimeSlot.Items.Count > 0)
                {
                    // When no slot is current or the current one is not listed, the first item
                    // becomes current in the manager as well as in the list.
                    if (selectedTimeSlot == null)
                    {   // 沒有目前時段時，以第一個時段為目前時段
                        selectedTimeSlot = listTimeSlot.Items[0] as WrapTimeSlotInfo;
                        ManagerService.EditInfoManager.CurrentTimeSlot = selectedTimeSlot.Content;
                    }
                    listTimeSlot.SelectedItem = selectedTimeSlot;
                }

                // Compares the list count, which excludes the hidden default screen-off slot.
                btnAddTimeSlot.IsEnabled = (listTimeSlot.Items.Count <= MaxTimeSlotCount);
            }
            finally
            {
                m_bLoadingTimeSlot = false;
            }
        }

        /// <summary>
        /// 重新載入目前時段的投影片列表，保留原本的展開狀態
        /// </summary>
        private void _loadSlides()
        {
            // Guard set before disposing and clearing old wrappers, because removing the selected
            // item raises SelectionChanged.
            m_bLoadingSlide = true;
            try
            {
                List<Guid> expandedSlideIDs = new List<Guid>();
                // Expansion lives only in the wrappers, so it is collected by slide UUID before
                // they are disposed and replaced.
                foreach (WrapSlideInfo wsld in listSlide.Items)
                {
                    if (wsld.IsExpanded)
                        expandedSlideIDs.Add(wsld.Content.UUID);
                    wsld.Dispose();
                }
                listSlide.Items.Clear();

                TimeSlotInfo currTimeSlot = ManagerService.EditInfoManager.CurrentTimeSlot;
                // With no current slot the list stays empty and the add-slide panel keeps its
                // previous visibility.
                if (currTimeSlot == null)
                    return;

                if (currTimeSlot.IsScreenOff)
                {   // Screen Off 時段沒有投影片
                    // Hidden keeps the panel's layout space, unlike Collapsed, so the page does
                    // not shift between screen-off and normal slots.
                    pnlAddSlide.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }

                pnlAddSlide.Visibility = System.Windows.Visibility.Visible;
                // Switching slots changes what EnableTrigger returns, so the check box is told to
                // read it again.
                OnPropertyChanged("EnableTrigger");

                WrapSlideInfo selectedSlide = null;
                SlideInfo currSlide = ManagerService.EditInfoManager.CurrentSlide;
                InteractivityInfo currInteractivity = ManagerService.EditInfoManager.CurrentInteractivity;
                foreach (SlideInfo sld in ManagerService.EditInfoManager.Slides)
                {
                    WrapSlideInfo wsld = new WrapSlideInfo(sld);
                    listSlide.Items.Add(wsld);

                    if (currSlide != null && sld.UUID == currSlide.UUID)
                        selectedSlide = wsld;

                    if (expandedSlideIDs.Contains(sld.UUID))
                        wsld.IsExpanded = true;

                    // The slide that owns the current interaction is expanded and highlights it
                    // even if it was collapsed before the reload.
                    if (currInteractivity != null
                        && sld.Interactivity.FirstOrDefault(a => a.UUID == currInteractivity.UUID) != null)
                    {   // 目前事件所屬的投影片要展開
                        wsld.SelectedInteractivityID = currInteractivity.UUID;
                        wsld.IsExpanded = true;
                    }
                }

                if (listSlide.Items.Count > 0)
                {
                    // Falls back to the first slide and makes it current in the manager;
                    // CurrentInteractivity is left as is.
                    if (selectedSlide == null)
                    {
                        selectedSlide = listSlide.Items[0] as WrapSlideInfo;
                        ManagerService.EditInfoManager.CurrentSlide = selectedSlide.Content;
                    }
                    listSlide.ScrollIntoView(selectedSlide);
                    // With an interaction current, the slide is only scrolled to and not selected,
                    // matching EditInfoManager_CurrentSlideChanged.
                    if (currInteractivity == null)
                        listSlide.SelectedItem = selectedSlide;
                }

                // Strict less-than: with MaxSlideCount 20, adding is disabled once 20 slides are
                // listed.
                btnAddSlide.IsEnabled = (listSlide.Items.Count < MaxSlideCount);
            }
            finally
            {
                m_bLoadingSlide = false;
            }
        }

        /// <summary>
        /// Pushes user selection to the manager; a cleared selection (null) leaves the current slot
        /// unchanged.
        /// </summary>
        private void listTimeSlot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoadingTimeSlot)
                return;

            WrapTimeSlotInfo timeslot = listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (timeslot != null)
                ManagerService.EditInfoManager.CurrentTimeSlot = timeslot.Content;
        }

        /// <summary>
        /// Choosing a slide clears the current interaction, so the slide and its interactions are
        /// never both current.
        /// </summary>
        private void listSlide_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoadingSlide)
                return;
            WrapSlideInfo slide = listSlide.SelectedItem as WrapSlideInfo;
            if (slide != null)
            {
                ManagerService.EditInfoManager.CurrentSlide = slide.Content;
                ManagerService.EditInfoManager.CurrentInteractivity = null;
            }
        }

        /// <summary>
        /// The sender is the per-slide interaction list from the item template; a null selection
        /// clears the current interaction in the manager.
        /// </summary>
        private void listInteractivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoadingSlide)
                return;
            var box = sender as ListBox;
            WrapInteractivityInfo interactivity = box.SelectedItem as WrapInteractivityInfo;
            if (interactivity != null)
            {
                box.ScrollIntoView(box.SelectedItem);
                ManagerService.EditInfoManager.CurrentInteractivity = interactivity.Content;
            }
            else
                ManagerService.EditInfoManager.CurrentInteractivity = null;
        }

        /// <summary>
        /// 有時在 load interactions 時 UI 還沒算好 ScrollViewer 的 HorizontalOffset, 造成按鈕擋住 thumbnail
        /// http://stackoverflow.com/questions/166921/how-to-scroll-an-ensurevisible-on-a-listbox-with-horizontal-scrolling-after-filli
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listInteractivity_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // During a reload the scroll viewer's offset may not be laid out yet, so the selected
            // interaction is brought into view again once the list has a size.
            var box = sender as ListBox;
            if (box == null)
                return;
            if (m_bLoadingSlide && box.SelectedItem != null)
            {
                box.ScrollIntoView(box.SelectedItem);
            }
        }

        private void btnAddSlide_Click(object sender, RoutedEventArgs e)
        {
            // Only records the intent; the slide is created after a template is picked on the
            // template page.
            ManagerService.EditInfoManager.SetAddMode(EnumAddMode.Slide, new SlideInfo());
            _switch_to_template_select_page();
        }

        private void btnAddTrigger_Click(object sender, RoutedEventArgs e)
        {
            SlideInfo curSlideInfo = ManagerService.EditInfoManager.CurrentSlide;
            if (curSlideInfo == null)
                return;

            // Compares for equality against the limit; the interaction count is checked before the
            // dialog opens.
            if (curSlideInfo.Interactivity.Count == PlaylistTranslatorConstant.GPIO_MAX_COUNT)
            {
                System.Windows.MessageBox.Show("Current version supports at most "
                    + PlaylistTranslatorConstant.GPIO_MAX_COUNT.ToString() + " trigger events for each slide.", string.Empty, 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Wrapper for a new interaction on the current slide; it is not added to the slide
            // here.
            WrapInteractivityInfo winfo = new WrapInteractivityInfo(curSlideInfo);

            var lastInteractivity = curSlideInfo.Interactivity.LastOrDefault();
            // Only the last interaction is inspected; if it is a button trigger, its button effect
            // settings are copied as defaults.
            if (lastInteractivity != null && lastInteractivity.Mode == InteractivityMode.GPIO_BUTTON)
            {   // 增加按鈕新動作時，沿用上一個按鈕事件的效果設定
                winfo.ButtonEffectApplyToAll = lastInteractivity.ButtonEffectApplyToAll;
                winfo.ButtonEffect = lastInteractivity.ButtonEffect;
                winfo.ButtonEffectBlinkInterval = lastInteractivity.ButtonEffectBlinkInterval;
            }

            if (_show_set_interactivity_dialog(winfo))  // 顯示 Dialog 讓使用者修改設定
            {
                // The configured interaction is handed to the add mode, and the template page
                // completes the addition.
                ManagerService.EditInfoManager.SetAddMode(EnumAddMode.Interactivity, winfo.Content);
                _switch_to_template_select_page();
            }
        }

        private void _switch_to_template_select_page()
        {
            enumPage gotoPage = enumPage.PAGE_TEMPLATE_SELECT;
            var gotoCmd = Commands.GoToPage;
            // Navigation is skipped silently when the command refuses.
            if (gotoCmd.CanExecute(gotoPage))
                gotoCmd.Execute(gotoPage);
        }

        #region 複製投影片 - 選單生成
        /// <summary>
        /// 根據 TimeSlot 列表內容，生成選單。若遇到 ScreenOff Timeslot 用另外的 Slide 則併至前面選項
        /// </summary>
        /// <param name="parentContainer">目標選單</param>
        private void _generate_copyMenuItems(ItemCollection parentContainer)
        {
            // Rebuilt on every open, so limits, names and the current slot reflect the present
            // state.
            if (parentContainer == null)
                return;

            parentContainer.Clear();

            // Copied from SelectedItems because that collection can change while the menu is being
            // built.
            List<WrapSlideInfo> rawSlideList = new List<WrapSlideInfo>();   // 被要求複製的 slide 清單
            foreach (object o in listSlide.SelectedItems)
            {
                WrapSlideInfo wsld = o as WrapSlideInfo;
                if (wsld != null)
                    rawSlideList.Add(wsld);
            }

            // - 目前時段
            MenuItem currentmenu = new MenuItem();
            // CurrentTimeSlot must be non-null here, since its Name and UUID are read directly.
            currentmenu.Header = ManagerService.LangManager.Text("Header.Menu.Duplicate.TimeSlot.Current")
                                    + " (" + ManagerService.EditInfoManager.CurrentTimeSlot.Name + ")";
            currentmenu.DataContext = ManagerService.EditInfoManager.CurrentTimeSlot;
            // Disabled when the copy would overflow; e.g. MaxSlideCount 10 with 3 selected and 8
            // listed gives 11, while 7 listed gives exactly 10, which is allowed.
            if (rawSlideList.Count + listSlide.Items.Count > MaxSlideCount)
                currentmenu.IsEnabled = false;  // 超過上限先關閉
            parentContainer.Add(currentmenu);

            // - 分隔線
            parentContainer.Add(new Separator());

            // - 替代時段
            int tslcount = 0;   // 預設 timeslot 的數目
            // DataContext on each item carries the target TimeSlotInfo that
            // MenuItemSlideCopy_Click reads back.
            foreach (WrapTimeSlotInfo wtsl in listTimeSlot.Items)   // listItem 中可能包含 ScreenOff 時段
            {
                if (wtsl.IsScreenOff == true)
                    continue;   // 不處理此時段

                if (wtsl.Content.UUID.Equals(ManagerService.EditInfoManager.CurrentTimeSlot.UUID))  // 跳過與當前時段相同者
                    continue;

                MenuItem menu = new MenuItem();
                menu.Header = wtsl.DisplayName;
                menu.DataContext = wtsl.Content;
                // Other slots are not loaded in listSlide, so their slide count comes from the
                // manager.
                if (rawSlideList.Count + ManagerService.EditInfoManager.GetSlideCount(wtsl.Content) > MaxSlideCount)
                    menu.IsEnabled = false; // 超過上限先關閉
                parentContainer.Add(menu);
                tslcount++;
            }

            // - 為了美觀，只在有其他時段的狀況下才添加此分隔線
            if (tslcount > 0)
                parentContainer.Add(new Separator());

            // - 新時段項目
            MenuItem newmenu = new MenuItem();
            newmenu.Header = ManagerService.LangManager.Text("Header.Menu.Duplicate.TimeSlot.New");
            // A null DataContext marks the create-new-slot entry for MenuItemSlideCopy_Click.
            newmenu.DataContext = null;
            // Follows the add-time-slot button, so the new-slot entry is unavailable when the slot
            // limit is reached.
            newmenu.IsEnabled = btnAddTimeSlot.IsEnabled;
            parentContainer.Add(newmenu);
        }
        #endregion

        private void btnCopySlide_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
                return;

            // A clicked slide outside the current selection replaces the selection, which also
            // makes it the current slide through listSlide_SelectionChanged.
            WrapSlideInfo wsld = (sender as Button).DataContext as WrapSlideInfo;
            bool selected = false;
            foreach (var o in listSlide.SelectedItems)  // 是否被選？
            {
                WrapSlideInfo s = o as WrapSlideInfo;
                if (s.Content.UUID.Equals(wsld.Content.UUID))   // 被選者：不動作
                {
                    selected = true;
                    break;
                }
            }
            if (selected == false)  // 未被選：設為主控以複製
                listSlide.SelectedItem = wsld;

            // The menu is opened under the button by code instead of by right-click, then filled;
            // its items are generated after IsOpen is set.
            btn.ContextMenu.IsEnabled = true;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;

            _generate_copyMenuItems(btn.ContextMenu.Items);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
                return;
            // The list box is found by walking up from the button, so the same handler serves time
            // slot, slide and interaction templates.
            var box = this._find_parent<ListBox>(btn);
            if (box == null)
                return;

            object target = (sender as Button).DataContext;
            var selected = box.SelectedItems.Cast<object>();
            // Clicking delete on one of several selected items deletes the whole selection through
            // list_KeyDown; otherwise only the clicked item is deleted.
            if (selected.Count() > 1 && selected.Contains(target))
            {
                this._raise_list_keydown_delete(box);
                return;
            }

            // Each branch confirms with a count of 1 and removes by UUID; the manager's change
            // events then reload the lists.
            if (target is WrapTimeSlotInfo)
            {   // time slot
                string title = ManagerService.LangManager.Text("Header.Schedule.Title");
                if (this._confirm_delete_item(1, title))
                {
                    WrapTimeSlotInfo timeslot = target as WrapTimeSlotInfo;
                    ManagerService.EditInfoManager.RemoveTimeSlot(timeslot.Content.UUID);
                }
            }
            else if (target is WrapSlideInfo)
            {   // slide
                string title = ManagerService.LangManager.Text("Header.Presentation");
                if (this._confirm_delete_item(1, title))
                {
                    WrapSlideInfo slide = target as WrapSlideInfo;
                    ManagerService.EditInfoManager.RemoveSlide(slide.Content.UUID);
                }
            }
            else if (target is WrapInteractivityInfo)
            {   // interactivity
                string title = ManagerService.LangManager.Text("Header.EventTrigger");
                if (this._confirm_delete_item(1, title))
                {
                    WrapInteractivityInfo interactivity = target as WrapInteractivityInfo;
                    ManagerService.EditInfoManager.RemoveInteractivity(interactivity.Content.UUID);
                }
            }
        }

        private void btnSetSlide_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the wrapper and the result is pushed to the manager only if the
            // dialog is not cancelled.
            WrapSlideInfo wsld = (sender as Button).DataContext as WrapSlideInfo;
            _show_set_slide_dialog(wsld);
        }

        private void btnEditSlide_Click(object sender, RoutedEventArgs e)
        {
            WrapSlideInfo wsld = (sender as Button).DataContext as WrapSlideInfo;
            // Passing a null interaction makes the editor target the slide itself.
            if (wsld != null)
                _go_to_editpage(wsld.Content, null);
        }

        private void btnSetInteractivity_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as Button).DataContext as WrapInteractivityInfo;
            _do_set_interactivity(wact);
        }

        private void btnEditInteractivity_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo winfo = (sender as Button).DataContext as WrapInteractivityInfo;
            // The interaction's owning slide becomes current together with the interaction.
            if (winfo != null)
                _go_to_editpage(winfo.SlideInfo, winfo.Content);
        }

        private void MenuItemSlideCopy_Click(object sender, RoutedEventArgs e)
        {
            var mitem = sender as MenuItem;
            if (mitem == null)
                return;

            // The selection is read at click time, after the menu was generated from the same
            // selection.
            List<WrapSlideInfo> rawSlideList = new List<WrapSlideInfo>();
            foreach (object o in listSlide.SelectedItems)
            {
                WrapSlideInfo wsld = o as WrapSlideInfo;
                if (wsld != null)
                    rawSlideList.Add(wsld);
            }

            // - 複製到 (沿用舊的做法)
            List<SlideInfo> slidelist = new List<SlideInfo>();
            // Sorted by list position so copied slides keep their on-screen order whatever order
            // they were selected in.
            foreach (WrapSlideInfo wsld in rawSlideList.OrderBy(x => listSlide.Items.IndexOf(x)))
                slidelist.Add(wsld.Content);

            TimeSlotInfo targetTimeSlot = mitem.DataContext as TimeSlotInfo;    // dataContext 為空者：為新增項目
            // The new-slot entry first asks for a slot whose name must not clash with any listed
            // name.
            if (targetTimeSlot == null)
            {
                // 創建時段要求檢查名稱：不可重複
                List<string> existTimeslotNames = new List<string>();
                foreach (WrapTimeSlotInfo wtslName in listTimeSlot.Items)
                {
                    existTimeslotNames.Add(wtslName.Name);
                }

                WrapTimeSlotInfo wtsl = _create_new_timeslot(existTimeslotNames);
                if (wtsl == null)
                    return; // cancel

                // A new screen-off slot cannot hold slides, so the copy stops; the slot is not
                // added in that case.
                if (wtsl.IsScreenOff == true)
                    return;

                targetTimeSlot = wtsl.Content;  // 當 new timeslot 是 targetTimeSlot 時
                // Added on the UI thread before the worker starts, so the worker only copies
                // slides into an existing slot.
                ManagerService.EditInfoManager.AddTimeSlot(targetTimeSlot);
            }
            List<object> paramlist = new List<object>();
            paramlist.Add(slidelist);
            paramlist.Add(targetTimeSlot);
            ParamDuplicate param = new ParamDuplicate();
            param.enumtype = ParamDuplicate.DuplicateType.Slide;
            param.param = paramlist.ToArray();

            // Worker starts first and the progress bar is shown after; RunWorkerCompleted hides
            // it.
            bgw_duplicate.RunWorkerAsync(param);
            var showProgBarCmd = Commands.ShowHideProgressBar;
            if (showProgBarCmd.CanExecute(true))
                showProgBarCmd.Execute(true);
        }

        private void MenuItemSlideDelete_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the list's Delete key path, so multi-selection and confirmation behave
            // as with the keyboard.
            this._raise_list_keydown_delete(listSlide);
        }

        private void ctrlDefaultPresentationImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapSlideInfo wsld = (sender as System.Windows.Controls.Control).DataContext as WrapSlideInfo;
            if (wsld != null)
                _go_to_editpage(wsld.Content, null);
        }

        private void ctrlDefaultPresentationSetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With one slide or none, double-clicking the settings area opens no dialog.
            if (listSlide.Items.Count <= 1)
                return;

            WrapSlideInfo wsld = (sender as System.Windows.Controls.Control).DataContext as WrapSlideInfo;
            _show_set_slide_dialog(wsld);
        }

        private void ctrlInteractivityImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapInteractivityInfo winfo = (sender as System.Windows.Controls.Control).DataContext as WrapInteractivityInfo;
            if (winfo != null)
                _go_to_editpage(winfo.SlideInfo, winfo.Content);    // 編輯的對象為事件目標
        }

        private void ctrlInteractivitySetting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as System.Windows.Controls.Control).DataContext as WrapInteractivityInfo;
            _do_set_interactivity(wact);
        }

        private void MenuItemInteractivityCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copy is refused when the current slide is already at the trigger limit.
            SlideInfo curSlideInfo = ManagerService.EditInfoManager.CurrentSlide;
            if (curSlideInfo == null)
                return;

            if (curSlideInfo.Interactivity.Count == PlaylistTranslatorConstant.GPIO_MAX_COUNT)
            {
                System.Windows.MessageBox.Show("Current version supports at most "
                    + PlaylistTranslatorConstant.GPIO_MAX_COUNT.ToString() + " trigger events for each slide.", string.Empty,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The clipboard holds the wrapper, not a snapshot; later edits to the source show up
            // when pasting.
            WrapInteractivityInfo winfo = (sender as System.Windows.Controls.Control).DataContext as WrapInteractivityInfo;
            if (winfo != null)
                this.InteractivityToBeCopied = winfo;
        }

        private void MenuItemInteractivityPaste_Click(object sender, RoutedEventArgs e)
        {
            // Paste can be invoked from an interaction (paste onto its slide) or from a slide
            // itself.
            object target = (sender as System.Windows.Controls.Control).DataContext;
            SlideInfo curSlideInfo = null;
            if (target is WrapInteractivityInfo)
                curSlideInfo = (target as WrapInteractivityInfo).SlideInfo;
            else if (target is WrapSlideInfo)
                curSlideInfo = (target as WrapSlideInfo).Content;
            if (curSlideInfo == null)
                return;
            _do_paste_interactivity(curSlideInfo);
        }

        private void _do_paste_interactivity(SlideInfo slideInfo)
        {
            if (this.InteractivityToBeCopied == null)
                return;

            // Checked against the target slide, which may differ from the slide the interaction
            // was copied from.
            if (slideInfo.Interactivity.Count >= PlaylistTranslatorConstant.GPIO_MAX_COUNT)
            {
                System.Windows.MessageBox.Show("Current version supports at most "
                    + PlaylistTranslatorConstant.GPIO_MAX_COUNT.ToString() + " trigger events for each slide.", string.Empty,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Settings are copied into a fresh wrapper for the target slide, so the user edits the
            // copy and the source stays as it was.
            WrapInteractivityInfo winfo = new WrapInteractivityInfo(slideInfo);
            winfo.UpdateSetting(this.InteractivityToBeCopied);
            if (_show_set_interactivity_dialog(winfo))  // 顯示 Dialog 讓使用者修改設定
            {
                // - new Interactivity
                List<object> paramlist = new List<object>();
                paramlist.Add(this.InteractivityToBeCopied.Content);
                paramlist.Add(winfo.Content);
                paramlist.Add(slideInfo);
                ParamDuplicate param = new ParamDuplicate();
                param.enumtype = ParamDuplicate.DuplicateType.Interactivity;
                param.param = paramlist.ToArray();

                // Argument order is [source content, new content, slide], matching the
                // Interactivity branch of bgw_duplicate_DoWork.
                bgw_duplicate.RunWorkerAsync(param);
                var showProgBarCmd = Commands.ShowHideProgressBar;
                if (showProgBarCmd.CanExecute(true))
                    showProgBarCmd.Execute(true);
            }
            // Cleared whether the dialog was confirmed or cancelled, so each copy allows exactly
            // one paste attempt.
            this.InteractivityToBeCopied = null;
        }

        private void MenuItemInteractivityEdit_Click(object sender, RoutedEventArgs e)
        {
            WrapInteractivityInfo wact = (sender as System.Windows.Controls.Control).DataContext as WrapInteractivityInfo;
            _do_set_interactivity(wact);
        }

        private void MenuItemInteractivityDelete_Click(object sender, RoutedEventArgs e)
        {
            // Context menus live in their own popup tree; the element that opened the menu is
            // found through its PlacementTarget, and the list box is found from there.
            FrameworkElement targetElement = null;
            System.Windows.Controls.MenuItem menu = sender as System.Windows.Controls.MenuItem;
            if (menu != null)
            {
                var contextMenu = this._find_parent<ContextMenu>(menu);
                if (contextMenu != null)
                    targetElement = contextMenu.PlacementTarget as FrameworkElement;
            }
            if (targetElement == null)
                return;

            var listBox = this._find_parent<ListBox>(targetElement);
            if (listBox != null)
                _raise_list_keydown_delete(listBox);
        }


        private void _show_set_slide_dialog(WrapSlideInfo wsld)
        {
            SlideSettingDialog dialog = new SlideSettingDialog(wsld);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            // ShowDialog returns a nullable bool; only an explicit false counts as cancel, so null
            // also applies the changes.
            bool? result = dialog.ShowDialog();
            if (result == false)
                return;
            // The wrapper has already been modified by the dialog; this hands the updated slide to
            // the manager.
            ManagerService.EditInfoManager.UpdateSlide(wsld.Content);
        }

        private void _do_set_interactivity(WrapInteractivityInfo w)
        {
            // Changes are sent to the manager only when the dialog is not cancelled.
            if (_show_set_interactivity_dialog(w))  // 顯示 Dialog 讓使用者修改設定
            {
                ManagerService.EditInfoManager.UpdateInteractivity(w.Content);
            }
        }

        private bool _show_set_interactivity_dialog(WrapInteractivityInfo wact)
        {
            InteractivitySettingDialog idialog = new InteractivitySettingDialog(wact);
            idialog.Owner = System.Windows.Application.Current.MainWindow;
            // As with the slide dialog, only false means cancel; null returns true.
            bool? result = idialog.ShowDialog();
            if (result == false)
                return false;

            return true;
        }

        // listbox 點擊空白處不要選任何物件
        private void list_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).SetSelectedItem(null);
        }



        /// <summary>
        /// 設定編輯等級與目前編輯投影片(限制 undo/redo 堆疊於投影片等級)
        /// </summary>
        /// <param name="sld">編輯目標投影片</param>
        private void _go_to_editpage(SlideInfo sld, InteractivityInfo act)
        {
            // A null slide does nothing; otherwise the slide is set before the interaction so that
            // the interaction belongs to the slide already current.
            if (sld == null)
                return;
            ManagerService.EditInfoManager.CurrentSlide = sld;
            ManagerService.EditInfoManager.CurrentInteractivity = act;
            enumPage gotoPage = enumPage.PAGE_PRESENTATION_EDITOR;
            var gotoCmd = Commands.GoToPage;
            // The page's CanExecute allows the editor only when a presentation is current, so
            // navigation may silently not happen.
            if (gotoCmd.CanExecute(gotoPage))
                gotoCmd.Execute(gotoPage);
        }

        #region schedule 編輯

        private void btnAddTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            // 創建時段要求檢查名稱：不可重複
            List<string> existTimeslotNames = new List<string>();
            // Names of all listed slots are passed so the dialog can refuse a duplicate name.
            foreach (WrapTimeSlotInfo wtslName in listTimeSlot.Items)
            {
                existTimeslotNames.Add(wtslName.Name);
            }

            WrapTimeSlotInfo wtsl = _create_new_timeslot(existTimeslotNames);
            if (wtsl == null)
                return; // cancel

            // The new slot becomes current right away, which reloads the slide list for it.
            ManagerService.EditInfoManager.AddTimeSlot(wtsl.Content);
            ManagerService.EditInfoManager.CurrentTimeSlot = wtsl.Content;

            // For a normal slot this simulates clicking add slide, leading straight to template
            // selection for the first slide.
            if (wtsl.Content.IsScreenOff == false)
                btnAddSlide.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnEditTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo timeslot = (sender as Button).DataContext as WrapTimeSlotInfo;
            if (timeslot == null)
                return;

            // Made current first so the slide list behind the dialog shows the slot being edited.
            ManagerService.EditInfoManager.CurrentTimeSlot = timeslot.Content;
            _editTimeSlot(timeslot);
        }

        private void btnCopyTimeSlot_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo timeslot = (sender as Button).DataContext as WrapTimeSlotInfo;
            if (timeslot == null)
                return;
            _duplicate_timeslot(timeslot);
        }

        private void _duplicate_timeslot(WrapTimeSlotInfo wtslSrc)
        {
            TimeSlotInfo timeslot = wtslSrc.Content;
            // Source content is duplicated up front; its slides are copied into the new slot later
            // by the worker.
            TimeSlotInfo newTimeSlot = timeslot.Duplicate();    // all slide info uuid 改變
            WrapTimeSlotInfo wtsl = new WrapTimeSlotInfo(newTimeSlot);
            // Default name is the source's display name followed by the localized duplicate
            // suffix.
            wtsl.Name = string.Format("{0} {1}", wtslSrc.DisplayName, ManagerService.LangManager.Text("Header.AppendString.Duplicate"));

            // No name list is passed here, unlike _create_new_timeslot.
            TimeSlotSettingDialog dialog = new TimeSlotSettingDialog(null);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.InitInfo(wtsl, TimeSlotSettingDialog.EditMode.Modify);
            bool? result = dialog.ShowDialog();
            if (result == false)
                return;
            // The dialog may return a different wrapper, so its Info is used from here on.
            wtsl = dialog.Info;

            List<TimeSlotInfo> paramlist = new List<TimeSlotInfo>();
            // Order is [new slot, source slot], matching the TimeSlot branch of
            // bgw_duplicate_DoWork.
            paramlist.Add(wtsl.Content);
            paramlist.Add(timeslot);
            ParamDuplicate param = new ParamDuplicate();
            param.enumtype = ParamDuplicate.DuplicateType.TimeSlot;
            param.param = paramlist.ToArray();

            bgw_duplicate.RunWorkerAsync(param);
            var showProgBarCmd = Commands.ShowHideProgressBar;
            if (showProgBarCmd.CanExecute(true))
                showProgBarCmd.Execute(true);
        }

        private void listTimeSlot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).SetSelectedItem(null);
        }

        private void listTimeSlot_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Uses the selection left by the click, so double-clicking empty space after
            // list_MouseDown cleared it does nothing.
            WrapTimeSlotInfo timeslot = (sender as ListBox).SelectedItem as WrapTimeSlotInfo;
            if (timeslot == null)
                return;

            ManagerService.EditInfoManager.CurrentTimeSlot = timeslot.Content;
            _editTimeSlot(timeslot);
        }

        private void _editTimeSlot(WrapTimeSlotInfo w)
        {
            TimeSlotSettingDialog dialog = new TimeSlotSettingDialog(null);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.InitInfo(w, TimeSlotSettingDialog.EditMode.Modify);
            bool? result = dialog.ShowDialog();
            if (result == false)
                return;

            // Only the default slot carries the hidden screen-off slot as extra info; for other
            // slots this block is skipped.
            if (w.Content.IsDefault == true)    // 修改預設時段，Screen Off，若使用者有勾就把設定包裝
            {
                if (dialog.Info.HasExtraInfo)
                {
                    // Enabling comes before the DefaultScreenOff read so that a screen-off slot is
                    // available to update; its times are copied and the slot is assigned back.
                    ManagerService.EditInfoManager.IsEnableDefaultScreenOff = true;
                    TimeSlotInfo screenOffTimeSlot = ManagerService.EditInfoManager.DefaultScreenOff;
                    screenOffTimeSlot.AllTimes = false;
                    screenOffTimeSlot.BeginTime = dialog.Info.ExtraInfo.Content.BeginTime;
                    screenOffTimeSlot.EndTime = dialog.Info.ExtraInfo.Content.EndTime;
                    ManagerService.EditInfoManager.DefaultScreenOff = screenOffTimeSlot;
                }
                else
                {
                    ManagerService.EditInfoManager.IsEnableDefaultScreenOff = false;
                }
            }

            // Runs for every confirmed edit, default or not, after any screen-off update.
            ManagerService.EditInfoManager.UpdateTimeSlot(dialog.Info.Content);
        }

        /// <summary>
        /// 新增排程(包含設定 dialog)
        /// </summary>
        /// <returns>新增的時段；取消時為 null</returns>
        private WrapTimeSlotInfo _create_new_timeslot(List<string> existTimeslotNames)
        {
            TimeSlotSettingDialog dialog = new TimeSlotSettingDialog(existTimeslotNames);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            // Starts from a new TimeSlotInfo with a fresh GUID in create mode; nothing is added to
            // the manager here.
            dialog.InitInfo(new WrapTimeSlotInfo(new TimeSlotInfo(System.Guid.NewGuid())), TimeSlotSettingDialog.EditMode.Create);
            bool? result = dialog.ShowDialog();
            if (result == false)
                return null;

            // Null only on explicit cancel; a null ShowDialog result still returns the dialog's
            // Info.
            return dialog.Info;
        }
        #endregion

        private void _raise_list_keydown_delete(ListBox target)
        {
            // A synthetic Delete KeyDown routed to the list, so list_KeyDown runs exactly as for a
            // real key press; timestamp 0 is used for the synthetic event.
            target.RaiseEvent(new KeyEventArgs(System.Windows.Input.Keyboard.PrimaryDevice,
                                               PresentationSource.FromVisual(target),
                                               0,
                                               Key.Delete)
                { RoutedEvent = Keyboard.KeyDownEvent });
        }

        private void list_KeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled so the Delete key does nothing further once it reaches this handler.
            if (e.Key != Key.Delete)
                return;
            e.Handled = true;

            ListBox box = sender as ListBox;
            List<Guid> guids = new List<Guid>();
            string title = string.Empty;

            // The type of the primary selected item decides which kind is deleted, and every
            // selected item is cast to that type.
            object selectedItem = box.SelectedItem;
            if (selectedItem is WrapTimeSlotInfo)
            {   // time slot
                title = ManagerService.LangManager.Text("Header.Schedule.Title");
                // Default slots are skipped; e.g. three selected with one default confirms and
                // deletes two.
                foreach (WrapTimeSlotInfo wtsl in box.SelectedItems)
                    if (wtsl.IsDefault == false)
                        guids.Add(wtsl.Content.UUID);
            }
            else if (selectedItem is WrapSlideInfo)
            {   // slide
                title = ManagerService.LangManager.Text("Header.Presentation");
                foreach (WrapSlideInfo wsld in box.SelectedItems)
                    guids.Add(wsld.Content.UUID);
            }
            else if (selectedItem is WrapInteractivityInfo)
            {   // interactivity
                title = ManagerService.LangManager.Text("Header.EventTrigger");
                foreach (WrapInteractivityInfo winfo in box.SelectedItems)
                    guids.Add(winfo.Content.UUID);
            }

            // Nothing to delete, such as when only the default slot is selected, returns without a
            // prompt.
            if (guids.Count <= 0)
                return;

            // The count shown is the number actually to be removed, after default slots were
            // excluded.
            if (_confirm_delete_item(guids.Count, title) == false)
                return;

            if (selectedItem is WrapTimeSlotInfo)
                ManagerService.EditInfoManager.RemoveTimeSlot(guids);
            else if (selectedItem is WrapSlideInfo)
                ManagerService.EditInfoManager.RemoveSlide(guids);
            else if (selectedItem is WrapInteractivityInfo)
                ManagerService.EditInfoManager.RemoveInteractivity(guids);
        }

        private bool _confirm_delete_item(int count, string title)
        {
            MessageBoxButton buttons = MessageBoxButton.YesNo;
            // The localized text is a format string whose {0} receives the item count.
            string message = string.Format(ManagerService.LangManager.Text("Text.Warning.DeleteItem"), count);
            return MessageBoxResult.Yes == ZennoLix.Panda.Controls.MessageBox.Show(message, title, buttons, MessageBoxImage.None);
        }

        private void TimeSlot_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Menu items are matched by their localized header text, so the XAML headers must use
            // the same text keys or the items keep their visibility.
            ContextMenu menu = (sender as System.Windows.FrameworkElement).ContextMenu;
            if (menu == null)
                return;

            foreach (MenuItem item in menu.Items)
            {
                string header = item.Header as string;
                if (header == ManagerService.LangManager.Text("Header.Menu.Duplicate"))
                {
                    // Duplicate needs exactly one selected slot and room for another slot.
                    if (1 == listTimeSlot.SelectedItems.Count && btnAddTimeSlot.IsEnabled)
                        item.Visibility = System.Windows.Visibility.Visible;
                    else
                        item.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Option"))
                {
                    if (1 == listTimeSlot.SelectedItems.Count)
                        item.Visibility = System.Windows.Visibility.Visible;
                    else
                        item.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Delete"))
                {
                    // Delete shows when at least one selected slot is not the default, matching
                    // what list_KeyDown would remove.
                    int count = 0;
                    foreach (WrapTimeSlotInfo wtsl in listTimeSlot.SelectedItems)
                        if (wtsl.IsDefault == false)
                            count++;
                    if (count > 0)
                        item.Visibility = System.Windows.Visibility.Visible;
                    else
                        item.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void InteractivityItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (item == null)
                return;
            ContextMenu menu = item.ContextMenu;
            if (menu == null)
                return;
            // The interaction list containing the item is used for the selection count.
            ListBox listbox = this._find_parent<ListBox>(item);
            if (listbox == null)
                return;

            foreach (MenuItem m in menu.Items)
            {
                string header = m.Header as string;
                if (header == ManagerService.LangManager.Text("Header.Menu.Copy"))
                {
                    m.Visibility = (1 == listbox.SelectedItems.Count) ? System.Windows.Visibility.Visible
                                                                      : System.Windows.Visibility.Collapsed;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Paste"))
                {
                    // Paste is hidden until something has been copied.
                    m.Visibility = (this.InteractivityToBeCopied == null) ? System.Windows.Visibility.Collapsed
                                                                          : System.Windows.Visibility.Visible;
                }
                else if (header == ManagerService.LangManager.Text("Header.Menu.Option"))
                {
                    m.Visibility = (1 == listbox.SelectedItems.Count) ? System.Windows.Visibility.Visible
                                                                      : System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void pnlInteractivity_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement item = sender as FrameworkElement;
            if (item == null)
                return;
            ContextMenu menu = item.ContextMenu;
            if (menu == null)
                return;

            // On the panel's own menu Paste stays visible but is disabled while nothing is copied.
            foreach (MenuItem m in menu.Items)
            {
                string header = m.Header as string;
                if (header == ManagerService.LangManager.Text("Header.Menu.Paste"))
                {
                    m.IsEnabled = (this.InteractivityToBeCopied == null) ? false : true;
                }
            }
        }

        private void MenuItemTimeSlotCopy_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the list's primary selection, which the Duplicate item requires to be the
            // only one.
            WrapTimeSlotInfo timeslot = listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (timeslot == null)
                return;
            _duplicate_timeslot(timeslot);
        }

        private void MenuItemTimeSlotEdit_Click(object sender, RoutedEventArgs e)
        {
            WrapTimeSlotInfo timeslot = listTimeSlot.SelectedItem as WrapTimeSlotInfo;
            if (timeslot == null)
                return;

            // Made current before editing, as for the edit button.
            ManagerService.EditInfoManager.CurrentTimeSlot = timeslot.Content;
            _editTimeSlot(timeslot);
        }

        private void MenuItemTimeSlotDelete_Click(object sender, RoutedEventArgs e)
        {
            this._raise_list_keydown_delete(this.listTimeSlot);
        }

        private void MenuItemSlideCopy_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Items are generated when the submenu opens, using the selection at that moment.
            MenuItem mitem = sender as MenuItem;
            if (mitem == null)
                return;

            this._generate_copyMenuItems(mitem.Items);
        }

        /// <summary>
        /// Recursively walks visual parents and returns the nearest ancestor of type T, or null
        /// when the root is reached; the child itself is never returned.
        /// </summary>
        private T _find_parent<T>(System.Windows.DependencyObject child) where T : System.Windows.DependencyObject
        {
            var parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            var parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return _find_parent<T>(parentObject);
            }
        }

        #endregion

        #region Drag&Drop
        /// <summary>
        /// Drag feedback and insert position come from the drag-drop library's default handler;
        /// only Drop is customized.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            IDropTarget handler = GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler;
            handler.DragOver(dropInfo);
        }

        /// <summary>
        /// Delegates used to queue the reload methods on the Dispatcher.
        /// </summary>
        private delegate void LoadSlidesCallback();
        private delegate void LoadTimeSlotsCallback();
        private delegate void UpdateThumbnailCallback();


        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            // Only drags within the same list are handled; drops from other sources are ignored.
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)    // drag/drop 來自相同的 listbox
            {
                int index = dropInfo.InsertIndex;

                // Only slide wrappers are kept from the dragged data; other item types are dropped
                // silently.
                var o = DefaultDropHandler.ExtractData(dropInfo.Data);
                List<WrapSlideInfo> dList = new List<WrapSlideInfo>();
                foreach (object item in o)
                {
                    if (item is WrapSlideInfo)
                        dList.Add(item as WrapSlideInfo);
                }
                if (dList.Count == 0)
                    return;
                if (dList.Count == 1)
                {
                    int old_index = listSlide.Items.IndexOf(dList[0]);
                    // A single item dropped just before or just after itself would not move; e.g.
                    // B at index 1 with insert index 1 or 2.
                    if (old_index == index || old_index == index - 1)
                        return;
                }

                // Moved in list order with a running insert index; removing an item above the
                // target shifts the target up by one. E.g. [A,B,C,D] with B and D dropped at 0
                // gives [B,A,C,D], then [B,D,A,C].
                foreach (WrapSlideInfo item in dList.OrderBy(item => listSlide.Items.IndexOf(item)))
                {
                    int old_index = listSlide.Items.IndexOf(item);
                    // An item no longer in the list has index -1 and is skipped.
                    if (old_index != -1)
                    {
                        listSlide.Items.RemoveAt(old_index);
                        if (old_index < index)
                            index--;
                        listSlide.Items.Insert(index++, item);
                    }
                }
                // - set new playlist/slides order
                List<Guid> slideIDs = new List<Guid>();
                foreach (WrapSlideInfo wsld in listSlide.Items)
                    slideIDs.Add(wsld.Content.UUID);
                // The model is reordered from the on-screen order of every slide UUID, not only
                // the moved ones.
                ManagerService.EditInfoManager.ReorderSlide(slideIDs);

                // Moved items are reselected by UUID so the dragged group stays selected at its
                // new position.
                listSlide.SelectedItems.Clear();
                foreach (WrapSlideInfo item in listSlide.Items)
                {
                    if (dList.Find(x => x.Content.UUID == item.Content.UUID) != null)
                        listSlide.SelectedItems.Add(item);
                }
            }
        }
        #endregion
    }
}
