using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager.Utility;
using Id = ZennoLix.Utility.Id;

namespace ZennoLix.Sign.Manager
{
    public class EditInfoManager
    {
        #region public member
        /// <summary>
        /// Each event is raised synchronously on the thread that made the change, usually from
        /// inside a property setter, so handlers already see the new selection IDs; Startup adds
        /// this class's own handlers to four of these events to refill the preparation stack.
        /// </summary>
        public event EventHandler CurrentTimeSlotChanged;
        public event EventHandler CurrentSlideChanged;
        public event EventHandler CurrentInteractivityChanged;
        public event EventHandler CurrentPresentationChanged;
        public event EventHandler TimeSlotsChanged;
        public event EventHandler SlidesChanged;
        public event EventHandler InteractivitiesChanged;
        public event EventHandler PlaylistUpdated;
        public event EventHandler CurrEditElementChanged;

        /// <summary>
        /// Creates the shared instance on the first call and returns it afterwards; the constructor
        /// is public as well, so an instance made with new is separate from this one and has its
        /// own threads and queues.
        /// </summary>
        public static EditInfoManager GetInstance()
        {
            if (s_Instance == null) s_Instance = new EditInfoManager();
            return s_Instance;
        }

        /// <summary>
        /// Records what the next add action should insert; None discards any pending request, so
        /// AddMode then reports None and AddParam returns null, while any other mode stores the
        /// mode and its parameter together.
        /// </summary>
        public void SetAddMode(EnumAddMode mode, Object param)
        {
            if (mode == EnumAddMode.None)
            {
                _contentTobeAdd = null;
                return;
            }

            _contentTobeAdd = new ParamToBeAdded(mode, param);
            return;
        }
        public EnumAddMode AddMode
        {
            get
            {
                if (_contentTobeAdd == null) { return EnumAddMode.None; }
                return _contentTobeAdd.Mode;
            }
        }
        public Object AddParam
        {
            get
            {
                if (_contentTobeAdd != null) { return _contentTobeAdd.Param; }
                return null;
            }
        }
        /// <summary>
        /// Returned by CurrentPresentType: Default when the selected activity is a slide's default
        /// activity, Interactivity when it is an interactivity, and None when no activity is
        /// selected or it is neither kind.
        /// </summary>
        public enum PresentationType
        {
            None,
            Default,
            Interactivity
        };
        /// <summary>
        /// Reading returns the stored playlist or null. Setting a different playlist first releases
        /// the old one, then either clears the selection (for null) or stores the new playlist,
        /// queues all its presentations for preparation and selects its first time slot; assigning
        /// the same instance does nothing.
        /// </summary>
        public Model.Playlist CurrentPlaylist
        {
            get
            {
                if (_playlist != null)
                {
                    return _playlist;
                }
                return null;
            }
            set
            {
                if (_playlist != value)
                {
                    // Must run while _playlist still holds the old playlist: it walks the current
                    // playlist's presentations to queue them for Frugal mode, and clears the
                    // per-selection preparation groups and the cached default screen-off template.
                    _clear_prev_playlist();

                    if (value == null)
                    {
                        // Clearing the time slot before dropping the playlist lets the cascading
                        // setters compute Frugal modes from the old tree; the setter returns at
                        // once if no time slot was selected.
                        this.CurrentTimeSlot = null;
                        _playlist = null;
                        return;
                    }
                    _playlist = value;
                    // Fills the Playlist preparation group from the new playlist before any
                    // selection is made.
                    _prepare_presentations_in_playlist();
                    TimeSlotSetting tslSetting = null;
                    if (_playlist != null && _playlist.Content != null)
                    {
                        // Only the first child is considered; if it is not a TimeSlotSetting the
                        // cast gives null and the selection is cleared below.
                        tslSetting = _playlist.Content.GetChild(0) as TimeSlotSetting;
                    }
                    if (tslSetting != null)
                    {
                        TimeSlotInfo newInfo = new TimeSlotInfo(tslSetting);
                        newInfo.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(tslSetting));
                        // The time slot setter compares by UUID, so if the new playlist's first
                        // time slot has the same UUID as the one already selected, no events are
                        // raised and the old slide and activity IDs are kept.
                        this.CurrentTimeSlot = newInfo;
                        return;
                    }
                    this.CurrentTimeSlot = null;
                }
            }
        }

        /*TimeSlot*/
        public TimeSlotInfo CurrentTimeSlot
        {
            get
            {
                // Built afresh on each read from the setting whose UUID matches CurrentTimeSlotID;
                // returns null when nothing is selected or the ID is not in the current playlist.
                // IsScreenOff is derived from the slot's content each time.
                TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                if (tslSetting != null)
                {
                    TimeSlotInfo info = new TimeSlotInfo(tslSetting);
                    info.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(tslSetting));
                    return info;
                }
                return null;
            }
            set
            {
                // Null and an Info with an empty UUID both mean no selection; a value with the
                // current UUID returns without raising anything, even if its other fields differ.
                Guid newid = (value == null) ? Guid.Empty : value.UUID;
                if (newid == CurrentTimeSlotID) { return; }

                if (newid == Guid.Empty)
                    CurrentSlide = null;
                // The private setter also resets the slide ID and, through it, the activity ID,
                // queueing Frugal modes for the old neighbourhood before the new slot ID is
                // stored.
                CurrentTimeSlotID = newid;
                SlideSetting sldSetting = null;
                if (CurrentTimeSlotID != Guid.Empty)
                {
                    TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                    if (tslSetting != null && tslSetting.Content != null)
                    {
                        // The first slide of the new slot is chosen; a slot without content, or
                        // whose first child is not a SlideSetting, leaves no slide selected.
                        sldSetting = tslSetting.Content.GetChild(0) as SlideSetting;
                    }
                }
                // Both events fire before a slide is chosen, so handlers see the new time slot
                // with CurrentSlide still null; the slide events follow from the assignment below.
                if (CurrentTimeSlotChanged != null)
                {
                    CurrentTimeSlotChanged(this, new EventArgs());
                }
                if (this.SlidesChanged != null)
                {
                    this.SlidesChanged(this, new EventArgs());
                }
                if (sldSetting != null)
                {
                    // Because the slide ID was reset to Empty above, this assignment differs from
                    // the stored ID, so it raises the three slide-level events and selects the
                    // slide's default activity.
                    CurrentSlide = new SlideInfo(sldSetting);
                }
                else
                {
                    CurrentSlide = null;
                }
            }
        }

        /*Slide*/
        public SlideInfo CurrentSlide
        {
            get
            {
                // The slide is searched only inside the selected time slot, so a slide ID that
                // belongs to another slot reads as null.
                TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                SlideSetting sldSetting = _get_slidesetting_object(CurrentSlideID, tslSetting);
                if (sldSetting != null)
                {
                    return new SlideInfo(sldSetting);
                }
                return null;
            }
            set
            {
                // Compared by UUID: assigning an Info for the slide already selected does nothing
                // and raises no events.
                if (CurrentSlideID == ((value == null) ? Guid.Empty : value.UUID)) { return; }

                // Clearing the slide clears the activity first, which queues Frugal modes for the
                // presentations around the old activity.
                if (((value == null) ? Guid.Empty : value.UUID) == Guid.Empty)
                    CurrentActivityID = Guid.Empty;

                CurrentSlideID = (value == null) ? Guid.Empty : value.UUID;
                if (CurrentSlideID != Guid.Empty)
                {
                    // This lookup searches every time slot, unlike the getter, so a slide from
                    // another slot is stored here but reads back as null until that slot is
                    // selected.
                    SlideSetting sldSetting = _get_slidesetting_object(CurrentSlideID);
                    System.Guid currActID = Guid.Empty;
                    // The slide's default activity becomes current; with no default activity the
                    // ID stays Empty and CurrentPresentation is null.
                    DefaultActivitySetting actsetting = sldSetting.DefaultActivity;
                    if (actsetting != null)
                    {
                        currActID = actsetting.UUID;
                    }
                    else
                    {
                        currActID = Guid.Empty;
                    }
                    CurrentActivityID = currActID;
                }

                // All three events fire on every accepted change, including when the slide is
                // cleared.
                if (CurrentSlideChanged != null)
                {
                    CurrentSlideChanged(this, new EventArgs());
                }
                if (CurrentInteractivityChanged != null)
                {
                    CurrentInteractivityChanged(this, new EventArgs());
                }
                if (CurrentPresentationChanged != null)
                {
                    CurrentPresentationChanged(this, new EventArgs());
                }
            }
        }

        /*Presentation*/
        public Presentation CurrentPresentation
        {
            get
            {
                // Reads the content of the selected activity; null when no activity is selected,
                // the activity cannot be found, or its content is not a Presentation.
                Decorator actsetting = _get_activity_setting_object(CurrentActivityID);
                if (actsetting != null)
                {
                    return actsetting.Content as Presentation;
                }
                return null;
            }
        }
        /// <summary>
        /// Selects the first presentation, in time slot, slide and activity order, that is not
        /// screen-off; if none exists the selection is left unchanged.
        /// </summary>
        public void ChangeCurrentPresentationToValid()
        {
            Presentation p;
            foreach (TimeSlotSetting tsl in this.TimeSlotSettings)
            {
                foreach (SlideSetting s in _get_all_slidesetting_object(tsl))
                {
                    foreach (Decorator d in _get_all_activity_setting_object(s))
                    {
                        p = d.Content as Presentation;
                        if (p != null && !p.IsScreenOff)
                        {
                            // The private ID setters are assigned top-down because each one clears
                            // the levels below it; assigning the activity first would be undone by
                            // the slide assignment. Only the interactivity and presentation events
                            // are raised here, not the time slot or slide events.
                            this.CurrentTimeSlotID = tsl.UUID;
                            this.CurrentSlideID = s.UUID;
                            this.CurrentActivityID = d.UUID;
                            if (this.CurrentInteractivityChanged != null)
                            {
                                this.CurrentInteractivityChanged(this, new EventArgs());
                            }
                            if (this.CurrentPresentationChanged != null)
                            {
                                this.CurrentPresentationChanged(this, new EventArgs());
                            }
                            return;
                        }
                    }
                }
            }
        }

        public ReadOnlyCollection<TimeSlotInfo> TimeSlots
        {
            get
            {
                // Each read builds a new list of Info objects in the playlist's child order, so
                // positions match TimeSlotSettings; IsScreenOff is computed per slot from its
                // content.
                List<TimeSlotInfo> tslInfos = new List<TimeSlotInfo>();
                TimeSlotInfo info;

                foreach (TimeSlotSetting tsl in TimeSlotSettings)
                {
                    info = new TimeSlotInfo(tsl);
                    info.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(tsl));
                    tslInfos.Add(info);
                }
                return tslInfos.AsReadOnly();
            }
        }
        public ReadOnlyCollection<SlideInfo> Slides
        {
            get
            {
                // Only the slides of the selected time slot, in their stored order; empty when no
                // time slot is selected.
                List<SlideInfo> sldInfos = new List<SlideInfo>();

                foreach (SlideSetting sld in SlideSettings)
                {
                    sldInfos.Add(new SlideInfo(sld));
                }
                return sldInfos.AsReadOnly();
            }
        }

        public InteractivityInfo CurrentInteractivity
        {
            get
            {
                // Non-null only when the selected activity is an interactivity; with the default
                // activity selected this reads null.
                Decorator actsetting = _get_activity_setting_object(CurrentActivityID);
                if (actsetting is InteractivitySetting)
                {
                    return new InteractivityInfo(actsetting as InteractivitySetting);
                }

                return null;
            }
            set
            {
                // A non-null value must name an interactivity somewhere in the playlist; the
                // lookup also reports which slide and time slot hold it, searching the current
                // slide first. A null value selects the current slide's default activity instead,
                // keeping the slot and slide.
                Guid newid = (value == null) ? Guid.Empty : value.UUID;
                Guid sldid = CurrentSlideID;
                Guid tslid = CurrentTimeSlotID;
                if (newid != Guid.Empty)
                {
                    Decorator actsetting = _get_activity_setting_object(value.UUID, out sldid, out tslid);
                    // Unknown IDs and IDs of a default activity are ignored without raising
                    // events.
                    if (actsetting == null) { return; }
                    if (!(actsetting is InteractivitySetting)) { return; }
                }
                else
                {
                    SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID);
                    if (sldsetting != null)
                    {
                        if (sldsetting.DefaultActivity != null)
                        {
                            newid = sldsetting.DefaultActivity.UUID;
                        }
                    }
                }

                // Re-selecting the activity that is already current is a no-op.
                if (CurrentActivityID == newid) { return; }
                // The selection moves through the private ID setters, which raise no time slot or
                // slide events; time slot goes before slide because each setter clears the IDs
                // below it. Example: selecting an interactivity in another slot sets that slot ID
                // (clearing slide and activity), then the slide ID, then the activity.
                if (this.CurrentTimeSlotID != tslid)
                {
                    this.CurrentTimeSlotID = tslid;
                }
                if (this.CurrentSlideID != sldid)
                {
                    this.CurrentSlideID = sldid;
                }
                CurrentActivityID = newid;
                if (CurrentInteractivityChanged != null)
                {
                    CurrentInteractivityChanged(this, new EventArgs());
                }
                if (CurrentPresentationChanged != null)
                {
                    CurrentPresentationChanged(this, new EventArgs());
                }
            }
        }
        public ReadOnlyCollection<Int32> InteractivityIndexInUse(SlideInfo slide)
        {
            // Collects the InteractivityIndex of every GPIO_BUTTON interactivity on the slide,
            // found in any time slot, and sorts them ascending; duplicates are kept, so indices 3,
            // 1, 3 give [1, 3, 3]. An unknown slide gives an empty list.
            List<Int32> iIndexs = new List<int>();

            SlideSetting sldsetting = _get_slidesetting_object(slide.UUID);
            if (sldsetting != null)
            {
                InteractivitySetting actsetting;
                foreach (Decorator act in Component.GetComponentList<Decorator>(sldsetting.Content))
                {
                    if (act is InteractivitySetting)
                    {
                        actsetting = act as InteractivitySetting;
                        if (actsetting.Mode == ZennoLix.Sign.Model.InteractivityMode.GPIO_BUTTON)
                        {
                            iIndexs.Add(actsetting.InteractivityIndex);
                        }
                    }
                }
                iIndexs.Sort();
            }
            return iIndexs.AsReadOnly();
        }

        public ReadOnlyCollection<Presentation> Presentations
        {
            get
            {
                // The neighbour list for the selected activity: with a default activity, the
                // default presentation of each slide in the selected time slot in slide order;
                // with an interactivity, the presentations of the current slide's interactivities
                // in their listed order. Empty when no activity is selected. _update_memmode_map
                // uses this list to find the previous and next presentations.
                List<Presentation> lPresentations = new List<Presentation>();

                Decorator actsetting = _get_activity_setting_object(this.CurrentActivityID);
                if (actsetting != null)
                {
                    if (actsetting is DefaultActivitySetting)
                    {
                        TimeSlotSetting tslsetting = _get_timeslotsetting_object(this.CurrentTimeSlotID);
                        foreach (SlideSetting sldsetting in _get_all_slidesetting_object(tslsetting))
                        {
                            DefaultActivitySetting defaultsetting = sldsetting.DefaultActivity;
                            if (defaultsetting.Content is Presentation)
                            {
                                lPresentations.Add(defaultsetting.Content as Presentation);
                            }
                        }
                    }
                    else if (actsetting is InteractivitySetting)
                    {
                        // Each interactivity is looked up by ID and skipped if it cannot be found
                        // or holds no presentation, so this list can be shorter than the slide's
                        // interactivity list.
                        foreach (InteractivityInfo i in this.CurrentSlide.Interactivity)
                        {
                            InteractivitySetting interactsetting = _get_activity_setting_object(i.UUID) as InteractivitySetting;
                            if (interactsetting != null && interactsetting.Content is Presentation)
                            {
                                lPresentations.Add(interactsetting.Content as Presentation);
                            }
                        }
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }

                return lPresentations.AsReadOnly();
            }
        }

        //判斷要顯示的ppt類型是一般還是互動ppt
        public PresentationType CurrentPresentType
        {
            get
            {
                // Decided only from the type of the selected activity setting, not from its
                // content.
                Decorator actsetting = _get_activity_setting_object(CurrentActivityID);
                if (actsetting is DefaultActivitySetting)
                {
                    return PresentationType.Default;
                }
                else if (actsetting is InteractivitySetting)
                {
                    return PresentationType.Interactivity;
                }
                return PresentationType.None; ;
            }
        }

        public String CurrEditElementID
        {
            get { return _strCurrEditElementID; }
        }
        public Object CurrEditElementMetaData
        {
            get { return _objCurrEditElementMetaData; }
        }
        /// <summary>
        /// Only a different ID is applied: the previous metadata is disposed, if it is disposable,
        /// before the new one is stored, so this class takes ownership of metadata passed in.
        /// Calling again with the same ID ignores the new metadata, neither storing nor disposing
        /// it.
        /// </summary>
        public void SetCurrEditElement(String id, Object metadata)
        {
            if (CurrEditElementID != id)
            {
                _strCurrEditElementID = id;
                if (_objCurrEditElementMetaData is IDisposable)
                {
                    (_objCurrEditElementMetaData as IDisposable).Dispose();
                }
                _objCurrEditElementMetaData = metadata;
                if (this.CurrEditElementChanged != null)
                {
                    this.CurrEditElementChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Starts each worker only if its Thread field is null, so a second call does not start
        /// more threads while the existing ones are held; Close sets those fields back to null.
        /// </summary>
        public void Startup()
        {
            //啟動執行緒
            if (_threadMsg == null)
            {
                // The run flag is set before the thread starts because Close leaves it false and
                // the loop would otherwise exit at once.
                _bRunMsgThread = true;
                _threadMsg = new Thread(new ThreadStart(_run));
                _threadMsg.IsBackground = true;
                _threadMsg.Name = "EditInfoManager.Task";
                // The loop after Start holds Startup until the new thread reports alive.
                _threadMsg.Start();
                while (_threadMsg.IsAlive == false) { };
            }
            if (_threadPrepare == null)
            {
                _bRunPrepareThread = true;
                _threadPrepare = new Thread(new ThreadStart(_run_prepare));
                _threadPrepare.IsBackground = true;
                _threadPrepare.Name = "EditInfoManager.Prepare";
                _threadPrepare.Start();
                while (_threadPrepare.IsAlive == false) { };
            }

            //註冊事件
            CurrentPresentationChanged += new EventHandler(_current_presentation_changed);
            // Presentation and interactivity changes share one handler that refills the
            // neighbouring-presentation group; slide and time slot changes refill their own
            // groups.
            CurrentInteractivityChanged += new EventHandler(_current_presentation_changed);
            CurrentSlideChanged += new EventHandler(_current_slide_changed);
            CurrentTimeSlotChanged += new EventHandler(_current_timeslot_changed);

            //Prepare
            _prepare_first_presentation_of_playlists();
        }

        /// <summary>
        /// Clears each run flag and then waits for that thread to leave its loop before dropping
        /// the reference; the message thread checks its flag after at most a 100 ms sleep plus any
        /// message being run, while the prepare thread may first finish its initial five-second
        /// wait or a parse in progress.
        /// </summary>
        public void Close()
        {
            //結束執行緒
            _bRunMsgThread = false;
            if (_threadMsg != null)
            {
                while (_threadMsg.IsAlive == true) { };
                _threadMsg = null;
            }
            _bRunPrepareThread = false;
            if (_threadPrepare != null)
            {
                while (_threadPrepare.IsAlive == true) { };
                _threadPrepare = null;
            }

            //取消事件註冊
            CurrentPresentationChanged -= new EventHandler(_current_presentation_changed);
            // Removing a new delegate for the same instance and method removes the one Startup
            // added, since delegates compare by target and method.
            CurrentInteractivityChanged -= new EventHandler(_current_presentation_changed);
            CurrentSlideChanged -= new EventHandler(_current_slide_changed);
            CurrentTimeSlotChanged -= new EventHandler(_current_timeslot_changed);
        }
        #endregion

        #region Prepare presentation
        /// <summary>
        /// Loop condition for _run; Startup sets it true and Close sets it false.
        /// </summary>
        private bool _bRunMsgThread = true;
        /// <summary>
        /// Messages run by _run: the priority queue is drained before each single message from the
        /// normal queue. Activity changes put the newly current presentation's Normal mode on the
        /// priority queue and the neighbours' modes on the normal one.
        /// </summary>
        private ConcurrentQueue<IInternalMessage> _queueInternalMsgNormal = new ConcurrentQueue<IInternalMessage>();
        private ConcurrentQueue<IInternalMessage> _queueInternalMsgPriority = new ConcurrentQueue<IInternalMessage>();

        private bool _bRunPrepareThread = true;
        /// <summary>
        /// Holds presentations waiting to be parsed, in groups such as Playlist, Timeslot, Slide,
        /// Presentation and All_Playlist that can be cleared one at a time; _run_prepare pops from
        /// it.
        /// </summary>
        private PresentationPreparationStack _stackToPrepare = new PresentationPreparationStack();
        /// <summary>
        /// Added to 5 to give the cap of six presentations pushed by
        /// _prepare_first_presentation_of_playlists.
        /// </summary>
        private const int PRELOAD_COUNT = 1;
        /// <summary>
        /// Replaces the Playlist group with every presentation of the current playlist; because the
        /// list is built in reverse tree order, the playlist's first presentation is pushed last.
        /// </summary>
        public void _prepare_presentations_in_playlist()
        {
            _stackToPrepare.Clear(PrepareStackType.Playlist);
            foreach (Presentation p in _get_all_presentation_of_current_playlist())
            {
                _stackToPrepare.Push(PrepareStackType.Playlist, p);
            }
        }
        /// <summary>
        /// Walks time slots, slides and activities each in reverse, so for slots A and B whose
        /// slides each hold one presentation, the result lists B's last slide first and A's first
        /// slide last. Activities without Presentation content are skipped, and no current playlist
        /// gives an empty list.
        /// </summary>
        private IEnumerable<Presentation> _get_all_presentation_of_current_playlist()
        {
            List<Presentation> pList = new List<Presentation>();
            foreach (TimeSlotSetting tsl in this.TimeSlotSettings.Reverse())
            {
                foreach (SlideSetting sld in _get_all_slidesetting_object(tsl).Reverse())
                {
                    foreach (Decorator act in _get_all_activity_setting_object(sld).Reverse())
                    {
                        if (act != null && act.Content is Presentation)
                        {
                            pList.Add(act.Content as Presentation);
                        }
                    }
                }
            }
            return pList;
        }
        /// <summary>
        /// Worker loop for the message thread: each pass drains the priority queue, then runs at
        /// most one normal message, disposing each disposable message after it runs; it sleeps 100
        /// ms when both queues are empty and 1 ms otherwise.
        /// </summary>
        private void _run()
        {
            while (_bRunMsgThread)
            {
                Int32 countPriorityTask = 0;
                IInternalMessage msg = null;
                // The counter grows only when TryDequeue fails, so this inner loop keeps running
                // until the priority queue reports empty, stopping early only after ten failed
                // attempts. Example: three priority and two normal messages queued give one pass
                // running all three priority messages and one normal one, a 1 ms sleep, then a
                // pass running the second normal message.
                while (!_queueInternalMsgPriority.IsEmpty && (countPriorityTask < 10))
                {
                    if (_queueInternalMsgPriority.TryDequeue(out msg))
                    {
                        msg.DoInternalMessage();
                        if (msg is IDisposable)
                        {
                            (msg as IDisposable).Dispose();
                        }
                    }
                    else
                    {
                        countPriorityTask++;
                    }
                }
                if (_queueInternalMsgNormal.TryDequeue(out msg))
                {
                    msg.DoInternalMessage();
                    if (msg is IDisposable)
                    {
                        (msg as IDisposable).Dispose();
                    }
                }
                if (_queueInternalMsgNormal.IsEmpty && _queueInternalMsgPriority.IsEmpty)
                {
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
        /// <summary>
        /// Worker loop for the prepare thread: after an initial five-second wait it repeatedly pops
        /// a presentation, sleeping 50 ms when the stack yields nothing, and parses each one that
        /// is neither loaded nor screen-off.
        /// </summary>
        private void _run_prepare()
        {
            System.Threading.Thread.Sleep(5000);
            while (_bRunPrepareThread)
            {
                // Pop's result is cast with as, so anything that is not a Presentation is treated
                // like an empty stack.
                Presentation p = _stackToPrepare.Pop() as Presentation;
                if (p == null)
                {
                    Thread.Sleep(50);
                    continue;
                }
                // Already loaded and screen-off presentations are dropped without parsing.
                if (p.IsLoaded || p.IsScreenOff) { continue; }
                // The parser is disposed after each presentation; PreparePresentation takes p by
                // ref.
                using (PresentationParser pptx = new PresentationParser())
                {
                    pptx.PreparePresentation(ref p);
                }

                try
                {
                    // A presentation whose Observers do not include the current playlist is queued
                    // for Frugal mode right after parsing; a NullReferenceException during this
                    // check is swallowed and nothing is queued.
                    if (!p.Observers.Contains(CurrentPlaylist))
                    {
                        _queueInternalMsgNormal.Enqueue(new ChangeMemModeParam(p, Presentation.MemoryMode.Frugal));
                    }
                }
                catch (NullReferenceException) { }
            }
        }
        /// <summary>
        /// Replaces the Presentation group with the previous and next presentations around the
        /// selected activity; the loop runs once, with index 1, pushing offset -1 and then +1.
        /// Example: slides with presentations [P0, P1, P2] and P0 selected push P2 (wrapping
        /// around) and then P1; nulls are skipped.
        /// </summary>
        private void _current_presentation_changed(Object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Presentation);
            for (Int32 index = 1; index > 0; index--)
            {
                Presentation prev = _next_presentation(-1 * index);
                if (prev != null)
                {
                    _stackToPrepare.Push(PrepareStackType.Presentation, prev);
                }
                Presentation next = _next_presentation(index);
                if (next != null)
                {
                    _stackToPrepare.Push(PrepareStackType.Presentation, next);
                }
            }
        }
        /// <summary>
        /// Replaces the Slide group with the presentations of the selected slide's activities,
        /// pushed in reverse so the slide's first activity is pushed last.
        /// </summary>
        private void _current_slide_changed(Object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Slide);
            foreach (Decorator act in ActivitySettings.Reverse())
            {
                if (act != null && act.Content is Presentation)
                {
                    _stackToPrepare.Push(PrepareStackType.Slide, act.Content as Presentation);
                }
            }
        }
        /// <summary>
        /// Replaces the Timeslot group with every presentation in the selected time slot, pushing
        /// slides and activities in reverse so the first slide's first activity is pushed last. It
        /// runs after the new time slot ID is stored, so SlideSettings already reads the new slot.
        /// </summary>
        private void _current_timeslot_changed(Object sender, EventArgs e)
        {
            _stackToPrepare.Clear(PrepareStackType.Timeslot);
            foreach (SlideSetting sldsetting in this.SlideSettings.Reverse())
            {
                foreach (Decorator act in _get_all_activity_setting_object(sldsetting).Reverse())
                {
                    if (act != null && act.Content is Presentation)
                    {
                        _stackToPrepare.Push(PrepareStackType.Timeslot, act.Content as Presentation);
                    }
                }
            }
        }
        #endregion

        #region Playlist
        /// <summary>
        /// A playlist must be current. Refreshes the file modification times, calls
        /// RemoveInvalidFile, and raises PlaylistUpdated only when that returns at least one
        /// string; the returned strings go back to the caller.
        /// </summary>
        public IEnumerable<String> CheckCurrentPlaylist()
        {
            CurrentPlaylist.UpdateFileModifyTime();
            IEnumerable<String> lRemovedPresentation = CurrentPlaylist.RemoveInvalidFile();
            if (lRemovedPresentation.Count() > 0)
            {
                if (PlaylistUpdated != null)
                {
                    PlaylistUpdated(this, new EventArgs());
                }
            }
            return lRemovedPresentation;
        }
        /// <summary>
        /// Does nothing without a playlist. The old presentations are released before Load so the
        /// old tree is the one walked; then the first time slot, its first slide and that slide's
        /// default activity are selected through the private ID setters, which raise no events.
        /// </summary>
        public void ReloadCurrentPlaylist()
        {
            if (_playlist == null) { return; }

            _clear_prev_playlist();
            _playlist.Load();

            // TimeSlots and Slides are read after each ID is set, so Slides lists the slides of
            // the time slot just chosen.
            if (TimeSlots.Count > 0)
            {
                this.CurrentTimeSlotID = this.TimeSlots[0].UUID;
            }
            else
            {
                this.CurrentTimeSlotID = Guid.Empty;
            }

            if (this.Slides.Count > 0)
            {
                this.CurrentSlideID = this.Slides[0].UUID;
            }
            else
            {
                this.CurrentSlideID = Guid.Empty;
            }

            SlideSetting sldsetting = _get_slidesetting_object(this.CurrentSlideID);
            if (sldsetting != null)
            {
                DefaultActivitySetting actsetting = sldsetting.DefaultActivity;
                if (actsetting != null)
                {
                    this.CurrentActivityID = actsetting.UUID;
                }
                else
                {
                    this.CurrentActivityID = Guid.Empty;
                }
            }
            else
            {
                this.CurrentActivityID = Guid.Empty;
            }
        }
        #endregion

        #region TimeSlot
        /// <summary>
        /// Fails when no playlist is current. The setting is built from the Info's data with the
        /// same UUID and handed to the playlist; TimeSlotsChanged is raised only if the playlist
        /// accepted it. When the Info is marked screen-off, copying its data also gives the new,
        /// empty setting one slide showing the screen-off presentation.
        /// </summary>
        public Boolean AddTimeSlot(TimeSlotInfo t)
        {
            if (this.CurrentPlaylist == null) { return false; }

            TimeSlotSetting info = new TimeSlotSetting(t.UUID);
            _update_timeslotsetting_data(info, t);
            Boolean ret = this.CurrentPlaylist.AddTimeSlot(info);
            if (ret)
            {
                if (this.TimeSlotsChanged != null)
                {
                    this.TimeSlotsChanged(this, new EventArgs());
                }
            }
            return ret;
        }
        public Boolean RemoveTimeSlot(Guid timeslotid)
        {
            List<Guid> lTimeSlotID = new List<Guid>();
            lTimeSlotID.Add(timeslotid);
            return RemoveTimeSlot(lTimeSlotID);
        }
        /// <summary>
        /// For each known ID: removes every slide of the slot together with its content, clears the
        /// selection if that slot is current, and removes the slot from the playlist. Unknown IDs
        /// are skipped; the result is true if any removal succeeded, and TimeSlotsChanged is then
        /// raised once.
        /// </summary>
        public Boolean RemoveTimeSlot(IEnumerable<Guid> timeslotids)
        {
            if (this.CurrentPlaylist == null) { return false; }

            Boolean bRet = false;
            TimeSlotSetting tslsetting;
            foreach (Guid tslID in timeslotids)
            {
                tslsetting = _get_timeslotsetting_object(tslID);
                if (tslsetting != null)
                {
                    /*--刪除子物件--*/
                    foreach (SlideSetting sldsetting in this._get_all_slidesetting_object(tslsetting))
                    {
                        // Removing slides one by one can raise SlidesChanged along the way,
                        // because _remove_slide writes back a lone remaining slide through
                        // UpdateSlide.
                        _remove_slide(sldsetting.UUID, tslsetting);
                    }
                    /*--刪除自己--*/
                    if (tslID.Equals(CurrentTimeSlotID))
                    {
                        // Clearing the current time slot also clears the slide and activity and
                        // raises their events before the slot leaves the playlist.
                        this.CurrentTimeSlot = null;
                    }
                    bRet |= this.CurrentPlaylist.RemoveTimeSlot(tslsetting);
                }
            }

            if (bRet)
            {
                if (TimeSlotsChanged != null)
                {
                    TimeSlotsChanged(this, new EventArgs());
                }
            }

            return bRet;
        }

        /// <summary>
        /// Unknown UUIDs are ignored. Marking a presentation slot as screen-off here replaces its
        /// slides, as done in _update_timeslotsetting_data.
        /// </summary>
        public void UpdateTimeSlot(TimeSlotInfo t)
        {
            TimeSlotSetting tslsetting = _get_timeslotsetting_object(t.UUID);
            if (tslsetting != null)
            {
                _update_timeslotsetting_data(tslsetting, t);
                if (TimeSlotsChanged != null)
                {
                    TimeSlotsChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Slide
        /// <summary>
        /// Appends a new slide to the selected time slot; returns false when no playlist is current
        /// or no time slot is selected, since _add_slide rejects a null slot.
        /// </summary>
        public Boolean AddSlide(SlideInfo s)
        {
            if (this.CurrentPlaylist == null) { return false; }

            TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
            Boolean ret = _add_slide(s, tslSetting);
            if (ret)
            {
                if (SlidesChanged != null)
                {
                    SlidesChanged(this, new EventArgs());
                }
            }
            return ret;
        }
        /// <summary>
        /// Works only within the selected time slot; the result is false if the slide is not there,
        /// otherwise it is whatever the content's Move reports.
        /// </summary>
        public Boolean MoveSlide(Guid sldID, Int32 index)
        {
            if (this.CurrentPlaylist == null) { return false; }

            TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
            Boolean ret = _move_slide(sldID, tslSetting, index);
            if (ret)
            {
                if (SlidesChanged != null)
                {
                    SlidesChanged(this, new EventArgs());
                }
            }
            return ret;
        }
        public Boolean ReorderSlide(IEnumerable<Guid> neworder)
        {
            // The new order is accepted only if it has as many IDs as the selected slot has slides
            // and contains each slide's UUID, which with distinct IDs makes it a permutation.
            // Example: slides [A, B, C] with the order [A, A, B] fail because C is missing.
            List<Guid> orders = neworder.ToList();
            ReadOnlyCollection<SlideSetting> sldsettings = this.SlideSettings;
            if (orders.Count != sldsettings.Count) { return false; }

            Boolean bNotSame = false;
            Int32 index;
            Int32 newindex;
            foreach (SlideSetting s in sldsettings)
            {
                index = sldsettings.IndexOf(s);
                newindex = orders.IndexOf(s.UUID);
                //新設定沒有此ID，無法繼續執行
                if (-1 == newindex) { return false; }
                // If every slide is already at its position, nothing is moved, no event is raised
                // and the result is true.
                if (newindex != index) { bNotSame = true; }
            }

            Boolean bRet = true;
            if (bNotSame)
            {
                TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                // Each ID is moved to its index in the new order, in that order. Example: [A, B,
                // C] reordered to [C, A, B] moves C to 0, A to 1 and B to 2. The result is the AND
                // of all moves, and SlidesChanged is raised only if every move succeeded.
                foreach (Guid sldid in orders)
                {
                    bRet &= _move_slide(sldid, tslSetting, orders.IndexOf(sldid));
                }

                if (bRet && (SlidesChanged != null))
                {
                    SlidesChanged(this, new EventArgs());
                }
            }
            return bRet;
        }
        public Boolean RemoveSlide(Guid slideid)
        {
            List<Guid> lSlideIDs = new List<Guid>();
            lSlideIDs.Add(slideid);
            return RemoveSlide(lSlideIDs);
        }
        /// <summary>
        /// Only slides of the selected time slot can be removed; other IDs make _remove_slide
        /// return false. If the current slide is among them it is deselected first, raising the
        /// slide-level events. The result is true if any slide was removed.
        /// </summary>
        public Boolean RemoveSlide(IEnumerable<Guid> slidesid)
        {
            if (this.CurrentPlaylist == null) { return false; }

            TimeSlotSetting tslSetting = _get_timeslotsetting_object(CurrentTimeSlotID);
            Boolean bRet = false;
            foreach (Guid sldid in slidesid)
            {
                if (sldid.Equals(CurrentSlideID))
                {
                    this.CurrentSlide = null;
                }
                bRet |= _remove_slide(sldid, tslSetting);
            }

            if (bRet)
            {
                if (SlidesChanged != null)
                {
                    SlidesChanged(this, new EventArgs());
                }
            }

            return bRet;
        }
        /// <summary>
        /// Copies only the duration onto the slide, found in any time slot; SlidesChanged is raised
        /// even when that slide is not in the selected time slot.
        /// </summary>
        public void UpdateSlide(SlideInfo s)
        {
            SlideSetting sldSetting = _get_slidesetting_object(s);
            if (sldSetting != null)
            {
                _update_slidesetting_data(sldSetting, s);
                if (SlidesChanged != null)
                {
                    SlidesChanged(this, new EventArgs());
                }
            }
        }

        #endregion

        #region Activities(interactivity)
        /// <summary>
        /// Adds the interactivity to the selected slide; false when no slide is selected. After
        /// adding, its button-effect settings are pushed to the other GPIO button interactivities
        /// on the slide.
        /// </summary>
        public Boolean AddInteractivity(InteractivityInfo actinfo)
        {
            Boolean ret = false;
            SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID);
            if (sldsetting != null)
            {
                ret = _add_interactivity(actinfo, sldsetting);
                if (ret)
                {
                    InteractivitySetting actsetting = _get_activity_setting_object(sldsetting, actinfo.UUID) as InteractivitySetting;
                    this._update_interactivity_button_effect_to_siblings(sldsetting, actsetting);
                    if (InteractivitiesChanged != null)
                    {
                        InteractivitiesChanged(this, new EventArgs());
                    }
                }
            }
            return ret;
        }

        public Boolean RemoveInteractivity(Guid actid)
        {
            List<Guid> lActID = new List<Guid>();
            lActID.Add(actid);
            return RemoveInteractivity(lActID);
        }
        /// <summary>
        /// Removes interactivities from the selected slide only. If the current activity is
        /// removed, the selection first moves to the slide's default activity, so memory modes
        /// shift before the presentation is detached. When anything was removed,
        /// InteractivitiesChanged and then CurrentPresentationChanged are raised.
        /// </summary>
        public Boolean RemoveInteractivity(IEnumerable<Guid> actids)
        {
            SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID);
            Boolean bRet = false;
            foreach (Guid actid in actids)
            {
                if (actid.Equals(this.CurrentActivityID))
                {
                    CurrentActivityID = sldsetting.DefaultActivity.UUID;
                }
                bRet |= _remove_interactivity(actid, sldsetting);
            }
            if (bRet)
            {
                if (InteractivitiesChanged != null)
                {
                    InteractivitiesChanged(this, new EventArgs());
                }

                //因為刪除互動而造成真正運作中的Activity容器改變
                if (CurrentPresentationChanged != null)
                {
                    CurrentPresentationChanged(this, new EventArgs());
                }
            }

            return bRet;
        }

        /// <summary>
        /// The interactivity can be in any slide; the lookup returns its slide and time slot IDs,
        /// and the update is skipped unless all three are found and the activity is an
        /// interactivity. Sibling button effects are synchronised afterwards.
        /// </summary>
        public void UpdateInteractivity(InteractivityInfo actinfo)
        {
            Guid sldid, tslid;
            InteractivitySetting actsetting = _get_activity_setting_object(actinfo.UUID, out sldid, out tslid) as InteractivitySetting;
            TimeSlotSetting tslsetting = _get_timeslotsetting_object(tslid);
            SlideSetting sldsetting = _get_slidesetting_object(sldid, tslsetting);

            if (tslsetting == null || sldsetting == null || actsetting == null) { return; }

            _update_interactivity_data(actsetting, actinfo);
            this._update_interactivity_button_effect_to_siblings(sldsetting, actsetting);
            if (InteractivitiesChanged != null)
            {
                InteractivitiesChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Copies the source interactivity, found anywhere, into the given slide with a duplicated
        /// presentation, taking its settings from actinfoNewSetting. The result is true whenever
        /// slide and source are found, even if the source has no presentation and nothing is added;
        /// InteractivitiesChanged is raised only when the target is the selected slide.
        /// </summary>
        public Boolean DuplicateInteractivity(InteractivityInfo actinfoSrc, InteractivityInfo actinfoNewSetting, SlideInfo sldinfo)
        {
            SlideSetting sldsetting = _get_slidesetting_object(sldinfo.UUID);
            InteractivitySetting actsetting = _get_activity_setting_object(actinfoSrc.UUID) as InteractivitySetting;
            if ((sldsetting == null) || (actsetting == null))
            {
                return false;
            }

            this._duplicate_interactivity(actsetting, actinfoNewSetting, sldsetting);
            if (sldinfo.UUID == this.CurrentSlideID && this.InteractivitiesChanged != null)
            {
                this.InteractivitiesChanged(this, new EventArgs());
            }

            return true;
        }
        #endregion

        #region Presentation
        /// <summary>
        /// Does nothing without a playlist. Builds whatever is missing to give p a place, then
        /// replaces the selected activity's content with it, releasing the old presentation.
        /// </summary>
        public void AddPresentation(Presentation p)
        {
            if (this.CurrentPlaylist == null) { return; }

            //如果沒有Slide，則自動建立TSL-SLD結構
            if (this.CurrentSlide == null)
            {
                //如果沒有TSL
                if (this.CurrentTimeSlot == null)
                {
                    // A default weekly time slot covering all seven days is created only when no
                    // time slot is selected.
                    TimeSlotSetting tslDefault = new TimeSlotSetting();
                    tslDefault.IsDefault = true;
                    tslDefault.Name = TimeSlotSetting.STR_DEFAULT;
                    tslDefault.Mode = TimeSlotMode.Weekly;
                    List<DayOfWeek> weekdaysDefault = new List<DayOfWeek>();
                    foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        weekdaysDefault.Add(d);
                    }
                    tslDefault.DayOfWeek = weekdaysDefault;
                    TimeSlotInfo tsl = new TimeSlotInfo(tslDefault);
                    tsl.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(tslDefault));
                    // AddTimeSlot copies the data into a new setting with the same UUID, so
                    // tslDefault itself is not added; the selection below works through that UUID.
                    // The new slot has no slides, so selecting it leaves CurrentSlide null.
                    this.AddTimeSlot(tsl);
                    this.CurrentTimeSlot = tsl;
                }
                TimeSlotSetting tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                // This SlideSetting only supplies an Info; _add_slide builds the real setting with
                // the same UUID and a default activity, and selecting it also selects that default
                // activity.
                SlideSetting s = new SlideSetting();
                SlideInfo sldinfo = new SlideInfo(s);
                _add_slide(sldinfo, tslsetting);
                CurrentSlide = sldinfo;
            }

            Decorator actsetting;

            //如果沒有目前的Activity，則自動建立DefaultActivity物件
            if (Guid.Empty == this.CurrentActivityID)
            {
                // Reached when a slide is selected but no activity is; the slide's default
                // activity is reused if present, otherwise a new one is attached to the playlist
                // and added to the slide content.
                TimeSlotSetting tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID, tslsetting);
                actsetting = sldsetting.DefaultActivity;
                if (actsetting == null)
                {
                    actsetting = new DefaultActivitySetting();
                    actsetting.Attach(this.CurrentPlaylist);
                    sldsetting.Content.Add(actsetting);
                }
                CurrentActivityID = actsetting.UUID;
            }

            // Looked up again by ID because actsetting is assigned only inside the branch above.
            actsetting = _get_activity_setting_object(this.CurrentActivityID);
            _replace_act_content(actsetting, p);
        }
        /// <summary>
        /// Appends a copy of each given slide, found in any time slot, to the target slot: a new
        /// slide, a duplicated default presentation with its duration, and duplicated
        /// interactivities with new IDs. Nothing is copied into a screen-off slot. Returns false
        /// only when the target slot is missing.
        /// </summary>
        public bool DuplicateSlides(IEnumerable<SlideInfo> slides, TimeSlotInfo tslinfo)
        {
            TimeSlotSetting tslsetting = _get_timeslotsetting_object(tslinfo.UUID);
            if (tslsetting == null) { return false; }

            // The trigger flag keeps its value unless an interactivity is copied, which turns it
            // on for the target slot.
            bool bNeedTriggerUsedButton = tslsetting.EnableTrigger;

            foreach (SlideInfo s in slides)
            {
                /*--duplicat slide--*/
                if (!tslinfo.IsScreenOff)
                {
                    SlideInfo cloned = new SlideInfo();
                    this._add_slide(cloned, tslsetting);
                    SlideSetting sldsetting = _get_slidesetting_object(s);
                    SlideSetting newsldsetting = _get_slidesetting_object(cloned.UUID, tslsetting);
                    foreach (Decorator a in _get_all_activity_setting_object(sldsetting))
                    {
                        if (a is DefaultActivitySetting)
                        {
                            _duplicate_default_activity(a as DefaultActivitySetting, newsldsetting);
                        }
                        else
                        {
                            // Every activity that is not the default one is handled as an
                            // interactivity.
                            bNeedTriggerUsedButton = true;
                            _duplicate_interactivity(a as InteractivitySetting, null, newsldsetting);
                        }
                    }
                }
            }

            tslsetting.EnableTrigger = bNeedTriggerUsedButton;

            // SlidesChanged is raised only when the target slot is the selected one.
            if (tslinfo.UUID.Equals(this.CurrentTimeSlotID))
            {
                if (this.SlidesChanged != null)
                {
                    SlidesChanged(this, new EventArgs());
                }
            }

            return true;
        }
        /// <summary>
        /// Copies all slides of the source slot into the destination. The Info list is taken before
        /// copying, so copying a slot into itself duplicates only its original slides. Returns
        /// false when the source slot is missing.
        /// </summary>
        public bool DuplicateSlides(TimeSlotInfo tslinfoDest, TimeSlotInfo tslinfoSrc)
        {
            TimeSlotSetting tslsetting = _get_timeslotsetting_object(tslinfoSrc.UUID);
            if (tslsetting == null) { return false; }
            List<SlideInfo> lSlideInfo = new List<SlideInfo>();
            foreach (SlideSetting sld in _get_all_slidesetting_object(tslsetting))
            {
                lSlideInfo.Add(new SlideInfo(sld));
            }

            return this.DuplicateSlides(lSlideInfo, tslinfoDest);
        }
        /// <summary>
        /// Screen-off Infos count as zero slides, judged by the Info's flag, even when such a slot
        /// holds a slide; an unknown slot also gives zero.
        /// </summary>
        public Int32 GetSlideCount(TimeSlotInfo tslinfo)
        {
            if (tslinfo.IsScreenOff)
            {
                return 0;
            }
            TimeSlotSetting tslsetting = _get_timeslotsetting_object(tslinfo.UUID);
            return _get_all_slidesetting_object(tslsetting).Count;
        }

        /// <summary>
        /// Returns the playlist's default screen-off slot when one exists; otherwise a template
        /// built once and kept in _defaultScreenOff until _clear_prev_playlist resets it. The
        /// template is not part of the playlist.
        /// </summary>
        public TimeSlotInfo DefaultScreenOff
        {
            get
            {
                foreach (TimeSlotSetting tsl in TimeSlotSettings)
                {
                    if ((_is_default_screenoff(tsl)))
                    {
                        TimeSlotInfo info = new TimeSlotInfo(tsl);
                        info.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(tsl));
                        return info;
                    }
                }

                /*--建立預設TSL物件--*/
                if (this._defaultScreenOff == null)
                {
                    // Template: default, weekly on all days, the AllTimes flag of its act times
                    // set to false with the existing begin and end times, and content holding one
                    // slide whose default activity shows the screen-off presentation.
                    this._defaultScreenOff = new TimeSlotSetting();
                    this._defaultScreenOff.IsDefault = true;
                    this._defaultScreenOff.Name = TimeSlotSetting.STR_DEFAULT_SCREENOFF;
                    this._defaultScreenOff.ActTimes = new struActTimes(false, _defaultScreenOff.ActTimes.BeginTime, _defaultScreenOff.ActTimes.EndTime);
                    this._defaultScreenOff.Mode = TimeSlotMode.Weekly;
                    List<DayOfWeek> weekdaysDefault = new List<DayOfWeek>();
                    foreach (DayOfWeek d in System.Enum.GetValues(typeof(DayOfWeek)))
                    {
                        weekdaysDefault.Add(d);
                    }
                    this._defaultScreenOff.DayOfWeek = weekdaysDefault;

                    SlideSetting s = new SlideSetting();
                    s.Content = new Composite();
                    s.Content.Add(new DefaultActivitySetting());
                    _replace_act_content(s.DefaultActivity, Presentation.ScreenOff);
                    this._defaultScreenOff.Content = s;
                }
                TimeSlotInfo defaultScreenOffInfo = new TimeSlotInfo(this._defaultScreenOff);
                defaultScreenOffInfo.IsScreenOff = (TimeSlotType.ScreenOff == _get_timeslotinfo_type(this._defaultScreenOff));
                return defaultScreenOffInfo;
            }
            set
            {
                // Writes only to a playlist slot with the DefaultScreenOff UUID; while the default
                // screen-off is not enabled the getter returns the template, which is not found,
                // so nothing is written.
                TimeSlotSetting tsl = this._get_timeslotsetting_object(this.DefaultScreenOff.UUID);
                if (tsl != null)
                {
                    this._update_timeslotsetting_data(tsl, value);
                }
            }
        }

        /// <summary>
        /// True when any slot of the playlist is marked default and contains a screen-off
        /// presentation. Setting true adds a copy of the template, which AddTimeSlot gives its
        /// screen-off slide; setting false removes the enabled slot by its UUID. Setting the
        /// current value does nothing.
        /// </summary>
        public Boolean IsEnableDefaultScreenOff
        {
            get
            {
                foreach (TimeSlotSetting tsl in TimeSlotSettings)
                {
                    if ((_is_default_screenoff(tsl)))
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                if (this.IsEnableDefaultScreenOff != value)
                {
                    if (value)
                    {
                        this.AddTimeSlot(this.DefaultScreenOff);
                    }
                    else
                    {
                        this.RemoveTimeSlot(this.DefaultScreenOff.UUID);
                    }
                }
            }
        }
        /// <summary>
        /// Sets a slot's trigger flag, doing nothing for an unknown slot or an unchanged value.
        /// Turning it off removes every interactivity in the slot's slides; InteractivitiesChanged
        /// is raised only if any were removed.
        /// </summary>
        public void EnableTrigger(TimeSlotInfo info, Boolean enable)
        {
            TimeSlotSetting tsl = this._get_timeslotsetting_object(info.UUID);
            if (tsl == null) { return; }

            if (tsl.EnableTrigger == enable) { return; }
            tsl.EnableTrigger = enable;

            if (tsl.EnableTrigger == false)
            {
                /*--刪除子物件--*/
                Boolean bRemovedInteractivity = false;
                foreach (SlideSetting s in this._get_all_slidesetting_object(tsl))
                {
                    foreach (Decorator act in _get_all_activity_setting_object(s))
                    {
                        if (act is InteractivitySetting)
                        {
                            // invoked when current presentation is removed
                            // prepare decent current activity
                            if (act.UUID == CurrentActivityID)
                            {
                                // If the current activity is one being removed, the selection
                                // first moves to that slide's default activity, or to none, so
                                // memory modes change before its presentation is detached.
                                if (s.DefaultActivity != null)
                                {
                                    this.CurrentActivityID = s.DefaultActivity.UUID;
                                }
                                else
                                {
                                    this.CurrentActivityID = Guid.Empty;
                                }
                            }
                            bRemovedInteractivity |= _remove_interactivity(act.UUID, s);
                        }
                    }
                }
                if (InteractivitiesChanged != null)
                {
                    if (bRemovedInteractivity)
                    {
                        InteractivitiesChanged(this, new EventArgs());
                    }
                }
            }
        }
#endregion

#region switch presentation
        /// <summary>
        /// Both switch with wrap-around among slides or among the current slide's interactivities,
        /// as worked out in _switch_presentation.
        /// </summary>
        public void ChangeToNextPresentation()
        {
            _switch_presentation(1);
        }
        public void ChangeToPrevPresentation()
        {
            _switch_presentation(-1);
        }
#endregion

#region Preparation for presentation
        private void _clear_prev_playlist()
        {
            // The template is dropped so the next DefaultScreenOff read rebuilds it for the new
            // playlist.
            this._defaultScreenOff = null;
            foreach (PrepareStackType s in Enum.GetValues(typeof(PrepareStackType)))
            {
                // The All_Playlist group, filled by Startup across all playlists, survives
                // playlist switches; every other group is cleared.
                if (s == PrepareStackType.All_Playlist) { continue; }
                _stackToPrepare.Clear(s);
            }
            // Frugal goes on the priority queue so the old playlist's presentations are switched
            // before pending normal-queue messages run.
            foreach (Presentation p in _get_all_presentation_of_current_playlist())
            {
                _queueInternalMsgPriority.Enqueue(new ChangeMemModeParam(p, Presentation.MemoryMode.Frugal));
            }
        }
        /// <summary>
        /// Pushes the default presentation of the first slide of the first time slot of each
        /// playlist, oldest UpdatedTime first, onto the All_Playlist group. A playlist whose chain
        /// breaks anywhere is skipped through the caught NullReferenceException and does not count.
        /// </summary>
        private void _prepare_first_presentation_of_playlists()
        {
            const Int32 iMaxPresentation = 5 + PRELOAD_COUNT;
            Int32 iPresentation = 1;
            foreach (Playlist pl in PlaylistManager.GetInstance().Playlists.OrderBy(a => a.UpdatedTime))
            {
                Presentation p = null;
                try
                {
                    TimeSlotSetting tsl = pl.Content.GetChild(0) as TimeSlotSetting;
                    SlideSetting sld = tsl.Content.GetChild(0) as SlideSetting;
                    DefaultActivitySetting act = sld.DefaultActivity;
                    p = act.Content as Presentation;
                }
                catch (NullReferenceException) {}
                if (p != null)
                {
                    _stackToPrepare.Push(PrepareStackType.All_Playlist, p);
                    // The counter starts at 1 and is incremented after each push, so push k leaves
                    // it at k + 1; with a cap of 5 + PRELOAD_COUNT = 6 the break happens right
                    // after the sixth push.
                    if (++iPresentation > iMaxPresentation)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// With a default activity the neighbouring slide becomes current; with an interactivity
        /// the neighbouring interactivity of the current slide does. Adding Count keeps the
        /// dividend non-negative for offset -1, because the % operator keeps the sign. Example: 3
        /// slides, current index 0, offset -1 gives (0 + 3 - 1) % 3 = 2, the last slide; offset +1
        /// from index 2 gives (2 + 3 + 1) % 3 = 0.
        /// </summary>
        private void _switch_presentation(Int32 offset)
        {
            Decorator actsetting = _get_activity_setting_object(CurrentActivityID);
            if (actsetting is DefaultActivitySetting)
            {
                ReadOnlyCollection<SlideInfo> slides = this.Slides;
                Int32 currSlideIndex = slides.IndexOf(slides.FirstOrDefault(s => s.UUID == this.CurrentSlideID));
                // Assigning through the public setter raises the slide events and selects that
                // slide's default activity.
                this.CurrentSlide = slides[(currSlideIndex + slides.Count + offset) % slides.Count];
            }
            else if (actsetting is InteractivitySetting)
            {
                SlideInfo s = this.CurrentSlide;
                ObservableCollection<InteractivityInfo> interactives = s.Interactivity;
                Int32 currInteractivityIndex = interactives.IndexOf(interactives.FirstOrDefault(a => a.UUID == this.CurrentActivityID));
                this.CurrentInteractivity = interactives[(currInteractivityIndex + interactives.Count + offset) % interactives.Count];
            }
        }
        /// <summary>
        /// Same index arithmetic as _switch_presentation, but only reads the neighbouring
        /// presentation without changing the selection; null when no activity is selected or the
        /// neighbour's content is not a Presentation.
        /// </summary>
        private Presentation _next_presentation(Int32 offset)
        {
            Presentation nextP = null;
            Decorator actsetting = _get_activity_setting_object(CurrentActivityID);
            if (actsetting is DefaultActivitySetting)
            {
                ReadOnlyCollection<SlideInfo> slides = this.Slides;
                Int32 currSlideIndex = slides.IndexOf(slides.FirstOrDefault(s => s.UUID == this.CurrentSlideID));
                SlideInfo nextSlide = slides[(currSlideIndex + slides.Count + offset) % slides.Count];
                SlideSetting nextSlideSetting = _get_slidesetting_object(nextSlide);
                DefaultActivitySetting defaultsetting = nextSlideSetting.DefaultActivity;
                nextP = defaultsetting.Content as Presentation;
            }
            else if (actsetting is InteractivitySetting)
            {
                SlideInfo currSlide = this.CurrentSlide;
                ObservableCollection<InteractivityInfo> interactives = currSlide.Interactivity;
                Int32 currInteractivityIndex = interactives.IndexOf(interactives.FirstOrDefault(a => a.UUID == this.CurrentActivityID));
                InteractivityInfo nextInteractive = interactives[(currInteractivityIndex + interactives.Count + offset) % interactives.Count];
                Decorator nextActSetting = _get_activity_setting_object(nextInteractive.UUID);
                nextP = nextActSetting.Content as Presentation;
            }
            return nextP;
        }
#endregion


#region prepare used private member variable
        /// <summary>
        /// Setting a new time slot clears the slide ID first, and with it the activity ID, while
        /// the old slot is still stored, so the Frugal modes for the old neighbourhood are computed
        /// from the old tree.
        /// </summary>
        private Guid CurrentTimeSlotID
        {
            get { return _idTimeSlot; }
            set
            {
                if (_idTimeSlot.Equals(value)) { return; }
                this.CurrentSlideID = Guid.Empty;
                _idTimeSlot = value;
            }
        }
        /// <summary>
        /// Same pattern one level down: the activity is cleared while the old slide ID is still
        /// stored.
        /// </summary>
        private Guid CurrentSlideID
        {
            get { return _idSlide; }
            set
            {
                if (_idSlide.Equals(value)) { return; }
                this.CurrentActivityID = Guid.Empty;
                _idSlide = value;
            }
        }
        /// <summary>
        /// Every real change rebuilds memory modes: the old current presentation and its neighbours
        /// are mapped to Frugal while the old ID is still stored, then the new current presentation
        /// and its neighbours to Normal, overwriting shared entries. An equal value does nothing.
        /// </summary>
        private Guid CurrentActivityID
        {
            get { return _idActivity; }
            set
            {
                if (_idActivity.Equals(value)) { return; }

                /*--update mode map to present memmode--*/
                Dictionary<Guid, ChangeMemModeParam> dicMode = new Dictionary<Guid, ChangeMemModeParam>();
                if (!_idActivity.Equals(Guid.Empty))
                {
                    _update_memmode_map(ref dicMode, Presentation.MemoryMode.Frugal);
                }
                _idActivity = value;
                if (!_idActivity.Equals(Guid.Empty))
                {
                    _update_memmode_map(ref dicMode, Presentation.MemoryMode.Normal);
                }
                // The new current presentation is taken out of the map and sent on the priority
                // queue so it reaches Normal ahead of the rest. Example: moving between
                // interactivities of one slide whose presentations are [P0, P1, P2, P3], from P1
                // to P2, gives P0 Frugal and P1, P2, P3 Normal; P2 goes to the priority queue and
                // P0, P1 and P3 to the normal queue.
                Presentation p = this.CurrentPresentation;
                if (p != null)
                {
                    Guid pID = p.UUID;
                    if (dicMode.ContainsKey(pID))
                    {
                        dicMode.Remove(pID);
                    }
                    _queueInternalMsgPriority.Enqueue(new ChangeMemModeParam(p, Presentation.MemoryMode.Normal));
                }

                /*--apply memory mode--*/
                foreach (KeyValuePair<Guid, ChangeMemModeParam> item in dicMode)
                {
                    _queueInternalMsgNormal.Enqueue(item.Value);
                }
            }
        }
        /// <summary>
        /// Adds the current presentation and its wrapped previous and next entries from
        /// Presentations, removing duplicates, and maps each UUID to a message with the given mode.
        /// With a single presentation, prev, next and current are the same object and yield one
        /// entry; a current presentation missing from the list yields only itself; no current
        /// presentation yields nothing.
        /// </summary>
        private void _update_memmode_map(ref Dictionary<Guid, ChangeMemModeParam> dicMode, Presentation.MemoryMode mode)
        {
            List<Presentation> pres = new List<Presentation>();
            ReadOnlyCollection<Presentation> presentations = this.Presentations;
            Int32 count = presentations.Count; Presentation currp = this.CurrentPresentation;
            Int32 index = presentations.IndexOf(currp);
            if (index >= 0)
            {
                Presentation prev = presentations[(index - 1 + count) % count];
                Presentation next = presentations[(index + 1 + count) % count];
                if (prev != null) { pres.Add(prev); }
                if (next != null) { pres.Add(next); }
            }
            if (currp != null)
            {
                pres.Add(currp);
            }
            foreach (Presentation p in pres.Distinct().ToList())
            {
                if (dicMode.ContainsKey(p.UUID))
                {
                    // A message being replaced is disposed, clearing its presentation reference,
                    // before the new one takes its key.
                    dicMode[p.UUID].Dispose();
                }
                dicMode[p.UUID] = new ChangeMemModeParam(p, mode);
            }
        }
        /// <summary>
        /// Starts empty, so SetCurrEditElement ignores an empty ID until another ID has been set.
        /// </summary>
        private String _strCurrEditElementID = String.Empty;
#endregion

#region private member
        /// <summary>
        /// A queued request to switch one presentation's memory mode. Running it after Dispose does
        /// nothing because the reference is cleared, and screen-off presentations are skipped; it
        /// returns true in every case and _run ignores the result.
        /// </summary>
        private class ChangeMemModeParam : IInternalMessage, IDisposable
        {
            private Presentation _presentation;
            private Presentation.MemoryMode _mode;

            public Boolean DoInternalMessage()
            {
                if (PresentationObject != null && !PresentationObject.IsScreenOff)
                {
                    PresentationObject.UsingMemoryMode = MemMode;
                }
                return true;
            }
            public void Dispose()
            {
                PresentationObject = null;
            }

            public ChangeMemModeParam(Presentation p, Presentation.MemoryMode mode)
            {
                PresentationObject = p;
                MemMode = mode;
            }

            private Presentation PresentationObject
            {
                get { return _presentation; }
                set { _presentation = value; }
            }
            private Presentation.MemoryMode MemMode
            {
                get { return _mode; }
                set { _mode = value; }
            }
        }

        /// <summary>
        /// Unit of work for the message thread; _run calls DoInternalMessage and then disposes the
        /// message if it is disposable.
        /// </summary>
        private interface IInternalMessage
        {
            Boolean DoInternalMessage();
        }

        /// <summary>
        /// Pending add request; null means AddMode is None.
        /// </summary>
        private ZennoLix.Sign.Manager.Utility.ParamToBeAdded _contentTobeAdd;

        private System.Threading.Thread _threadMsg;
        private System.Threading.Thread _threadPrepare;

        private Playlist _playlist;

        /// <summary>
        /// Cached default screen-off template, built by DefaultScreenOff and reset by
        /// _clear_prev_playlist.
        /// </summary>
        private ZennoLix.Sign.Model.TimeSlotSetting _defaultScreenOff = null;
        private static EditInfoManager s_Instance;
        /// <summary>
        /// Selection IDs; Guid.Empty at any level means nothing is selected there. They are written
        /// only through the private Current...ID properties, so the cascade and memory-mode updates
        /// happen on each change.
        /// </summary>
        private Guid _idTimeSlot = Guid.Empty;
        private Guid _idSlide = Guid.Empty;
        private Guid _idActivity = Guid.Empty;
        private Object _objCurrEditElementMetaData;

        /// <summary>
        /// Fields are initialised at their declarations; a new instance has no playlist and no
        /// worker threads until a playlist is set and Startup is called.
        /// </summary>
        public EditInfoManager()
        {
        }
#endregion

#region used private function
        /// <summary>
        /// A default slot counts as the default screen-off only if its content holds a screen-off
        /// default presentation.
        /// </summary>
        private Boolean _is_default_screenoff(TimeSlotSetting t)
        {
            return (t.IsDefault && this._is_screenoff(t.Content));
        }
        /// <summary>
        /// Recurses through composites and returns true as soon as any slide's default activity
        /// shows a screen-off presentation; interactivity content is not considered, and null or
        /// other component types give false.
        /// </summary>
        private Boolean _is_screenoff(Component obj)
        {
            if (obj is Composite)
            {
                for (Int32 i = 0; i < obj.ChildCount; i++)
                {
                    if (_is_screenoff(obj.GetChild(i))) { return true; }
                }
            }
            else if (obj is SlideSetting)
            {
                DefaultActivitySetting a = (obj as SlideSetting).DefaultActivity;
                if (a != null)
                {
                    Presentation p = a.Content as Presentation;
                    if (p != null)
                    {
                        if (p.IsScreenOff) { return true; }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Snapshot of the playlist's direct children in order, empty without a playlist or
        /// content; a child that is not a TimeSlotSetting appears as a null entry.
        /// </summary>
        private ReadOnlyCollection<TimeSlotSetting> TimeSlotSettings
        {
            get
            {
                List<TimeSlotSetting> tsls = new List<TimeSlotSetting>();
                if (this.CurrentPlaylist != null && this.CurrentPlaylist.Content != null)
                {
                    for (Int32 i = 0; i < this.CurrentPlaylist.Content.ChildCount; i++)
                    {
                        tsls.Add(this.CurrentPlaylist.Content.GetChild(i) as TimeSlotSetting);
                    }
                }
                return tsls.AsReadOnly();
            }
        }
        /// <summary>
        /// Direct children of the selected time slot, in order; empty when no slot is selected.
        /// </summary>
        private ReadOnlyCollection<SlideSetting> SlideSettings
        {
            get
            {
                List<SlideSetting> slds = new List<SlideSetting>();
                TimeSlotSetting tslsetting = _get_timeslotsetting_object(CurrentTimeSlotID);
                if (tslsetting != null && tslsetting.Content != null)
                {
                    for (Int32 i = 0; i < tslsetting.Content.ChildCount; i++)
                    {
                        slds.Add(tslsetting.Content.GetChild(i) as SlideSetting);
                    }
                }
                return slds.AsReadOnly();
            }
        }
        /// <summary>
        /// Activity settings of the selected slide, with the slide looked up in any time slot;
        /// empty when no slide is found.
        /// </summary>
        private ReadOnlyCollection<Decorator> ActivitySettings
        {
            get
            {
                List<Decorator> acts = new List<Decorator>();
                SlideSetting sldsetting = _get_slidesetting_object(CurrentSlideID);
                if (sldsetting != null)
                {
                    acts = Component.GetComponentList<Decorator>(sldsetting.Content);
                }
                return acts.AsReadOnly();
            }
        }

        /// <summary>
        /// Linear search of the current playlist's slots; null when not found or when no playlist
        /// is current.
        /// </summary>
        private TimeSlotSetting _get_timeslotsetting_object(Guid id)
        {
            foreach (TimeSlotSetting s in TimeSlotSettings)
            {
                if (s.UUID.Equals(id))
                {
                    return s;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches only the given slot; a null slot gives null.
        /// </summary>
        private SlideSetting _get_slidesetting_object(Guid id, TimeSlotSetting tsl)
        {
            ReadOnlyCollection<SlideSetting> settings = this._get_all_slidesetting_object(tsl);
            foreach (SlideSetting s in settings)
            {
                if (s.UUID.Equals(id))
                {
                    return s;
                }
            }
            return null;
        }
        private SlideSetting _get_slidesetting_object(SlideInfo sldinfo)
        {
            return this._get_slidesetting_object(sldinfo.UUID);
        }
        /// <summary>
        /// Searches every slot in playlist order and returns the first match.
        /// </summary>
        private SlideSetting _get_slidesetting_object(Guid idsld)
        {
            SlideSetting sldsetting = null;
            foreach (TimeSlotSetting tslsetting in TimeSlotSettings)
            {
                sldsetting = _get_slidesetting_object(idsld, tslsetting);
                if (sldsetting != null)
                {
                    return sldsetting;
                }
            }
            return null;
        }
        /// <summary>
        /// A missing slot or content gives an empty list instead of null.
        /// </summary>
        private ReadOnlyCollection<SlideSetting> _get_all_slidesetting_object(TimeSlotSetting tsl)
        {
            if (tsl == null || tsl.Content == null)
            {
                return (new List<SlideSetting>()).AsReadOnly();
            }
            List<SlideSetting> sldsettings = Component.GetComponentList<SlideSetting>(tsl.Content);
            return sldsettings.AsReadOnly();
        }
        private ReadOnlyCollection<Decorator> _get_all_activity_setting_object(SlideSetting sld)
        {
            if (null == sld || null == sld.Content)
            {
                return (new List<Decorator>()).AsReadOnly();
            }
            List<Decorator> acts = Component.GetComponentList<Decorator>(sld.Content);
            return acts.AsReadOnly();
        }
        /// <summary>
        /// Checks only the slide content's direct children; an empty ID, missing slide or missing
        /// content gives null.
        /// </summary>
        private Decorator _get_activity_setting_object(SlideSetting sld, Guid id) //ref
        {
            if (id == Guid.Empty) { return null; }
            if (sld == null) { return null; }
            if (sld.Content == null) { return null; }

            for (Int32 i = 0; i < sld.Content.ChildCount; i++)
            {
                Decorator child = sld.Content.GetChild(i) as Decorator;
                if (child.UUID.Equals(id))
                {
                    return child;
                }
            }
            return null;
        }
        private Decorator _get_activity_setting_object(Guid id) //ref
        {
            Guid sldID = Guid.Empty, tslID = Guid.Empty;
            return this._get_activity_setting_object(id, out sldID, out tslID);
        }
        /// <summary>
        /// Searches the selected slide first and reports the current slot and slide IDs on a hit;
        /// otherwise scans the slides of every slot and reports where the activity was found. Both
        /// out IDs stay Empty when the ID is empty or not found.
        /// </summary>
        private Decorator _get_activity_setting_object(Guid id, out Guid sldID, out Guid tslID) //ref
        {
            sldID = Guid.Empty;
            tslID = Guid.Empty;
            if (id == Guid.Empty) { return null; }

            Decorator actsetting = null;
            SlideSetting sldsetting = _get_slidesetting_object(this.CurrentSlideID); //ref
            actsetting = _get_activity_setting_object(sldsetting, id);
            if (actsetting == null)
            {
                foreach (TimeSlotSetting tslsetting in this.TimeSlotSettings)
                {
                    foreach (SlideSetting s in this._get_all_slidesetting_object(tslsetting))
                    {
                        Decorator tempact = _get_activity_setting_object(s, id);
                        if (tempact != null)
                        {
                            actsetting = tempact;
                            sldID = s.UUID;
                            tslID = tslsetting.UUID;
                            break;
                        }
                    }
                }
            }
            else
            {
                sldID = this.CurrentSlideID;
                tslID = this.CurrentTimeSlotID;
            }
            return actsetting;
        }

        /// <summary>
        /// Copies the Info onto the setting. Only the date field for the chosen mode is written, so
        /// switching mode leaves the other date fields as they were.
        /// </summary>
        private void _update_timeslotsetting_data(TimeSlotSetting newTimeSlotSetting, TimeSlotInfo info)
        {
            newTimeSlotSetting.IsDefault = info.IsDefault;
            newTimeSlotSetting.Name = info.Name;
            newTimeSlotSetting.Mode = info.ScheduleType;
            newTimeSlotSetting.ActTimes = new struActTimes(info.AllTimes, info.BeginTime, info.EndTime);
            switch (newTimeSlotSetting.Mode)
            {
                case TimeSlotMode.Weekly:
                    newTimeSlotSetting.DayOfWeek = info.WorkWDay;
                    break;
                case TimeSlotMode.Monthly:
                    newTimeSlotSetting.DayOfMonth = info.WorkMDay;
                    break;
                case TimeSlotMode.SpecificDay:
                    newTimeSlotSetting.ActDates = new struActDates(info.BeginDate, info.EndDate);
                    break;
            }

            TimeSlotType type = _get_timeslotinfo_type(newTimeSlotSetting);
            // When the Info asks for screen-off but the slot holds no screen-off presentation, its
            // slides are replaced by one new slide whose default activity shows the screen-off
            // presentation; clearing the flag leaves existing slides unchanged.
            if (info.IsScreenOff && (type == TimeSlotType.Presentation))
            {
                // Slide IDs are collected first and removed afterwards, so removals do not change
                // the list being walked.
                List<Guid> slideids = new List<Guid>();
                ReadOnlyCollection<SlideSetting> sldsettings = _get_all_slidesetting_object(newTimeSlotSetting);
                foreach (SlideSetting s in sldsettings)
                {
                    slideids.Add(s.UUID);
                }
                foreach (Guid sldid in slideids)
                {
                    this._remove_slide(sldid, newTimeSlotSetting);
                }
                {
                    SlideInfo s = new SlideInfo();
                    // With all slides gone this slide is the only one, so _add_slide gives its
                    // default activity DUR_NONE; if the slot is selected, the new slide becomes
                    // current.
                    if (this._add_slide(s, newTimeSlotSetting))
                    {
                        SlideSetting sldsetting = _get_slidesetting_object(s.UUID, newTimeSlotSetting);
                        if (sldsetting != null && info.IsScreenOff)
                        {
                            _replace_act_content(sldsetting.DefaultActivity, Presentation.ScreenOff);
                        }
                        if (newTimeSlotSetting.UUID.Equals(this.CurrentTimeSlotID))
                        {
                            this.CurrentSlide = s;
                        }
                    }
                }
            }

            // Setting the flag here does not remove interactivities; the EnableTrigger method does
            // that.
            newTimeSlotSetting.EnableTrigger = info.EnableTrigger;
        }

        private void _update_slidesetting_data(SlideSetting setting, SlideInfo info)
        {
            // Only Duration is copied from the Info.
            setting.Duration = info.Duration;
        }

        /// <summary>
        /// Copies every editable field; the setting's UUID is not touched.
        /// </summary>
        private void _update_interactivity_data(InteractivitySetting setting, InteractivityInfo info)
        {
            setting.Name = info.Name;
            setting.Mode = info.Mode;
            setting.InteractivityIndex = info.InteractivityIndex;
            setting.Interruptable = info.Interruptable;
            setting.Behavior = info.Behavior;
            setting.ButtonEffect = info.ButtonEffect;
            setting.ButtonEffectBlinkInterval = info.ButtonEffectBlinkInterval;
            setting.ButtonEffectApplyToAll = info.ButtonEffectApplyToAll;
        }

        /// <summary>
        /// Acts only for a GPIO button. Every other GPIO button on the slide either receives this
        /// button's effect and blink interval with ApplyToAll set or, when this button does not
        /// apply to all, only has ApplyToAll cleared and keeps its own effect. Example: B1 saved
        /// with ApplyToAll and a blink effect gives B2 and B3 that effect; saving B1 again without
        /// ApplyToAll clears their flag but keeps the blink effect.
        /// </summary>
        private void _update_interactivity_button_effect_to_siblings(SlideSetting sldsetting, InteractivitySetting actsetting)
        {
            if (actsetting.Mode != Model.InteractivityMode.GPIO_BUTTON) { return; }

            InteractivitySetting tempsetting;
            foreach (Decorator act in this._get_all_activity_setting_object(sldsetting))
            {
                if ((actsetting != act) && (act is InteractivitySetting))
                {
                    tempsetting = act as InteractivitySetting;
                    if (tempsetting.Mode != Model.InteractivityMode.GPIO_BUTTON) { continue; }
                    if (actsetting.ButtonEffectApplyToAll)
                    {
                        tempsetting.ButtonEffectApplyToAll = true;
                        tempsetting.ButtonEffect = actsetting.ButtonEffect;
                        tempsetting.ButtonEffectBlinkInterval = actsetting.ButtonEffectBlinkInterval;
                    }
                    else
                    {
                        tempsetting.ButtonEffectApplyToAll = false;
                    }
                }
            }
        }
        /// <summary>
        /// ScreenOff when the slot's content contains a screen-off default presentation, otherwise
        /// Presentation.
        /// </summary>
        private ZennoLix.Sign.Manager.Utility.TimeSlotType _get_timeslotinfo_type(TimeSlotSetting setting)
        {
            TimeSlotType type = TimeSlotType.Presentation;
            if (_is_screenoff(setting.Content))
            {
                type = TimeSlotType.ScreenOff;
            }
            return type;
        }

        /*Slide*/
        private Boolean _add_slide(SlideInfo s, TimeSlotSetting tsl)
        {
            // Fails for a null slot and creates the slot's content on first use. If the slot holds
            // exactly one slide, that slide is written back through UpdateSlide, raising
            // SlidesChanged, after a DUR_NONE duration is changed to DUR_DEFAULT; the new default
            // activity gets DUR_NONE only when the slot was empty. Example: adding to a slot with
            // one DUR_NONE slide gives that slide DUR_DEFAULT and the new default activity
            // DUR_DEFAULT.
            if (tsl == null) { return false; }
            if (tsl.Content == null)
            {
                tsl.Content = new Composite();
                tsl.Content.Attach(this.CurrentPlaylist);
            }
            if (1 == tsl.Content.ChildCount)
            {
                SlideInfo child = new SlideInfo(tsl.Content.GetChild(0) as SlideSetting);
                if (child.Duration == DefaultActivitySetting.DUR_NONE)
                {
                    child.Duration = DefaultActivitySetting.DUR_DEFAULT;
                }
                this.UpdateSlide(child);
            }

            // The slide keeps the Info's UUID and duration; its content, its default activity and
            // the slide itself are attached to the current playlist.
            SlideSetting sldsetting = new SlideSetting(s.UUID);
            _update_slidesetting_data(sldsetting, s);
            Composite sldContent = new Composite();
            sldContent.Attach(this.CurrentPlaylist);
            DefaultActivitySetting defaultact = new DefaultActivitySetting();
            defaultact.Duration = (tsl.Content.ChildCount == 0) ? DefaultActivitySetting.DUR_NONE : DefaultActivitySetting.DUR_DEFAULT;
            defaultact.Attach(this.CurrentPlaylist);
            sldContent.Add(defaultact);
            sldsetting.Content = sldContent;
            tsl.Content.Add(sldsetting);
            sldsetting.Attach(this.CurrentPlaylist);

            return true;
        }
        /// <summary>
        /// False when there is no playlist, slot, slide or content; otherwise the content's Move
        /// result.
        /// </summary>
        private Boolean _move_slide(Guid sldID, TimeSlotSetting tsl, Int32 index)
        {
            if (this.CurrentPlaylist == null || tsl == null) { return false; }
            SlideSetting sldsetting = this._get_slidesetting_object(sldID, tsl);
            return ((sldsetting != null) && (tsl.Content != null) && tsl.Content.Move(index, sldsetting));
        }
        /// <summary>
        /// Detaches the slide and releases its content before removing it from the slot, then
        /// deselects it if current. When exactly one slide remains after a successful removal, that
        /// slide's duration is set to DUR_NONE through UpdateSlide, which raises SlidesChanged.
        /// False when the slide is not in this slot.
        /// </summary>
        private Boolean _remove_slide(Guid sldID, TimeSlotSetting tsl)
        {
            if (this.CurrentPlaylist == null || tsl == null) { return false; }
            SlideSetting sldsetting = _get_slidesetting_object(sldID, tsl);
            if (sldsetting != null)
            {
                sldsetting.Detach(this.CurrentPlaylist);
                this._remove_slide_content(sldsetting);
                if (tsl.Content != null)
                {
                    Boolean ret = tsl.Content.Remove(sldsetting);
                    if (sldID.Equals(this.CurrentSlideID))
                    {
                        this.CurrentSlide = null;
                    }
                    if (ret && 1 == tsl.Content.ChildCount)
                    {
                        SlideInfo child = new SlideInfo(tsl.Content.GetChild(0) as SlideSetting);
                        child.Duration = DefaultActivitySetting.DUR_NONE;
                        this.UpdateSlide(child);
                    }
                    return ret;
                }
            }
            return false;
        }
        /// <summary>
        /// Each activity's presentation is replaced with null, which detaches it and queues Frugal
        /// mode, and the activity is detached; the content composite is then detached and the slide
        /// left with null content.
        /// </summary>
        private void _remove_slide_content(SlideSetting s)
        {
            if (s.Content != null)
            {
                Playlist pl = this.CurrentPlaylist;
                foreach (Decorator d in Component.GetComponentList<Decorator>(s.Content))
                {
                    this._replace_act_content(d as Decorator, null);
                    d.Detach(pl);
                }
                s.Content.Detach(pl);
            }
            s.Content = null;
        }
        /// <summary>
        /// Creates the slide's content on first use and appends a new interactivity with the Info's
        /// UUID and data, attached to the current playlist; false only for a null slide.
        /// </summary>
        private Boolean _add_interactivity(InteractivityInfo actinfo, SlideSetting sld)
        {
            if (sld == null) { return false; }

            if (sld.Content == null)
            {
                sld.Content = new Composite();
                sld.Content.Attach(this.CurrentPlaylist);
            }

            InteractivitySetting interactive = new InteractivitySetting(actinfo.UUID);
            _update_interactivity_data(interactive, actinfo);
            interactive.Attach(this.CurrentPlaylist);
            sld.Content.Add(interactive);

            return true;
        }
        /// <summary>
        /// Detaches the activity, releases its presentation and removes it from the slide; false
        /// when there is no playlist or the activity is not a direct child of this slide.
        /// </summary>
        private Boolean _remove_interactivity(Guid actID, SlideSetting sld)
        {
            if (this.CurrentPlaylist == null || sld == null) { return false; }

            Decorator actSetting = _get_activity_setting_object(sld, actID);
            if (actSetting != null)
            {
                actSetting.Detach(this.CurrentPlaylist);
                this._replace_act_content(actSetting, null);
                if (sld.Content != null)
                {
                    return sld.Content.Remove(actSetting);
                }
            }
            return false;
        }

        /// <summary>
        /// Nothing is copied if the source has no presentation. Otherwise the slide takes the
        /// source's duration unless it is DUR_NONE, and its default activity receives the
        /// duplicated presentation.
        /// </summary>
        private void _duplicate_default_activity(DefaultActivitySetting actSrc, SlideSetting sldDest)
        {
            Presentation pNew = _duplicate_presentation(actSrc.Content as Presentation);
            if (pNew != null)
            {
                if (actSrc.Duration != DefaultActivitySetting.DUR_NONE)
                {
                    sldDest.Duration = actSrc.Duration;
                }
                this._replace_act_content(sldDest.DefaultActivity, pNew);
            }
        }
        /// <summary>
        /// The copy gets actinfoNewSetting's UUID when it differs from the source's, otherwise a
        /// new GUID; with a null actinfoNewSetting an Info is built from the source, so the UUIDs
        /// match and a new GUID is used. An empty interactivity is added, given the duplicated
        /// presentation, and then the settings are copied over. Nothing is added if the source has
        /// no presentation.
        /// </summary>
        private void _duplicate_interactivity(InteractivitySetting actSrc, InteractivityInfo actinfoNewSetting, SlideSetting sldDest)
        {
            Presentation pNew = _duplicate_presentation(actSrc.Content as Presentation);
            if (pNew != null)
            {
                if (actinfoNewSetting == null)
                {
                    actinfoNewSetting = new InteractivityInfo(actSrc);
                }
                Guid newactID = (actSrc.UUID != actinfoNewSetting.UUID) ? actinfoNewSetting.UUID : Guid.NewGuid();

                this._add_interactivity(new InteractivityInfo(newactID), sldDest);
                InteractivitySetting interactive = this._get_activity_setting_object(sldDest, newactID) as InteractivitySetting;
                this._replace_act_content(interactive, pNew);
                this._update_interactivity_data(interactive, actinfoNewSetting);
            }
        }
        /// <summary>
        /// Duplicates the presentation to a location under Settings' TmpPath named by
        /// Id.NewFromTime(), with a new GUID as its UUID; null input gives null.
        /// </summary>
        private Presentation _duplicate_presentation(Presentation pSrc)
        {
            if (null == pSrc) { return null; }

            Guid id = Guid.NewGuid();
            Id tempid = Id.NewFromTime();
            String tempLocation = System.IO.Path.Combine(Settings.GetInstance().TmpPath, tempid.ToString());
            return pSrc.Duplicate(new Uri(tempLocation), id);
        }

        /// <summary>
        /// Swaps an activity's content. An old presentation that is not screen-off is detached from
        /// the current playlist and queued for Frugal mode; a new value that is not screen-off is
        /// attached. A non-null newvalue is read as a Presentation, so callers pass only
        /// presentations or null, and null empties the activity.
        /// </summary>
        private void _replace_act_content(Decorator act, Component newvalue)
        {
            if (act.Content != null)
            {
                Presentation pre = (act.Content as Presentation);
                if (pre != null && !pre.IsScreenOff)
                {
                    pre.Detach(this.CurrentPlaylist);
                    _queueInternalMsgNormal.Enqueue(new ChangeMemModeParam(pre, Presentation.MemoryMode.Frugal));
                }
            }

            if (newvalue != null)
            {
                Presentation p = (newvalue as Presentation);
                if (!p.IsScreenOff)
                {
                    newvalue.Attach(this.CurrentPlaylist);
                }
            }
            act.Content = newvalue;
        }
#endregion
    }
}
