using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ZennoLix.Weblib
{
    public enum WanPlayerOnlineState
    {
        Offline,
        Online
    }

    /// <summary>A player of the network as the web service knows it.</summary>
    public class WanPlayerStatus
    {
        public Guid PlayerID { get; internal set; }
        public string PlayerMac { get; internal set; }
        public string PlayerName { get; internal set; }
        public WanPlayerOnlineState OnlineStatus { get; internal set; }
        public bool IsProcessing { get; internal set; }
        public string Description { get; internal set; }
        public int JobPercentage { get; internal set; }
    }

    public class WanPlayerStatusChangeEvent : EventArgs
    {
        public PlayerChangeMode Mode { get; private set; }
        public WanPlayerStatus Status { get; private set; }

        public WanPlayerStatusChangeEvent(PlayerChangeMode mode, WanPlayerStatus status)
        {
            Mode = mode;
            Status = status;
        }
    }

    /// <summary>
    /// The network's players on the web service. Each operation runs the weblib jobs in a
    /// JobExecutor on a pool task, one operation at a time in the order asked, so a list fetched
    /// before a pairing is applied before it; their results update the player list
    /// (WanPlayerStatusChanged) and their progress is passed on (WanPlayerJobStatusChanged).
    /// </summary>
    public class WANPlayerManager
    {
        /// <summary>channel_index of a player paired with no content.</summary>
        public const string NullChannel = "";

        /// <summary>A player whose last heartbeat is older than this is offline.</summary>
        static readonly TimeSpan OnlineTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// WanPlayerStatusChanged is raised on the calling thread from _run and also from executor
        /// callbacks, so a handler may run on any thread.
        /// </summary>
        public delegate void WanPlayerStatusChangeEventHandler(object sender, WanPlayerStatusChangeEvent args);
        public event WanPlayerStatusChangeEventHandler WanPlayerStatusChanged;
        public event WebRequestJob.JobStatusChangedHandler WanPlayerJobStatusChanged;

        static WANPlayerManager c_Instance;
        static readonly object c_Lock = new object();

        /// <summary>
        /// Lazily created under c_Lock, so concurrent first calls share one instance bound to the
        /// SAGoogleServiceManager instance.
        /// </summary>
        public static WANPlayerManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                    c_Instance = new WANPlayerManager(SAGoogleServiceManager.GetInstance());
                return c_Instance;
            }
        }

        readonly SAWebServiceManager _service;
        /// <summary>
        /// Keyed by player ID. Entries are changed in place, so every event for a player carries
        /// the same WanPlayerStatus object.
        /// </summary>
        readonly ConcurrentDictionary<Guid, WanPlayerStatus> _players = new ConcurrentDictionary<Guid, WanPlayerStatus>();
        /// <summary>
        /// Used as a set of executors that are queued or running, so Close can reach them. The byte
        /// value is never read.
        /// </summary>
        readonly ConcurrentDictionary<JobExecutor, byte> _running = new ConcurrentDictionary<JobExecutor, byte>();
        readonly object _queueLock = new object();
        /// <summary>
        /// Tail of the operation chain. It starts completed so that the first operation runs at
        /// once.
        /// </summary>
        Task _last = Task.FromResult(0);

        WANPlayerManager(SAWebServiceManager service)
        {
            _service = service;
        }

        public IEnumerable<WanPlayerStatus> PlayerStatus
        {
            // Returns a snapshot of the list. The status objects in it are shared and keep
            // changing afterwards.
            get { return _players.Values.ToList(); }
        }

        public Task GetPlayersAsync()
        {
            // A list fetch runs under the HeartBeat category and has no player ID, so no single
            // player is marked as processing.
            return _run(new JobExecutor(_service, WebRequestJobCategory.HeartBeat), new GetWanPlayerJob(_service));
        }

        public Task PairAsync(string pairingCode)
        {
            return _run(new JobExecutor(_service, WebRequestJobCategory.PairByPairingCode), new PairPlayerJob(_service, pairingCode));
        }

        /// <summary>Pairs a LAN player with the service, playing subPathToContent on the drive.</summary>
        public Task SetToWANAsync(Guid playerID, string subPathToContent, string playerName)
        {
            return _run(new JobExecutor(_service, WebRequestJobCategory.ConfigWAN, playerID, playerName),
                new PairPlayerJob(_service, playerID, subPathToContent, playerName));
        }

        public Task UnpairAsync(Guid playerID)
        {
            return _run(new JobExecutor(_service, WebRequestJobCategory.Unpair, playerID),
                new WanPlayerRequestJob<SAWebDeletePlayerAdapter.SAWebDeletePlayerResponse>(_service, playerID, WebRequestJobCategory.Unpair,
                    "Unpairing...", () => SAWebDeletePlayerAdapter.DeletePlayer(playerID.ToString())));
        }

        public Task RenameAsync(Guid playerID, string newName)
        {
            return _run(new JobExecutor(_service, WebRequestJobCategory.Rename, playerID, newName),
                new WanPlayerRequestJob<SAWebAddPlayerAdapter.SAWebAddPlayerResponse>(_service, playerID, WebRequestJobCategory.Rename,
                    "Renaming...", () => SAWebAddPlayerAdapter.Rename(_service.NetworkID, playerID.ToString(), newName)));
        }

        /// <summary>The channel the service plays on the player; null when it can't be read.</summary>
        public string GetChannelIndex(Guid playerID)
        {
            // Without a network ID the player cannot be looked up, so null is returned instead of
            // NullChannel.
            if (string.IsNullOrEmpty(_service.NetworkID))
                return null;
            var r = SAWebGetPlayerInfo.GetPlayer(_service.NetworkID, playerID.ToString());
            if (r.IsFault || r.ResponseData == null || r.ResponseData.Data == null)
                return null;
            // Null means the answer could not be read, and NullChannel means the player has no
            // channel, so callers can tell the two apart.
            return r.ResponseData.Data.ChannelURL ?? NullChannel;
        }

        public void Close()
        {
            // _running holds both queued and running executors, so both kinds are closed.
            foreach (var job in _running.Keys)
                job.Close();
        }

        Task _run(JobExecutor executor, WebRequestJob job)
        {
            // The handler is attached and the executor registered before it is queued, so Close
            // can reach it and no status report from Do is missed.
            executor.Add(job);
            executor.JobStatusChanged += _executor_JobStatusChanged;
            _running[executor] = 0;

            WanPlayerStatus status;
            // The player is marked busy at 0% as soon as the operation is queued, before its turn
            // comes. An unknown player ID, or Guid.Empty, raises nothing.
            if (executor.PlayerID != Guid.Empty && _players.TryGetValue(executor.PlayerID, out status))
            {
                status.IsProcessing = true;
                status.Description = job.Description;
                status.JobPercentage = 0;
                _raise(PlayerChangeMode.Update, status);
            }

            // Reading and replacing _last happens under one lock, so two callers can never
            // continue the same task and run at once. The chain order is the call order.
            lock (_queueLock)
            {
                // ContinueWith runs even if the previous task faulted or was cancelled, so one
                // failed operation does not stop later ones. The returned task ends when this
                // executor's Do ends. TaskScheduler.Default keeps the work off the caller's
                // synchronization context.
                return _last = _last.ContinueWith(previous =>
                {
                    try
                    {
                        executor.Do();
                    }
                    finally
                    {
                        // The handler is detached and the executor unregistered even when Do
                        // throws.
                        executor.JobStatusChanged -= _executor_JobStatusChanged;
                        byte b;
                        _running.TryRemove(executor, out b);
                    }
                }, TaskScheduler.Default);
            }
        }

        void _executor_JobStatusChanged(object sender, WebRequestJobStatusChangeEventArgs args)
        {
            // Only a successful sub-task result changes the player list. A faulted one updates
            // only the progress shown below.
            var result = args.SubTask != null ? args.SubTask.JobResult : null;
            if (result != null && !result.IsFault)
                _apply(args.SubTask, result.WebRequestResponse);

            WanPlayerStatus status;
            if (args.PlayerID != Guid.Empty && _players.TryGetValue(args.PlayerID, out status))
            {
                status.IsProcessing = !args.IsFinished;
                status.Description = args.Description;
                // For example, 4 sub-tasks with 1 remaining give 100 * 3 / 4 = 75. A total of zero
                // gives 0 instead of dividing by zero.
                status.JobPercentage = args.TotalSubTaskCount == 0 ? 0
                    : 100 * (args.TotalSubTaskCount - args.RemainingSubTaskCount) / args.TotalSubTaskCount;
                _raise(PlayerChangeMode.Update, status);
            }

            // The event is copied to a local first, so an unsubscribe between the check and the
            // call cannot cause a null call.
            var handler = WanPlayerJobStatusChanged;
            if (handler != null)
                handler(this, args);
        }

        void _apply(WebRequestJob job, object response)
        {
            var list = response as SAWebListPlayerAdapter.SAWebListPlayerResponse;
            if (job is GetWanPlayerJob)
            {
                // No list (404) means the network has no players.
                var players = (list != null && list.Data != null) ? list.Data : new SAWebPlayerContent[0];
                foreach (var p in players)
                    _update(p);
                // The fetched list is authoritative, so every known player missing from it is
                // removed. ToList snapshots the keys before removal begins.
                foreach (var id in _players.Keys.Except(players.Select(p => p.PlayerID)).ToList())
                    _remove(id);
                return;
            }

            // Pairing and renaming both answer with an add-player response. In either case the
            // returned player is merged into the list.
            var added = response as SAWebAddPlayerAdapter.SAWebAddPlayerResponse;
            if (added != null && added.Data != null)
            {
                _update(added.Data);
                return;
            }

            // The delete response carries no player, so the job's player ID decides which entry is
            // removed.
            if (response is SAWebDeletePlayerAdapter.SAWebDeletePlayerResponse)
                _remove(job.PlayerID);
        }

        void _update(SAWebPlayerContent p)
        {
            var isNew = false;
            // Add is raised only when this call created the entry. Later results for the same ID
            // raise Update.
            var status = _players.GetOrAdd(p.PlayerID, id =>
            {
                isNew = true;
                return new WanPlayerStatus { PlayerID = id };
            });
            status.PlayerMac = p.PlayerMac;
            status.PlayerName = p.PlayerName;
            // Online state is worked out from the heartbeat when the result arrives. It is not
            // re-evaluated until the next result for this player.
            status.OnlineStatus = _isOnline(p.HeartBeat) ? WanPlayerOnlineState.Online : WanPlayerOnlineState.Offline;
            _raise(isNew ? PlayerChangeMode.Add : PlayerChangeMode.Update, status);
        }

        void _remove(Guid playerID)
        {
            WanPlayerStatus status;
            if (_players.TryRemove(playerID, out status))
                _raise(PlayerChangeMode.Remove, status);
        }

        static bool _isOnline(string heartBeat)
        {
            DateTime t;
            // The heartbeat is read as UTC in the form year-month-day hours:minutes:seconds with
            // six fractional digits. Null, empty or any other form counts as offline.
            if (string.IsNullOrEmpty(heartBeat) || !DateTime.TryParseExact(heartBeat, "yyyy-MM-dd HH:mm:ss.ffffff",
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t))
                return false;
            // The comparison is strict. A heartbeat 9 minutes old is online, while one exactly 10
            // minutes old is offline.
            return DateTime.UtcNow - t < OnlineTimeout;
        }

        void _raise(PlayerChangeMode mode, WanPlayerStatus status)
        {
            var handler = WanPlayerStatusChanged;
            if (handler != null)
                handler(this, new WanPlayerStatusChangeEvent(mode, status));
        }
    }

    /// <summary>One player call (unpair, rename) as a job, its faults sorted like GetWanPlayerJob's.</summary>
    internal class WanPlayerRequestJob<TResponse> : WebRequestJob
    {
        /// <summary>
        /// The call returns the adapter's response for a request that has no body (DBNull).
        /// </summary>
        readonly Func<SAWebServiceAdapter<DBNull, TResponse>.SAWSResponse> _call;

        internal WanPlayerRequestJob(SAWebServiceManager serviceManager, Guid playerID, WebRequestJobCategory category, string description,
            Func<SAWebServiceAdapter<DBNull, TResponse>.SAWSResponse> call)
            : base(serviceManager, playerID)
        {
            JobCategory = category;
            Description = description;
            _call = call;
        }

        public override WebRequestJobResult Do()
        {
            JobStatus = WebRequestJobStatus.Processing;
            // Without a connected and enabled service the call is never made.
            if (_serviceManager == null || !_serviceManager.ServiceStatus.IsConnect || !_serviceManager.ServiceStatus.IsEnabled)
                return CreateJobErrorResponse(WebRequestJobErrorType.ServiceUnavailable, null, new Exception("Service Manager is Unavailable."));
            try
            {
                var response = _call();
                if (!response.IsFault && response.ResponseData != null)
                    return CreateJobSuccessResponse(response.ResponseData);
                // No status code means no HTTP answer arrived. This counts as a network error only
                // when the internet is known to be disconnected.
                if (response.StatusCode == null)
                    return CreateJobErrorResponse(_serviceManager.InternetStatus == NetworkStatus.Disconnected
                        ? WebRequestJobErrorType.NetworkError : WebRequestJobErrorType.Unknown, null, response.Exception);
                // HTTP 402 is read as an expired token and HTTP 504 as a server query timeout. Any
                // other code is Unknown.
                if (response.StatusCode == HttpStatusCode.PaymentRequired)
                    return CreateJobErrorResponse(WebRequestJobErrorType.TokenExpired, null, response.Exception);
                if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                    return CreateJobErrorResponse(WebRequestJobErrorType.ServerQueryTimeout, null, response.Exception);
                return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, response.Exception);
            }
            catch (Exception err)
            {
                // Exceptions from the call become an Unknown result instead of escaping Do.
                return CreateJobErrorResponse(WebRequestJobErrorType.Unknown, null, err);
            }
        }
    }
}
