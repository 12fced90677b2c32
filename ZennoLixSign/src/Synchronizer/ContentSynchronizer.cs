/*
 * Queues playlist exports to LAN players, a server or a USB destination, and runs them one at a
 * time on a single background thread. It also keeps processing state per playlist and per player
 * for the UI. The Synchronize overloads and SynchronizeToServer first remove the given players
 * from every queued job, then either merge them into a queued job for the same playlist or enqueue
 * a new one. Job status events update a shared concurrent dictionary and raise StatusChanged. Jobs
 * only run after StartUp loads the shared data provider and starts the worker; Close cancels
 * queued jobs, waits for the worker, deletes cache folders of playlists that no longer exist and
 * saves the provider. The supporting types carry event arguments, state records and
 * XML-serializable translation results that record each source file's size and write time.
 */
using ZennoLix.Sign.Exporter;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;

#pragma warning disable 1591

namespace ZennoLix.Sign.Synchronizer
{
    #region EventArguments
    /// <summary>
    /// Carries the source GUID whose entry in the status dictionary changed, so a listener can read
    /// the new state through GetContentState.
    /// </summary>
    public class SynchronizerStatusChangedEventArgs : EventArgs
    {
        private Guid _source_id = Guid.Empty;
        public SynchronizerStatusChangedEventArgs(Guid id)
        {
            _source_id = id;
        }
        public Guid SourceID
        {
            get { return _source_id; }
        }
    }

    public class SmilTranslateCompleteEventArgs : EventArgs
    {
        public bool IsFault { get; set; }
        public TranslateResult Result { get; set; }
        public string PlaylistName { get; set; }
        public IEnumerable<Guid> Players { get; set; }
        public SmilTranslateCompleteEventArgs()
        {
        }
    }
    public class SmilExportCompleteEventArgs : EventArgs
    {
        public bool IsFault { get; set; }
        public SmilExportCompleteEventArgs()
        {
        }
    }
    #endregion

    public class ContentSynchronizer
    {
        #region Property
        public static readonly string DIR_CACHE_DATA_ROOT = "Sync";
        /// <summary>
        /// A single provider shared by the static GetTranslateResult and by every job this class
        /// creates, rooted at a ContentSynchronizer folder under the settings data directory. It is
        /// built at type initialization, so Settings must be usable by the first access to this
        /// class.
        /// </summary>
        static ExportDataProvider _dataProvider = new ExportDataProvider(new Uri(Path.Combine(Settings.GetInstance().DataDir, "ContentSynchronizer")));
        #endregion

        #region public&local parameters

        public delegate void CacheFileInvalidCallback();
        public delegate void SmilExportCompleteEventHandler(object sender, SmilExportCompleteEventArgs args);
        public delegate void SmilTranlateCompleteEventHandler(object sender, SmilTranslateCompleteEventArgs args);
        SmilTranlateCompleteEventHandler _onTranslateComplete = null;
        SmilExportCompleteEventHandler _onExportComplete = null;
        EventHandler<SynchronizerStatusChangedEventArgs> _onStatusChange = null;
        EventHandler<WarningEventArgs> _onWarningEvent = null;
        /// <summary>
        /// The accessors combine delegates into private fields so the class can invoke those fields
        /// directly, with a null check first.
        /// </summary>
        public event SmilTranlateCompleteEventHandler SmilTranlateCompleted
        {
            add { _onTranslateComplete = (SmilTranlateCompleteEventHandler)Delegate.Combine(_onTranslateComplete, value); }
            remove { _onTranslateComplete = (SmilTranlateCompleteEventHandler)Delegate.Remove(_onTranslateComplete, value); }
        }
        public event SmilExportCompleteEventHandler SmilExportCompleted
        {
            add { _onExportComplete = (SmilExportCompleteEventHandler)Delegate.Combine(_onExportComplete, value); }
            remove { _onExportComplete = (SmilExportCompleteEventHandler)Delegate.Remove(_onExportComplete, value); }
        }
        public event EventHandler<SynchronizerStatusChangedEventArgs> StatusChanged
        {
            add { _onStatusChange = (EventHandler<SynchronizerStatusChangedEventArgs>)Delegate.Combine(_onStatusChange, value); }
            remove { _onStatusChange = (EventHandler<SynchronizerStatusChangedEventArgs>)Delegate.Remove(_onStatusChange, value); }
        }
        public event EventHandler<WarningEventArgs> ProcessWarning
        {
            add { _onWarningEvent = (EventHandler<WarningEventArgs>)Delegate.Combine(_onWarningEvent, value); }
            remove { _onWarningEvent = (EventHandler<WarningEventArgs>)Delegate.Remove(_onWarningEvent, value); }
        }

        /// <summary>
        /// Loop flag for the worker. It is read only between jobs, so clearing it lets a running
        /// job's Do finish before the loop exits.
        /// </summary>
        bool _bRunProcessJob = false;
        /// <summary>
        /// Null means no worker is running; StartUp uses this to avoid starting a second thread.
        /// </summary>
        Thread _thread_process_job = null;
        /// <summary>
        /// FIFO of jobs. The head stays queued while it runs, so cancel and merge calls also reach
        /// the running job.
        /// </summary>
        ConcurrentQueue<ExportBaseJob> _JobQueue = new ConcurrentQueue<ExportBaseJob>();
        /// <summary>
        /// Latest state per source (playlist) GUID. Updates change the stored ProcessingState
        /// object in place, so a holder of that object sees later changes.
        /// </summary>
        ConcurrentDictionary<Guid, ProcessingState> _dicSourceStatus = new ConcurrentDictionary<Guid, ProcessingState>();
        /// <summary>
        /// Last outcome per player from LAN exports, replaced as a whole on each update;
        /// RetryFailExport reads it to choose which players to resend.
        /// </summary>
        ConcurrentDictionary<Guid, ProcessingState> _dicPlayerStatus = new ConcurrentDictionary<Guid, ProcessingState>();
        #endregion

        #region static function
        /// <summary>
        /// Lazy in its default thread-safe mode creates the one instance on the first GetInstance
        /// call.
        /// </summary>
        static Lazy<ContentSynchronizer> c_Instance = new Lazy<ContentSynchronizer>(() => { return new ContentSynchronizer(); });
        public static ContentSynchronizer GetInstance()
        {
            return c_Instance.Value;
        }
        /// <summary>
        /// Returns the stored translation for the ID, or null when the provider has no entry for
        /// it.
        /// </summary>
        public static TranslateResult GetTranslateResult(Guid playerID)
        {
            TranslatedData data;
            if (_dataProvider.Get(playerID, out data))
            {
                return data.Data;
            }
            return null;
        }
        #endregion

        #region contructor
        private ContentSynchronizer()
        {
        }
        #endregion

        #region open/close/state
        /// <summary>
        /// Loads the provider on every call, but starts the worker only when none exists. The spin
        /// wait returns only once the thread is alive.
        /// </summary>
        public void StartUp()
        {
            _dataProvider.Load();

            if (_thread_process_job == null)
            {
                _bRunProcessJob = true;
                _thread_process_job = new Thread(new ThreadStart(_process_job))
                {
                    IsBackground = true,
                    Name = "ContentSynchronizer.ProcessJob",
                };
                _thread_process_job.Start();
                while (_thread_process_job.IsAlive == false) ;
            }
        }
        /// <summary>
        /// The order matters. Cancel queued jobs and mark them Cancel, spin until the worker has
        /// left its loop (the current Do must return first), and only then prune the cache and save
        /// the provider, so no job is still running during Save.
        /// </summary>
        public void Close()
        {
            _bRunProcessJob = false;
            if (_thread_process_job != null)
            {
                foreach (ExportBaseJob job in _JobQueue.ToArray())
                {
                    job.Cancel();
                    job.JobStatus = ExportJobStatus.Cancel;
                }
                while (_thread_process_job.IsAlive == true) ;
                _thread_process_job = null;
            }
            _remove_unused_cache_file();
            _dataProvider.Save();
        }
        /// <summary>
        /// Returns false, with state left null, when no job for contentID has been recorded.
        /// </summary>
        public bool GetContentState(Guid contentID, out ProcessingState state)
        {
            if (_dicSourceStatus.TryGetValue(contentID, out state))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region public function - cancel
        /// <summary>
        /// Cancels every queued job for the playlist, on a pool thread, so the call does not block
        /// the UI.
        /// </summary>
        public void CancelPlaylistExport(Guid playlistID)
        {
            // ToArray takes a snapshot, so enumeration is not disturbed by the worker dequeuing or
            // by callers enqueuing at the same time.
            Task.Factory.StartNew(() =>
            {
                foreach (ExportBaseJob job in _JobQueue.ToArray())
                {
                    if (job.Source.GUID == playlistID)
                    {
                        job.Cancel();
                    }
                }
            });
        }
        public void CancelPlayerExport(IEnumerable<Guid> players)
        {
            _cancel_player_job(players);
        }
        /// <summary>
        /// Every queued job gets the whole player list, and each job's Cancel applies only to the
        /// players it holds. The released players that Cancel returns are not used here.
        /// </summary>
        private void _cancel_player_job(IEnumerable<Guid> players)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (ExportBaseJob job in _JobQueue.ToArray())
                {
                    job.Cancel(players);
                }
            });
        }
        #endregion

        #region public function-Synchronize

        /// <summary>
        /// Splits the requested players by PlayerManager status. Missing players are named in a
        /// message and skipped, players without a status are left out of both lists, and the rest
        /// become lstExDest. Example: 3 players with 1 Missing gives a message naming 1 player and
        /// an export to 2. An empty player list also takes the all-offline branch and returns.
        /// </summary>
        public void Synchronize(Playlist plst, IEnumerable<Guid> players, CacheFileInvalidCallback callback = null)
        {
            if (plst == null)
            {
                throw new ArgumentNullException("plst");
            }
            List<Guid> lstExDest = new List<Guid>();
            List<String> lstExDestNames = new List<String>();
            PlayerManager playerMgr = PlayerManager.GetInstance();
            PlayerStatus2 status;
            if (playerMgr != null)
            {
                foreach (Guid dest_id in players)
                {
                    if (playerMgr.GetPlayerStatus(dest_id, out status))
                    {
                        if (status.OnlineStatus == OnlineState.Missing)
                        {
                            lstExDestNames.Add(status.Name);
                        }
                        else
                        {
                            lstExDest.Add(dest_id);
                        }
                    }
                }
            }
            if (lstExDestNames.Count() == players.Count())
            {
                MessageBox.Show("The player(s) are offline and the export process won't start.");
                return;
            }
            else if (lstExDestNames.Count() > 0)
            {
                string strMsg = "The following player(s) are offline and do not export\r\n";
                foreach (string name in lstExDestNames)
                {
                    strMsg += name + "\r\n";
                }
                MessageBox.Show(strMsg);
            }

            // Any exception from cancelling, merging or creating the job ends the call here
            // without reaching the caller.
            try
            {
                bool bMerge = false;
                // Removes the target players from every queued job, including one for this same
                // playlist, so each player ends up in a single job. Players released from another
                // job have their LAN job state reset. bMerge is reassigned for each job with this
                // playlist's GUID, so the last such job's Merge result decides whether a new job
                // is needed. With no matching job it stays false.
                foreach (ExportBaseJob job in _JobQueue.ToArray())
                {
                    IEnumerable<Guid> releasedPlayers = job.Cancel(lstExDest);
                    if (releasedPlayers.Count() > 0)
                    {
                        PlayerManager.GetInstance().LanJobReset(releasedPlayers, JobState.None, null);
                    }

                    if (job.Source.GUID == plst.GUID)
                    {
                        bMerge = job.Merge(ExportMode.Player, lstExDest);
                    }
                }
                if (bMerge == false)
                {
                    ExportBaseJob job = new ExportToLanJob(plst, lstExDest, _dataProvider);
                    job.JobStatusChanged += new ExportBaseJob.JobStatusChangeEventHandler(job_JobStatusChanged);
                    job.WarningPrompted += new ExportBaseJob.WarningPromptEventHandler(job_WarningPrompted);
                    // Records the new job's status under the playlist GUID and raises
                    // StatusChanged before enqueueing, so the entry exists before the worker can
                    // pick the job up.
                    _update_processing_status(job);
                    _JobQueue.Enqueue(job);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Follows the same cancel, merge and enqueue pattern as the LAN overload, but without the
        /// online check. Released players go through CancelToWan, and ConfigureToWan runs only when
        /// a new job is created, not when the players merge into a queued job.
        /// </summary>
        public void SynchronizeToServer(Playlist plst, IEnumerable<Guid> exportPlayers, CacheFileInvalidCallback callback = null)
        {
            if (plst == null)
            {
                throw new ArgumentNullException("plst");
            }

            try
            {
                bool bMerge = false;
                foreach (ExportBaseJob job in _JobQueue.ToArray())
                {
                    IEnumerable<Guid> releasedPlayers = job.Cancel(exportPlayers);

                    if (releasedPlayers.Count() > 0)
                    {
                        PlayerManager.GetInstance().CancelToWan(releasedPlayers);
                    }
                    if (job.Source.GUID == plst.GUID)
                    {
                        bMerge = job.Merge(ExportMode.SERVER, exportPlayers);
                    }
                }

                if (bMerge == false)
                {
                    ExportBaseJob job = new ExportToWanJob(plst, exportPlayers, _dataProvider);
                    job.JobStatusChanged += new ExportBaseJob.JobStatusChangeEventHandler(job_JobStatusChanged);
                    job.WarningPrompted += new ExportBaseJob.WarningPromptEventHandler(job_WarningPrompted);
                    _update_processing_status(job);
                    _JobQueue.Enqueue(job);
                    PlayerManager.GetInstance().ConfigureToWan(exportPlayers);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forwards job warnings with the synchronizer as sender, so subscribers never see the job
        /// object.
        /// </summary>
        void job_WarningPrompted(object sender, WarningEventArgs args)
        {
            if (_onWarningEvent != null)
            {
                _onWarningEvent(this, args);
            }
        }

        /// <summary>
        /// The event args carry no source ID, so the sending job's Source GUID keys the update.
        /// Senders that are not export jobs are ignored.
        /// </summary>
        void job_JobStatusChanged(object sender, JobStatusChangeEventArgs args)
        {
            ExportBaseJob job = sender as ExportBaseJob;
            if (job != null)
            {
                _update_processing_status(job.Source.GUID, args);
            }
        }
        /// <summary>
        /// USB export does no player checks, cancelling or merging, so each call enqueues a
        /// separate job.
        /// </summary>
        public void Synchronize(Playlist plst, Uri destination, string password)
        {
            ExportBaseJob job = new ExportToUsbJob(plst, destination, password, _dataProvider);
            job.JobStatusChanged += new ExportBaseJob.JobStatusChangeEventHandler(job_JobStatusChanged);
            job.WarningPrompted += new ExportBaseJob.WarningPromptEventHandler(job_WarningPrompted);
            _update_processing_status(job);
            _JobQueue.Enqueue(job);
        }
        #endregion

        #region public function - retry export

        /// <summary>
        /// Resolves the playlist by ID and does nothing when the manager returns null.
        /// </summary>
        private void _synchronize_playlist_to_player(Guid plstID, IEnumerable<Guid> players, CacheFileInvalidCallback callback)
        {
            Playlist plst = PlaylistManager.GetInstance().GetPlaylist(plstID);
            if (plst != null)
            {
                Synchronize(plst, players, callback);
            }
        }
        /// <summary>
        /// When the service is enabled and connected, this resends to every player assigned to the
        /// playlist through the server path. It first clears Progress, Description and ErrorMessage
        /// on the existing state so an earlier error is not shown. Otherwise it retries over LAN
        /// only the players in this group whose last recorded status is cancel or export_fail.
        /// Example: A failed and B succeeded gives a retry for A alone.
        /// </summary>
        public void RetryFailExport(Guid playlistID, CacheFileInvalidCallback callback)
        {
            if (SAGoogleServiceManager.GetInstance().ServiceStatus.IsEnabled &&
                SAGoogleServiceManager.GetInstance().ServiceStatus.IsConnect)
            {
                var players = PlayerGroupManager.GetInstance().GetAssignedPlayersByID(playlistID);
                if (players.Count() > 0)
                {
                    ProcessingState status;
                    if (_dicSourceStatus.TryGetValue(playlistID, out status))
                    {
                        status.Progress = null;
                        status.Description = null;
                        status.ErrorMessage = null;
                    }
                    SynchronizeToServer(PlaylistManager.GetInstance().GetPlaylist(playlistID), players);
                }
            }
            else
            {
                List<Guid> lstPlayerID = new List<Guid>();
                foreach (var i in _dicPlayerStatus)
                {
                    Guid playerID = i.Key;
                    ProcessingState state = i.Value;
                    Guid groupID = PlayerGroupManager.GetInstance().GetGroupID(playerID);
                    // A player's group ID is compared with the playlist ID, so the two share one
                    // ID space here.
                    if (groupID == playlistID)
                    {
                        if (ProcessingStatus.cancel == state.Status ||
                            ProcessingStatus.export_fail == state.Status)
                        {
                            lstPlayerID.Add(playerID);
                        }
                    }
                }
                if (lstPlayerID.Count > 0)
                {
                    _synchronize_playlist_to_player(playlistID, lstPlayerID, callback);
                }
            }
        }
        /// <summary>
        /// Resends one player over LAN, using its group ID as the playlist ID; a player with no
        /// group (Guid.Empty) is ignored.
        /// </summary>
        public void RetryExport(Guid player, CacheFileInvalidCallback callback)
        {
            Guid groupID = PlayerGroupManager.GetInstance().GetGroupID(player);
            if (groupID != Guid.Empty)
            {
                List<Guid> lstPlayerID = new List<Guid>();
                lstPlayerID.Add(player);
                _synchronize_playlist_to_player(groupID, lstPlayerID, callback);
            }
        }
        #endregion

        #region process download
        private void _process_job()
        {
            // The queue head stays in place while it runs, so Cancel and Merge calls made from
            // other threads still see the running job through _JobQueue.ToArray(); it is dequeued
            // only after Do and result handling finish.
            while (_bRunProcessJob)
            {
                ExportBaseJob job = null;
                // At most one job runs per pass; a failed TryPeek just falls through to the sleep.
                if (_JobQueue.TryPeek(out job))
                {
                    job.Do();
                    _process_job_result(job);
                    _JobQueue.TryDequeue(out job);
                    // Handlers are detached before Dispose, so later events from this job no
                    // longer reach the synchronizer.
                    job.JobStatusChanged -= job_JobStatusChanged;
                    job.WarningPrompted -= job_WarningPrompted;
                    job.Dispose();
                }

                // Polls every 100 ms while idle and every 1 ms while more jobs are waiting.
                if (_JobQueue.IsEmpty)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Only Player-mode (LAN) results are recorded per player. Result is read as
        /// player-to-JobState pairs, where Completed or None count as success and any other state
        /// as failure. Example: {A: Completed, B: None, C: other} records A and B as export_success
        /// and C as export_fail. Other modes are ignored.
        /// </summary>
        private void _process_job_result(ExportBaseJob job)
        {
            switch (job.ExportMode)
            {
                case ExportMode.Player:
                    {
                        if (job.Result != null)
                        {
                            var playerStates = job.Result as IEnumerable<KeyValuePair<Guid, JobState>>;
                            foreach (KeyValuePair<Guid, JobState> result in playerStates)
                            {
                                _update_player_status(result.Key, (result.Value == JobState.Completed || result.Value == JobState.None) ?
                                    ProcessingStatus.export_success : ProcessingStatus.export_fail);
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        #region process status update function

        /// <summary>
        /// Maps a job status to the display status. Example: Translating gives playlist_translate,
        /// and every status not listed gives export_processing.
        /// </summary>
        private ProcessingStatus _get_processing_status(ExportJobStatus exportStatus)
        {
            ProcessingStatus status = ProcessingStatus.Unknown;
            switch (exportStatus)
            {
                case ExportJobStatus.Success:
                    status = ProcessingStatus.export_success;
                    break;
                case ExportJobStatus.Fail:
                    status = ProcessingStatus.export_fail;
                    break;
                case ExportJobStatus.Cancel:
                    status = ProcessingStatus.cancel;
                    break;
                case ExportJobStatus.Translating:
                    status = ProcessingStatus.playlist_translate;
                    break;
                case ExportJobStatus.Waiting:
                    status = ProcessingStatus.pending;
                    break;
                default:
                    status = ProcessingStatus.export_processing;
                    break;
            }
            return status;
        }


        /// <summary>
        /// Used at enqueue time. It inserts a new state, or updates Status, Mode and ProcessTime on
        /// the existing one, and keeps the Progress, Description and ErrorMessage left from earlier
        /// runs.
        /// </summary>
        private void _update_processing_status(ExportBaseJob job)
        {
            ProcessingStatus status = _get_processing_status(job.JobStatus);
            _dicSourceStatus.AddOrUpdate(job.Source.GUID,
                new ProcessingState()
                {
                    Status = status,
                    Mode = job.ExportMode,
                },
                (key, oldValue) =>
                {
                    oldValue.Status = status;
                    oldValue.Mode = job.ExportMode;
                    oldValue.ProcessTime = DateTime.Now;
                    return oldValue;
                });
            _invoke_status_changed(job.Source.GUID);
        }
        /// <summary>
        /// Event-driven update. On an existing entry it also overwrites Description, Progress and
        /// ErrorMessage from the event, so a null in the event clears them; a first insert sets
        /// only Status and Mode.
        /// </summary>
        private void _update_processing_status(Guid sourceID, JobStatusChangeEventArgs args)
        {
            ProcessingStatus status = _get_processing_status(args.JobStatus);
            _dicSourceStatus.AddOrUpdate(sourceID,
                new ProcessingState()
                {
                    Status = status,
                    Mode = args.ExportMode,
                },
                (key, oldValue) =>
                {
                    oldValue.Status = status;
                    oldValue.Mode = args.ExportMode;
                    oldValue.ProcessTime = DateTime.Now;
                    oldValue.Description = args.Description;
                    oldValue.Progress = args.Progress;
                    oldValue.ErrorMessage = args.Error;
                    return oldValue;
                });
            _invoke_status_changed(sourceID);
        }
        /// <summary>
        /// Stores a fresh state each time, so the timestamp becomes the time of this result and
        /// Mode is always Player.
        /// </summary>
        private void _update_player_status(Guid playerid, ProcessingStatus status)
        {
            _dicPlayerStatus[playerid] = new ProcessingState() { Status = status, Mode = ExportMode.Player };
        }
        /// <summary>
        /// Handlers run synchronously on the thread that made the update.
        /// </summary>
        private void _invoke_status_changed(Guid sourceID)
        {
            if (_onStatusChange != null)
            {
                _onStatusChange(this,
                    new SynchronizerStatusChangedEventArgs(sourceID));
            }
        }
        #endregion

        #region translate result

        /// <summary>
        /// Root folder for the per-playlist cache folders: the Sync subfolder of the data
        /// directory.
        /// </summary>
        private string CachePath
        {
            get
            {
                return Path.Combine(Settings.GetInstance().DataDir, DIR_CACHE_DATA_ROOT);
            }
        }

        /// <summary>
        /// A result is valid only if every script and content source file still exists with exactly
        /// the recorded last-write time. Size is not compared, a null result is invalid, and a
        /// result with no files is valid.
        /// </summary>
        private bool _check_translate_file_valid(TranslateResult data)
        {
            if (data == null)
            {
                return false;
            }

            foreach (TransFileInfo file in data.ScriptFiles.Concat(data.ContentFiles))
            {
                if (File.Exists(file.SourceFile) == false)
                {
                    return false;
                }

                if (File.GetLastWriteTime(file.SourceFile) != file.SourceFileLastWriteTime)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes each subfolder of the cache root whose name matches no current playlist's cache
        /// folder name, compared with ordinal case-sensitive string equality. Example: folders X
        /// and Y with only X mapped to a playlist deletes Y.
        /// </summary>
        private void _remove_unused_cache_file()
        {
            List<string> lst_exist_playlist = new List<string>();
            DirectoryInfo root = new DirectoryInfo(CachePath);
            if (root.Exists)
            {
                foreach (Playlist plst in PlaylistManager.GetInstance().Playlists)
                {
                    DirectoryInfo cache = new DirectoryInfo(_get_cache_path(plst).LocalPath);
                    lst_exist_playlist.Add(cache.Name);
                }

                foreach (DirectoryInfo dir in root.GetDirectories())
                {
                    if (!lst_exist_playlist.Contains(dir.Name))
                    {
                        DirectoryIO.Delete(dir.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an absolute file URI for the playlist's cache folder and throws on a null
        /// playlist.
        /// </summary>
        private Uri _get_cache_path(Playlist plst)
        {
            if (plst == null)
            {
                throw new ArgumentNullException();
            }
            return new Uri(Path.Combine(CachePath, plst.GetPlaylistCacheFolderName()));
        }
        #endregion
    }
    /// <summary>
    /// SYNC_PLAYER command parameters
    /// </summary>
    public class SyncronizeCommandParams
    {
        private Guid _content = Guid.Empty;
        private List<Guid> _player = new List<Guid>();
        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="content">export content</param>
        /// <param name="players">export destination</param>
        public SyncronizeCommandParams(Guid content, IEnumerable<Guid> players)
        {
            this.Content = content;
            this.Players = players;
        }
        /// <summary>
        /// export content ID
        /// </summary>
        public Guid Content
        {
            get { return _content; }
            private set { _content = value; }
        }
        /// <summary>
        /// export player ID
        /// </summary>
        public IEnumerable<Guid> Players
        {
            get { return _player; }
            private set
            {
                // Copies into its own list, so later changes to the caller's sequence do not
                // affect these params; null gives an empty list.
                this._player.Clear();
                if (value != null)
                {
                    foreach (Guid guid in value)
                    {
                        this._player.Add(guid);

                    }
                }
            }
        }
    }
    public class ProcessingState
    {
        /// <summary>
        /// New states are stamped with the current time and Unknown status and mode; Progress,
        /// Description and ErrorMessage start null.
        /// </summary>
        public ProcessingState()
        {
            ProcessTime = DateTime.Now;
            Status = ProcessingStatus.Unknown;
            Mode = ExportMode.Unknown;
        }
        public DateTime ProcessTime { get; set; }
        public ProcessingStatus Status { get; set; }
        public ExportMode Mode { get; set; }
        public string Progress { get; set; }
        public string Description { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Record kept by the data provider; its Data is what GetTranslateResult returns.
    /// </summary>
    public class TranslatedData
    {
        public Playlist Source { get; set; }
        public DateTime TranslateTime { get; set; }
        public TranslateResult Data { get; set; }
        public ExportMode LastExportMode { get; set; }
    }

    public class TranslateResult
    {
        /// <summary>
        /// Both maps are keyed by source file path, so one path is listed at most once per kind.
        /// </summary>
        Dictionary<string, TransFileInfo> _scripts = new Dictionary<string, TransFileInfo>();
        Dictionary<string, TransFileInfo> _medias = new Dictionary<string, TransFileInfo>();

        public TranslateResult()
        {
        }

        public void AddScriptFile(String srcFilePath, String transitionFileName)
        {
            // A path already present is skipped, so the first translation name added for it is
            // kept.
            if (_scripts.ContainsKey(srcFilePath) == false)
            {
                _scripts.Add(srcFilePath, new TransFileInfo(srcFilePath, transitionFileName));
            }
        }
        public void AddMediaFile(String srcFilePath, String transitionFileName)
        {
            if (_medias.ContainsKey(srcFilePath) == false)
            {
                _medias.Add(srcFilePath, new TransFileInfo(srcFilePath, transitionFileName));
            }
        }

        [XmlArrayItem(typeof(TransFileInfo), ElementName = "file")]
        [XmlArray("script")]
        public TransFileInfo[] ScriptFiles
        {
            // Called by XmlSerializer with the whole array, which replaces the contents. A null
            // value leaves the map unchanged, and a repeated source path makes Dictionary.Add
            // throw.
            set
            {
                if (value != null)
                {
                    _scripts.Clear();
                    foreach (var item in value)
                    {
                        _scripts.Add(item.SourceFile, item);
                    }
                }
            }
            // Returns a new array on each call, in dictionary enumeration order, so changing it
            // does not change the result.
            get { return _scripts.Values.ToArray(); }
        }
        [XmlArrayItem(typeof(TransFileInfo), ElementName = "file")]
        [XmlArray("content")]
        public TransFileInfo[] ContentFiles
        {
            set
            {
                if (value != null)
                {
                    _medias.Clear();
                    foreach (var item in value)
                    {
                        _medias.Add(item.SourceFile, item);
                    }
                }
            }
            get { return _medias.Values.ToArray(); }
        }

        /// <summary>
        /// Defaults used when the serialized data has no RootDir or ContentDir element.
        /// </summary>
        string _rootDir = "SMIL";
        [XmlElement("RootDir", typeof(string))]
        public string RootDir
        {
            set
            {
                _rootDir = value;
            }
            get { return _rootDir; }
        }

        string _contentDir = "media";
        [XmlElement("ContentDir", typeof(string))]
        public string ContentDir
        {
            set
            {
                _contentDir = value;
            }
            get { return _contentDir; }
        }
    }

    [XmlRoot("TranslateResult")]
    public class TransFileInfo
    {
        string _sourceFile;
        string _transedValue;
        long _sourceFileSize = 0;
        DateTime _sourceFileTime = DateTime.MinValue;

        public TransFileInfo()
        {
        }
        /// <summary>
        /// Captures size and last-write time only if the file exists; otherwise they stay 0 and
        /// DateTime.MinValue. A missing file already fails the validity check on its own.
        /// </summary>
        public TransFileInfo(string sourceFile, string transedValue)
            : this()
        {
            _sourceFile = sourceFile;
            _transedValue = transedValue;

            if (File.Exists(_sourceFile))
            {
                FileInfo info = new FileInfo(_sourceFile);
                _sourceFileSize = info.Length;
                _sourceFileTime = info.LastWriteTime;
            }
        }

        [XmlElement("id", typeof(string))]
        public String FileID { get; set; }

        [XmlElement("etag", typeof(string))]
        public String ETag { get; set; }

        [XmlElement("source", typeof(string))]
        public string SourceFile
        {
            get { return _sourceFile; }
            set { _sourceFile = value; }
        }

        [XmlElement("sourcefilesize", typeof(long))]
        public long SourceFileSize
        {
            get { return _sourceFileSize; }
            set { _sourceFileSize = value; }
        }

        [XmlElement("sourcefiletime", typeof(DateTime))]
        public DateTime SourceFileLastWriteTime
        {
            get { return _sourceFileTime; }
            set { _sourceFileTime = value; }
        }

        [XmlElement("transedvalue", typeof(string))]
        public string TransedValue
        {
            get { return _transedValue; }
            set { _transedValue = value; }
        }
    }
}
