/*
 * Merges player state from a LAN device manager, a WAN cloud manager and a web service manager
 * into one map keyed by player Guid, and re-raises each change through PlayerStatusChanged. The
 * constructor subscribes to six events from those managers, and Close detaches them before closing
 * the managers. A player's category moves from LAN to Transition when ConfigureToWan is called,
 * then to WAN when a WAN or LAN job completes, and back to LAN on fault, failure, unpair or WAN
 * removal. After a web login, the next WAN job event with an empty player ID runs a one-time
 * reconciliation of player names and playlist content between the LAN and WAN lists. The remaining
 * public methods check their arguments and forward LAN or WAN operations to the matching manager.
 */
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ZennoLix.Sign.Manager
{
    public class PlayerManager
    {
        /// <summary>
        /// Passes through the WAN manager's value unchanged.
        /// </summary>
        public static string NullChannel { get { return WANPlayerManager.NullChannel; } }

        public delegate void PlayerStatusChangeEventHandler(object sender, PlayerStatusChangeEventArgs args);
        /// <summary>
        /// Raised from whichever underlying manager's event fired, so handlers run on that
        /// manager's calling thread; the status passed is the entry looked up in _map.
        /// </summary>
        public event PlayerManager.PlayerStatusChangeEventHandler PlayerStatusChanged;

        /// <summary>
        /// The three managers are singletons fetched once when this instance is created.
        /// </summary>
        private WANPlayerManager _wanPlayerManager = WANPlayerManager.GetInstance();
        private LANPlayerManager _lanPlayerManager = LANPlayerManager.GetInstance();
        private SAWebServiceManager _webSvcManager = SAGoogleServiceManager.GetInstance();
        /// <summary>
        /// One entry per player Guid, holding its LAN status, WAN status, transition progress and
        /// category. Entries are added only by the two status handlers below, and this class never
        /// removes them.
        /// </summary>
        private ConcurrentDictionary<Guid, PlayerStatus2> _map = new ConcurrentDictionary<Guid, PlayerStatus2>();

        /// <summary>
        /// Wires every handler up front; Close detaches the same six, so the two lists must stay in
        /// step.
        /// </summary>
        public PlayerManager()
        {
            _webSvcManager.SAWebFileUploadStatusChanged += _webSvcManager_SAWebFileUploadStatusChanged;
            _webSvcManager.SAWebLoginCompleted += _webSvcManager_SAWebLoginCompleted;

            _wanPlayerManager.WanPlayerStatusChanged += _wanPlayerManager_WanPlayerStatusChanged;
            _wanPlayerManager.WanPlayerJobStatusChanged += _wanPlayerManager_WANPlayerJobStatusChanged;

            _lanPlayerManager.LANPlayerStatusChanged += _lanPlayerManager_LANPlayerStatusChanged;
            _lanPlayerManager.PlayerJobStatusChanged += _lanPlayerManager_PlayerJobStatusChanged;
        }
        static PlayerManager c_Instance;
        /// <summary>
        /// Creates the instance on the first call; later calls return the same one.
        /// </summary>
        public static PlayerManager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new PlayerManager();
            }

            return c_Instance;
        }
        /// <summary>
        /// Returns a snapshot list, so players added later are not in it, though each item is the
        /// map's own status entry.
        /// </summary>
        public ReadOnlyCollection<PlayerStatus2> Players
        {
            get { return _map.Select(x => x.Value).ToList().AsReadOnly(); }
        }
        /// <summary>
        /// Returns false and a default status when the ID has never been reported by either
        /// manager.
        /// </summary>
        public bool GetPlayerStatus(Guid playerID, out PlayerStatus2 status)
        {
            return _map.TryGetValue(playerID, out status);
        }
        /// <summary>
        /// Invokes only when at least one subscriber is attached.
        /// </summary>
        void OnPlayerStatusChange(Guid playerID, PlayerChangeMode mode, PlayerStatus2 status)
        {
            if (PlayerStatusChanged != null)
            {
                PlayerStatusChanged(this, new PlayerStatusChangeEventArgs(playerID, mode, status));
            }
        }
        /// <summary>
        /// Has two roles: with a player ID it tracks that player's cloud job and moves its
        /// category; with an empty ID it serves as the trigger for the post-login reconciliation in
        /// the else branch.
        /// </summary>
        void _wanPlayerManager_WANPlayerJobStatusChanged(object sender, WebRequestJobStatusChangeEventArgs args)
        {
            if (args == null) { return; }

            if (args.PlayerID != Guid.Empty)
            {
                // Percentage stays 0 for job categories other than the three handled below.
                int totalSubTaskCount = 0;
                int completeCount = 0;
                int percentage = 0;

                // Example: TotalSubTaskCount 4 and RemainingSubTaskCount 1 give completeCount 3
                // and percentage 75.
                if (args.Category == WebRequestJobCategory.ConfigWAN)
                {
                    totalSubTaskCount = args.TotalSubTaskCount;
                    completeCount = args.TotalSubTaskCount - args.RemainingSubTaskCount;
                    percentage = (100 * completeCount) / totalSubTaskCount;
                }
                else if (args.Category == WebRequestJobCategory.TrigConfigWAN || args.Category == WebRequestJobCategory.TrigConfigLAN)
                {
                    // The extra subtask in the denominator keeps the figure below 100 once all
                    // cloud subtasks are done, leaving room for the LAN job that completion may
                    // start. Example: total 3 and remaining 0 give 100 * 3 / 4 = 75.
                    totalSubTaskCount = args.TotalSubTaskCount + 1;
                    completeCount = args.TotalSubTaskCount - args.RemainingSubTaskCount;
                    percentage = (100 * completeCount) / totalSubTaskCount;
                }

                // While a job runs, only the progress text and percentage change; the category is
                // left alone.
                if (!args.IsFinished)
                {
                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        playerStatus.TranStatus.Description = args.Description;
                        playerStatus.TranStatus.Percentage = percentage;
                        OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                    }
                    return;
                }//if (!args.IsFinished)

                // A faulted cloud job drops a player in Transition back to LAN; others keep their category.
                if (args.IsFault)
                {
                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        if (playerStatus.Category == PlayerCategory.Transition)
                        {
                            playerStatus.Category = PlayerCategory.LAN;
                        }
                        OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                    }
                    return;
                }

                #region Player Job Process
                // Reached only for a finished, non-faulted job.
                if (args.Category == WebRequestJobCategory.ConfigWAN)
                {
                    bool handled = false;

                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        // LanStatus is checked for null here because players known only through
                        // WAN have no LAN status.
                        if (playerStatus.LanStatus != null && playerStatus.LanStatus.OnlineState == OnlineState.Online)
                        {
                            // For this job the request carries the new name as a string; any other
                            // type yields null and the rename path is skipped.
                            string newName = args.Request as string;
                            if (newName != null && !newName.Equals(playerStatus.LanStatus.Name))
                            {
                                //Use the Lan name to rename the WAN instead of checking player's name after WAN config done.

                                //The atomic unit,'configure to LAN' operation, is not complete.
                                //The player is still in WAN mode, so we can do rename action.
                                //The lan config job is a continued job, so you can't switch lan firmware before wan firmware,
                                //or the wan infomation will be mess.
                                //And this is the reason why we always call rename action before lan config action.
                                //If the user switchs lan firmware before wan firmware, the wan rename job will be ignored and the player's infomation will be messy.
                                
                                handled = true;
                                
                                // The category is not set to WAN on this path; it stays as it is
                                // until the LAN Configure job completes, where the LAN job handler
                                // moves a Transition player to WAN.
                                var settings = new Dictionary<string, string> { { "playername", newName } };
                                LanJobConfigure(args.PlayerID, settings);
                            }
                        }

                        //If this is the last process of set to the player to wan job,
                        //Reset the player category to WAN.
                        if (!handled)
                        {
                            playerStatus.Category = PlayerCategory.WAN;
                            OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                        }
                    }
                }
                //To configure the LAN player file system and playlist setting.(depency on public wan)
                else if (args.Category == WebRequestJobCategory.TrigConfigLAN || args.Category == WebRequestJobCategory.TrigConfigWAN)
                {
                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        playerStatus.TranStatus.Description = args.Description;
                        playerStatus.TranStatus.Percentage = percentage;

                        //replace by lan firmware and lan configure.
                        if (playerStatus.LanStatus.OnlineState == OnlineState.Online)
                        {
                            LanJobConfigureToWan(args.PlayerID);
                        }

                        OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                    }
                }
                else if (args.Category == WebRequestJobCategory.Unpair)
                {
                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        playerStatus.Category = PlayerCategory.LAN;
                        OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                    }
                }
                #endregion
            }
            else
            {
                //refresh player
                if (_needSyncPlayerName)
                {
                    // Both lists are read once here and captured by the background tasks started
                    // below.
                    var wanPlayers = _wanPlayerManager.PlayerStatus;
                    var lanPlayers = _lanPlayerManager.PlayerStatus;

                    // The LAN and WAN entries of one device are matched by LAN Uuid against WAN
                    // PlayerID.
                    foreach (var wanPlayer in wanPlayers)
                    {
                        var existLanPlayer = lanPlayers.FirstOrDefault(item => item.Uuid.Equals(wanPlayer.PlayerID));
                        if (existLanPlayer != null)
                        {
                            //it's the same player device both in LAN and WAN.
                            //So we don't have to re-config to the LAN mode
                            if (existLanPlayer.OnlineState == OnlineState.Online)
                            {
                                // When both sides know the device and it is online on LAN, a
                                // non-empty LAN name that differs from the WAN name wins and is
                                // pushed to WAN.
                                if (!string.IsNullOrEmpty(existLanPlayer.Name) && !existLanPlayer.Name.Equals(wanPlayer.PlayerName))
                                {
                                    RenameWanPlayer(wanPlayer.PlayerID, existLanPlayer.Name);
                                }
                            }
                        }
                    }

                    //Reset the lan mode player(LAN firmware and configure).
                    foreach (var playlist in PlaylistManager.GetInstance().Playlists)
                    {
                        // Playlists with no assigned players are skipped.
                        if (playlist.PlayersID.Count() > 0)
                        {
                            //If the user set the LAN player to the WAN before sync the date to LAN,
                            //The LAN folder on SA server is not exist and the player will keep playing the inner content;
                            //for it never go to the result from SMIL script.
                            //
                            //So we should check the LAN content folder whether exist and set to WAN or re-content to LAN then set to WAN.
                            
                            string channelNameToCompare = playlist.GetPlaylistCacheFolderName();
                            // Copied into locals so the background task works with these values.
                            Guid playlistID = playlist.GUID;
                            var playersInPlaylist = playlist.PlayersID;

                            // One task per playlist; it is not awaited, so the handler returns and
                            // clears the flag before these tasks finish.
                            Task.Factory.StartNew(() =>
                                {
                                    // Collects, for each player needing a switch, its ID and LAN
                                    // name; existsContent records whether any player's cloud
                                    // channel already holds this playlist.
                                    var itemsSyncWan = new Dictionary<Guid, string>();
                                    var existsContent = false;

                                    // Only players present in both the WAN and LAN snapshots are
                                    // considered.
                                    foreach (var playerID in playersInPlaylist)
                                    {
                                        var wanPlayer = wanPlayers.FirstOrDefault(item => item.PlayerID.Equals(playerID));
                                        if (wanPlayer != null)
                                        {
                                            var lanPlayer = lanPlayers.FirstOrDefault(item => item.Uuid.Equals(playerID));
                                            if (lanPlayer != null)
                                            {
                                                var channelIndex = GetChannelIndex(playerID);
                                                // Three outcomes: no channel index means nothing on
                                                // the server, an index containing the folder name
                                                // means the playlist is already there, and any other
                                                // index means the server copy is outdated.
                                                if (string.IsNullOrEmpty(channelIndex))
                                                {
                                                    //Missing resources on cloud server.
                                                    itemsSyncWan.Add(playerID, lanPlayer.Name);
                                                }
                                                else if (channelIndex.IndexOf(channelNameToCompare) > 0)
                                                {
                                                    //The playlist has been synced!
                                                    existsContent = true;
                                                }
                                                else
                                                {
                                                    //Outdated the resources on cloud server.
                                                    itemsSyncWan.Add(playerID, lanPlayer.Name);
                                                }
                                            }
                                        }
                                    }

                                    // When the content already exists on the server, the other
                                    // players are switched straight to WAN. Example: folder "abc"
                                    // gives the path "SignageDrive/abc/SMIL/index.smil" and the
                                    // LAN name is sent as the player name.
                                    if (existsContent)
                                    {
                                        foreach (var k in itemsSyncWan)
                                        {
                                            SetToWanMode(k.Key, "SignageDrive/" + channelNameToCompare + "/SMIL/index.smil", k.Value);
                                        }
                                    }
                                    else if (itemsSyncWan.Count > 0)
                                    {
                                        // Otherwise each collected player gets a LAN
                                        // configure-to-WAN job and the playlist is synchronized to
                                        // the server for just those players.
                                        foreach (var k in itemsSyncWan)
                                        {
                                            LanJobConfigureToWan(k.Key);
                                        }
                                        //Reset it will re-generate the smil script.
                                        var syncParams = new SyncronizeCommandParams(playlistID, itemsSyncWan.Keys.ToList());

                                        ContentSynchronizer.GetInstance().SynchronizeToServer(playlist, syncParams.Players, null);
                                    }
                                }
                            );
                        }//PlayersID.Count() > 0
                    }//playlists
                    // Cleared after the tasks are started, so a later empty-ID event in the same
                    // session does not repeat the reconciliation.
                    _needSyncPlayerName = false;
                }//Need sync name
            }
        }
        /// <summary>
        /// The SetWAN and Configure branches behave the same way. Completed moves a Transition
        /// player to WAN; Failed or Canceled unpairs a Transition player from the cloud and returns
        /// it to LAN. Other players only get an Update event, and any other job state raises
        /// nothing.
        /// </summary>
        void _lanPlayerManager_PlayerJobStatusChanged(object sender, LANPlayerJobStatusEventArgs args)
        {
            if (args.PlayerID != Guid.Empty)
            {
                //To configure the WAN player.
                if (args.Type == JobType.SetWAN)
                {
                    if (args.Status == JobState.Completed)
                    {
                        PlayerStatus2 playerStatus;
                        if (_map.TryGetValue(args.PlayerID, out playerStatus))
                        {
                            if (playerStatus.Category == PlayerCategory.Transition)
                            {
                                playerStatus.Category = PlayerCategory.WAN;
                            }

                            OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                        }
                    }
                    else if (args.Status == JobState.Failed || args.Status == JobState.Canceled)
                    {
                        //if fails, Player will switch to WAN firmware automatically.
                        //So we have to unpair player.

                        PlayerStatus2 playerStatus;
                        if (_map.TryGetValue(args.PlayerID, out playerStatus))
                        {
                            if (playerStatus.Category == PlayerCategory.Transition)
                            {
                                // The unpair call is not awaited; the category is set to LAN
                                // straight away without waiting for its result.
                                _wanPlayerManager.UnpairAsync(args.PlayerID);
                                playerStatus.Category = PlayerCategory.LAN;
                            }

                            OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                        }
                    }
                }
                else if (args.Type == JobType.Configure)
                {
                    if (args.Status == JobState.Completed)
                    {
                        PlayerStatus2 playerStatus;
                        if (_map.TryGetValue(args.PlayerID, out playerStatus))
                        {
                            if (playerStatus.Category == PlayerCategory.Transition)
                            {
                                playerStatus.Category = PlayerCategory.WAN;
                            }
                            OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                        }
                    }
                    else if (args.Status == JobState.Failed || args.Status == JobState.Canceled)
                    {
                        PlayerStatus2 playerStatus;
                        if (_map.TryGetValue(args.PlayerID, out playerStatus))
                        {
                            if (playerStatus.Category == PlayerCategory.Transition)
                            {
                                _wanPlayerManager.UnpairAsync(args.PlayerID);
                                playerStatus.Category = PlayerCategory.LAN;
                            }

                            OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only Add mode can create an entry; every other mode just updates an existing one. The
        /// event is always re-raised with Update mode, even for Add and Remove.
        /// </summary>
        void _wanPlayerManager_WanPlayerStatusChanged(object sender, WanPlayerStatusChangeEvent args)
        {
            PlayerStatus2 playerStatus;

            if (args.Mode == PlayerChangeMode.Add)
            {
                _map.AddOrUpdate(args.Status.PlayerID
                    , new PlayerStatus2(args.Status.PlayerID)
                    {
                        WanStatus = args.Status,
                        Category = PlayerCategory.WAN
                    },
                    (key, oldValue) =>
                    {
                        // On merge a LAN player becomes WAN, while a Transition player keeps
                        // Transition so the job handlers decide when the switch is finished.
                        oldValue.WanStatus = args.Status;
                        if (oldValue.Category == PlayerCategory.LAN)
                        {
                            oldValue.Category = PlayerCategory.WAN;
                        }
                        return oldValue;
                    });
            }

            if (_map.TryGetValue(args.Status.PlayerID, out playerStatus))
            {
                // Remove keeps the entry and its WanStatus object and only sets the category back
                // to LAN.
                if (args.Mode == PlayerChangeMode.Remove)
                {
                    playerStatus.Category = PlayerCategory.LAN;
                }
                OnPlayerStatusChange(args.Status.PlayerID, PlayerChangeMode.Update, playerStatus);
            }
        }
        void _lanPlayerManager_LANPlayerStatusChanged(object sender, LANPlayerStatusChangeEventArgs args)
        {
            // Every LAN event creates or updates an entry. New entries start as LAN, existing ones
            // keep their category, and args.Mode is forwarded as it came, unlike in the WAN
            // handler.
            PlayerStatus2 status = _map.AddOrUpdate(
                 args.PlayerID,
                 new PlayerStatus2(args.PlayerID) { LanStatus = args.Status, Category = PlayerCategory.LAN },
                 (key, oldValue) =>
                 {
                     oldValue.LanStatus = args.Status;
                     return oldValue;
                 });

            OnPlayerStatusChange(args.PlayerID, args.Mode, status);
        }

        void _webSvcManager_SAWebFileUploadStatusChanged(object sender, SAWebFileUploadStateChangeEventArgs args)
        {
            // Only player-status updates with a player ID change progress. Example: FinishCount 3
            // and TotalCount 8 give 300 / 8 = 37 through integer division.
            if (args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdatePlayerStatus)
            {
                if (args.PlayerID != Guid.Empty)
                {
                    PlayerStatus2 playerStatus;
                    if (_map.TryGetValue(args.PlayerID, out playerStatus))
                    {
                        playerStatus.TranStatus.Description = args.Description;
                        playerStatus.TranStatus.Percentage = (100 * args.FinishCount) / args.TotalCount;
                        OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Set on login and consumed by the empty-ID branch of the WAN job handler.
        /// </summary>
        bool _needSyncPlayerName = false;
        void _webSvcManager_SAWebLoginCompleted(object sender, EventArgs args)
        {
            // The WAN list refresh is started without waiting for it; the flag is set just after.
            _wanPlayerManager.GetPlayersAsync();
            _needSyncPlayerName = true;
        }

        /// <summary>
        /// Only the LAN manager is started here; the WAN list is first requested after a web login.
        /// </summary>
        public void Startup()
        {
            if (_lanPlayerManager != null)
            {
                _lanPlayerManager.Startup();
            }
        }
        public void Close()
        {
            // Handlers are detached before the managers are closed, so events raised while the
            // managers shut down do not reach this class.
            _webSvcManager.SAWebFileUploadStatusChanged -= _webSvcManager_SAWebFileUploadStatusChanged;
            _webSvcManager.SAWebLoginCompleted -= _webSvcManager_SAWebLoginCompleted;

            _wanPlayerManager.WanPlayerStatusChanged -= _wanPlayerManager_WanPlayerStatusChanged;
            _wanPlayerManager.WanPlayerJobStatusChanged -= _wanPlayerManager_WANPlayerJobStatusChanged;

            _lanPlayerManager.LANPlayerStatusChanged -= _lanPlayerManager_LANPlayerStatusChanged;
            _lanPlayerManager.PlayerJobStatusChanged -= _lanPlayerManager_PlayerJobStatusChanged;

            _webSvcManager.Close();
            _lanPlayerManager.Close();
            _wanPlayerManager.Close();
        }
        public void Configuration()
        {
            _init_lan_device_configuration();
        }
        #region Startup
        /// <summary>
        /// Each configured player profile is registered with version bounds of 0.0. The model
        /// filter is the bitwise OR of all profile types, so two profiles of types A and B give A |
        /// B, and no profiles leave None.
        /// </summary>
        void _init_lan_device_configuration()
        {
            DeviceType modelFilter = DeviceType.None;
            foreach (var profile in Settings.GetInstance().PlayerProfiles)
            {
                _lanPlayerManager.AddPlayerProfile(
                     profile.InternalType,
                     profile.FamilyUuid,
                     profile.FamilyUuidPrefixByteCount,
                     new List<string>(profile.CompatibleModels),
                     DeviceVersion.Parse("0.0"),
                     DeviceVersion.Parse("0.0"));
                modelFilter |= profile.InternalType;
            }
            _lanPlayerManager.SetModelFilter(modelFilter);

            // Maps the local sync SMIL file in the internal content directory to a device file of
            // the same name.
            Dictionary<string, DeviceFile> devFiles = new Dictionary<string, DeviceFile>();
            devFiles.Add(Path.Combine(Settings.GetInstance().InternalContentDir, "__sync.smil"),
                new DeviceFile("", "__sync.smil", FileType.None));

            // This syncing content is registered only for the EchoP1 hardware family.
            _lanPlayerManager.AddPlayerSyncingContent(DeviceHardwareFamily.EchoP1, devFiles);
            // Player lists are written to files named players and ManualAddPlayers in the data
            // directory.
            _lanPlayerManager.SetPlaylistPlayerInfoToFile(Path.Combine(Settings.GetInstance().DataDir, "players"));
            _lanPlayerManager.SetManualAddPlayerInfoToFile(Path.Combine(Settings.GetInstance().DataDir, "ManualAddPlayers"));
        }
        #endregion

        #region LAN Player Operation
        /// <summary>
        /// Returns null instead of a task when no LAN manager is held, so callers must check the
        /// result before awaiting it.
        /// </summary>
        public Task RefreshPlayer()
        {
            if (this._lanPlayerManager == null)
                return null;

            return this._lanPlayerManager.RefreshPlayer();
        }
        public void LanJobCancel(Guid playerID)
        {
            // An empty Guid is rejected with ArgumentNullException, as in the other single-player
            // operations below.
            if (playerID == Guid.Empty) { throw new ArgumentNullException("playerID"); }
            _lanPlayerManager.CancelJob(playerID);
        }
        public void LanJobCancel(IEnumerable<Guid> canceledPlayerIDs)
        {
            // An empty sequence is skipped; Count enumerates the sequence once before it is handed
            // on.
            if (canceledPlayerIDs.Count() > 0)
            {
                _lanPlayerManager.CancelJob(canceledPlayerIDs);
            }
        }
        /// <summary>
        /// The result comes from the LAN manager's job creation.
        /// </summary>
        public bool LanJobConfigure(Guid playerID, Dictionary<string, string> settings)
        {
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");
            if (settings == null) throw new ArgumentNullException("settings");

            return _lanPlayerManager.NewJobConfigure(playerID, settings);
        }
        public bool LanJobExport(Guid playerID, Dictionary<string, DeviceFile> transFiles)
        {
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");
            if (transFiles == null) throw new ArgumentNullException("transFiles");

            return _lanPlayerManager.NewJobExport(playerID, transFiles);
        }
        /// <summary>
        /// An empty set of IDs returns without calling the LAN manager.
        /// </summary>
        public void LanJobReset(IEnumerable<Guid> playerIDs, JobState state = JobState.None, string jobMessage = null)
        {
            if (playerIDs.Count() == 0) { return; }

            _lanPlayerManager.JobReset(playerIDs, state, jobMessage);
        }
        public bool LanJobUpgrade(Guid playerID, string firmware)
        {
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");
            if (string.IsNullOrEmpty(firmware)) throw new ArgumentNullException("firmware");

            return _lanPlayerManager.NewJobUpgrade(playerID, firmware);
        }
        /// <summary>
        /// Also called by the WAN job handlers to finish a switch for players that are online on
        /// LAN.
        /// </summary>
        public bool LanJobConfigureToWan(Guid playerID)
        {
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");

            return _lanPlayerManager.NewJobConfigureWanMode(playerID);
        }
        public void RemoveLanPlayer(Guid playerID)
        {
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");

            _lanPlayerManager.RemovePlayer(playerID);
        }
        #region Manual add player
        public Task<LANPlayerManualAddResult> AddLanPlayerAsync(
            string ip, int port, LANPlayerManager.PlayerCountExceedWarningHandler playerCountExceedHandler)
        {
            // Only the IP is checked here; the port and the handler are passed on as given.
            if (string.IsNullOrEmpty(ip))
                throw new ArgumentNullException("ip");

            return _lanPlayerManager.AddPlayerAsync(ip, port, playerCountExceedHandler);
        }
        public bool AddLanPlayer(Guid id)
        {
            // Returns false for an empty ID instead of throwing, unlike the other LAN operations.
            if (Guid.Empty == id)
                return false;

            return _lanPlayerManager.AddPlayer(id);
        }
        #endregion
		public bool SetLanPlayerPassword(Guid playerID, string password, PlayerActionMode mode = PlayerActionMode.None, object parameter = null)
        {
            // The password is not checked here; mode and parameter are passed to the LAN manager.
            if (playerID == Guid.Empty) throw new ArgumentNullException("playerID");
            return _lanPlayerManager.SetPlayerPassword(playerID, password, mode, parameter);
        }
        /// <summary>
        /// Content files go under "/" plus ContentDir and script files go to "/". For example,
        /// ContentDir "media" gives "/media". Dictionary.Add throws when two entries share a
        /// SourceFile.
        /// </summary>
        public static Dictionary<string, DeviceFile> GetLanExportFileList(TranslateResult exportInfo)
        {
            Dictionary<string, DeviceFile> files = new Dictionary<string, DeviceFile>();
            foreach (var info in exportInfo.ContentFiles)
            {
                files.Add(info.SourceFile, new DeviceFile("/" + exportInfo.ContentDir, info.TransedValue, FileType.None));
            }

            foreach (var info in exportInfo.ScriptFiles)
            {
                files.Add(info.SourceFile, new DeviceFile("/", info.TransedValue, FileType.None));
            }
            return files;
        }
        #endregion

        #region WAN Player Operation
        /// <summary>
        /// Changes only the local category back to LAN and raises Update; no LAN or WAN job is
        /// cancelled here. Unknown IDs are skipped.
        /// </summary>
        public void CancelToWan(IEnumerable<Guid> playerIDs)
        {
            foreach (var playerID in playerIDs)
            {
                PlayerStatus2 playerStatus;
                if (_map.TryGetValue(playerID, out playerStatus))
                {
                    playerStatus.Category = PlayerCategory.LAN;
                    OnPlayerStatusChange(playerID, PlayerChangeMode.Update, playerStatus);
                }
            }
        }
        /// <summary>
        /// Marks known players as Transition with a waiting text; no job is started here, so
        /// callers start the WAN and LAN jobs separately.
        /// </summary>
        public void ConfigureToWan(IEnumerable<Guid> playerIDs)
        {
            foreach (var playerID in playerIDs)
            {
                PlayerStatus2 playerStatus;
                if (_map.TryGetValue(playerID, out playerStatus))
                {
                    playerStatus.Category = PlayerCategory.Transition;
                    playerStatus.TranStatus.Description = "Waiting...";//language: waiting
                    OnPlayerStatusChange(playerID, PlayerChangeMode.Update, playerStatus);
                }
            }
        }
        public void RenameWanPlayer(Guid playerID, string newName)
        {
            if (playerID == Guid.Empty) { throw new ArgumentNullException("playerID"); }
            if (string.IsNullOrEmpty(newName)) { throw new ArgumentNullException("newName"); }

            // The rename request is started and not awaited.
            _wanPlayerManager.RenameAsync(playerID, newName);
        }
        /// <summary>
        /// Sends playerName when it is given, else the name from the map entry. An ID not in the
        /// map sends nothing.
        /// </summary>
        public void SetToWanMode(Guid playerID, string subPathToContent, string playerName = null)
        {
            if (playerID == Guid.Empty) { throw new ArgumentNullException("playerID"); }
            if (string.IsNullOrEmpty(subPathToContent)) { throw new ArgumentNullException("subPathToContent"); }

            PlayerStatus2 lanStatus;
            if (_map.TryGetValue(playerID, out lanStatus))
            {
                _wanPlayerManager.SetToWANAsync(playerID, subPathToContent, playerName ?? lanStatus.Name);
            }
        }
        /// <summary>
        /// Always sends the name from the map entry. An empty ID list returns before
        /// subPathToContent is checked.
        /// </summary>
        public void SetToWanMode(IEnumerable<Guid> playerIDs, string subPathToContent)
        {
            if (playerIDs.Count() == 0) { return; }
            if (string.IsNullOrEmpty(subPathToContent)) { throw new ArgumentNullException("subPathToContent"); }

            foreach (var playerID in playerIDs)
            {
                PlayerStatus2 lanStatus;
                if (_map.TryGetValue(playerID, out lanStatus))
                {
                    _wanPlayerManager.SetToWANAsync(playerID, subPathToContent, lanStatus.Name);
                }
            }
        }
        public void Unpair(Guid playerID)
        {
            if (playerID == Guid.Empty) { throw new ArgumentNullException("playerID"); }

            // Fire-and-forget; the outcome arrives later as a WAN job event with the Unpair
            // category.
            _wanPlayerManager.UnpairAsync(playerID);
        }
        public void Pair(string pairingCode)
        {
            if (string.IsNullOrEmpty(pairingCode)) { throw new ArgumentNullException("pairingCode"); }

            _wanPlayerManager.PairAsync(pairingCode);
        }
        /// <summary>
        /// The reconciliation above treats a null or empty result as no resources for this player
        /// on the server.
        /// </summary>
        public string GetChannelIndex(Guid playerID)
        {
            return _wanPlayerManager.GetChannelIndex(playerID);
        }
        /// <summary>
        /// Sets WAN whatever the previous category was.
        /// </summary>
        public void SetWanJobComplete(Guid playerID)
        {
            PlayerStatus2 playerStatus;
            if (_map.TryGetValue(playerID, out playerStatus))
            {
                playerStatus.Category = PlayerCategory.WAN;
                OnPlayerStatusChange(playerID, PlayerChangeMode.Update, playerStatus);
            }
        }
        /// <summary>
        /// A player in Transition reports its LastCategory instead. An unknown ID yields Unknown
        /// and false.
        /// </summary>
        public bool GetPlayerCategory(Guid playerID, out PlayerCategory category)
        {
            category = PlayerCategory.Unknown;

            PlayerStatus2 playerStatus;
            if (_map.TryGetValue(playerID, out playerStatus))
            {
                category = (playerStatus.Category == PlayerCategory.Transition) ? playerStatus.LastCategory : playerStatus.Category;
                return true;
            }

            return false;
        }
        #endregion
    }

    /// <summary>
    /// Content is left null by the two-argument constructor and can be set after construction.
    /// </summary>
    public class PlaylistChangedEventArgs : EventArgs
    {
        public enum PlaylistChangedMode
        {
            Add,
            Remove,
            Update,
            ContentChanged
        }

        public PlaylistChangedEventArgs(Guid id, PlaylistChangedMode mode)
        {
            PlaylistID = id;
            Mode = mode;
        }
        public PlaylistChangedEventArgs(Guid id, PlaylistChangedMode mode, object content)
        {
            PlaylistID = id;
            Mode = mode;
            Content = content;
        }
        public Guid PlaylistID { get; private set; }
        public PlaylistChangedMode Mode { get; private set; }
        public object Content { get; set; }
    }
    /// <summary>
    /// Pairs an update kind with an untyped payload; unlike the class above, it does not derive
    /// from EventArgs.
    /// </summary>
    public class PlaylistChangedUpdateTypeArgs
    {
        public enum UpdateMode
        {
            Rename,
            PlayerAdd,
            PlayerRemove
        }

        public UpdateMode UpdateType { get; private set; }
        public PlaylistChangedUpdateTypeArgs(UpdateMode mode, object content)
        {
            UpdateType = mode;
            Content = content;
        }
        public Object Content { get; set; }
    }
}
