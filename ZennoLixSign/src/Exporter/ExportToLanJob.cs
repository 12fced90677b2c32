/*
 * Pushes a translated playlist to LAN players and waits until each one finishes or fails. Do takes
 * the translated data, starts an export for every player in _export_to_lan, then polls
 * IsExportComplete until no tracked player is Pending or Executing. _lanPlayerStatus is the shared
 * per-player state: the export pass and the PlayerStatusChanged handler write to it, and
 * IsExportComplete and Do read it. Players added or removed during a run are exported or cancelled
 * right away through the AddPlayer and RemovePlayer overrides.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;
using ZennoLix.Weblib;

namespace ZennoLix.Sign.Exporter {
    public class ExportToLanJob : ExportBaseJob {

        /// <summary>
        /// Per-player LAN job state. Do and IsExportComplete read it while the event handler and
        /// the add and remove overrides update it.
        /// </summary>
        private ConcurrentDictionary<Guid, JobState> _lanPlayerStatus = new ConcurrentDictionary<Guid, JobState>();
        /// <summary>
        /// Set when the status handler is attached, so it is attached at most once and Dispose
        /// detaches it only if it was attached.
        /// </summary>
        private bool _flag_register_player_status;

        public ExportToLanJob(Playlist source, IEnumerable<Guid> playerIDs, ExportDataProvider dataProvider)
            : base(source, playerIDs, ExportMode.Player, dataProvider) {

            // Each player starts locally as None, which both IsExportComplete and Do's success
            // check accept as finished.
            foreach (Guid playerID in playerIDs) {
                _lanPlayerStatus.TryAdd(playerID, JobState.None);
            }

            // The player manager's side of each job is set to Pending, even though the local entry
            // stays None.
            PlayerManager.GetInstance().LanJobReset(playerIDs, JobState.Pending, null);
        }

        public override void Do() {
            try {
                if (this.ExportPlayers.Count() == 0 || JobStatus == ExportJobStatus.Cancel)
                    return;

                var target =  CheckAndGetTranslateData();
                if (target == null) {
                    JobStatus = ExportJobStatus.Fail;   //未處理或正在處理, 處理失敗
                    return;
                }

                JobStatus = ExportJobStatus.Exporting;

                _export_to_lan(ExportPlayers, target.Data);
                // Polls every 100 ms with no time limit, and depends on status events or the
                // refresh in _export_to_lan to move players out of Pending or Executing.
                while (!IsExportComplete) {
                    Thread.Sleep(100);
                }

                // Snapshot of the statuses, so the result does not change if later events arrive.
                var statusDict = _lanPlayerStatus.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                _result = statusDict;

                // An empty player list at this point means every player was removed during the
                // wait, for example by Cancel, so the run counts as cancelled and not as failed.
                if (this.ExportPlayers.Count() == 0) {
                    JobStatus = ExportJobStatus.Cancel;
                }
                else {
                    // Example: statuses Completed, None and Failed give Fail; Completed and None
                    // alone give Success.
                    JobStatus = statusDict.All(kvp => (kvp.Value == JobState.Completed || kvp.Value == JobState.None)) ? ExportJobStatus.Success : ExportJobStatus.Fail;
                }
            }
            catch (Exception) {
                JobStatus = ExportJobStatus.Fail; //匯出失敗
            }
        }

        public override void Cancel() {
            var playerIDs = RemoveAllPlayers();

            // Only players whose job is still Pending or Executing are sent a cancel; finished or
            // failed ones are left alone.
            var list = _lanPlayerStatus.Where(x => playerIDs.Contains(x.Key) &&(
                                                    x.Value == JobState.Pending || 
                                                    x.Value == JobState.Executing))
                                                    .Select(x=>x.Key);

            PlayerManager.GetInstance().LanJobCancel(list);
        }

        public override void Dispose() {
            base.Dispose();

            if (_flag_register_player_status) {
                PlayerManager.GetInstance().PlayerStatusChanged -= ExportToLanJob_PlayerStatusChanged;
            }
        }

        protected override IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs) {
            var succ = base.AddPlayer(playerIDs);

            // Players that joined late are tracked as Pending, so IsExportComplete keeps Do
            // waiting for them.
            foreach (Guid playerID in succ) {
                _lanPlayerStatus.TryAdd(playerID, JobState.Pending);
            }

            PlayerManager.GetInstance().LanJobReset(succ, JobState.Pending, null);

            TranslatedData toExport;
            // Late players are exported at once only while a run is in progress and the provider
            // still holds this playlist's translated data.
            if (JobStatus == ExportJobStatus.Exporting && _dataProvider.Get(_source.GUID, out toExport)) {
                _export_to_lan(succ, toExport.Data);
            }

            return succ;
        }

        protected override IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs) {
            var succ = base.RemovePlayer(playerIDs);
            
            foreach (Guid playerID in succ) {
                JobState state;
                // Removing the entry also hides the player from the status handler and from
                // IsExportComplete; a cancel is sent only if its job was still active.
                if (_lanPlayerStatus.TryRemove(playerID, out state)) {
                    if (state == JobState.Pending || state == JobState.Executing) {
                        PlayerManager.GetInstance().LanJobCancel(playerID);
                    }
                }
            }
            return succ;
        }

        private void _export_to_lan(IEnumerable<Guid> exportPlayers, TranslateResult transResult) {
            if  (exportPlayers.Count() == 0) {
                return;
            }
        
            const int _max_retry_count = 3;
            var errors = new List<Guid>();

            foreach (Guid playerID in exportPlayers) {
                int i = 0;
                while (i < _max_retry_count) {
                    // The attempt counts as Executing when LanJobExport returns true. Each player
                    // gets at most three attempts, with 100 ms between failures.
                    JobState lanState = PlayerManager.GetInstance().LanJobExport(playerID, PlayerManager.GetLanExportFileList(transResult)) ? JobState.Executing : JobState.Failed;

                    if (lanState == JobState.Failed) {
                        ++i;
                        Thread.Sleep(100);
                        continue;
                    }
                
                    _lanPlayerStatus.TryAdd(playerID, lanState);
                    break;
                }

                //處理失敗, 將此player加入錯誤名單
                if (i == _max_retry_count) {
                    errors.Add(playerID);
                }
            }

            if (errors.Count > 0) {
                // Players that could not be started are marked Failed in the manager with the
                // "Export" tag.
                PlayerManager.GetInstance().LanJobReset(errors, JobState.Failed, "Export");
            }

            //註冊PlayerManager的Player Status Changed事件
            if (!_flag_register_player_status && _lanPlayerStatus.Count > 0) {
                _flag_register_player_status = true;
                PlayerManager.GetInstance().PlayerStatusChanged += ExportToLanJob_PlayerStatusChanged;
            }

            PlayerManager pm = PlayerManager.GetInstance();

            if (pm != null) {
                // Copies the keys to a list because the loop writes into the dictionary. Each
                // tracked player's local state is replaced by the manager's current job status;
                // players the manager cannot report keep their old value.
                foreach (Guid playerID in _lanPlayerStatus.Select(x => x.Key).ToList()) {
                    PlayerStatus2 status;

                    if (!pm.GetPlayerStatus(playerID, out status))
                        continue;

                    _lanPlayerStatus[playerID] = status.JobStatus;
                }
            }
        }

        private void ExportToLanJob_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args) {
            // Only job status changes count, and only for players this job still tracks.
            if (args.Mode == PlayerChangeMode.JobStatus) {
                if (_lanPlayerStatus.ContainsKey(args.PlayerID)) {
                    _lanPlayerStatus[args.PlayerID] = args.Status.JobStatus;
                }
            }
        }

        private bool IsExportComplete {
            get {
                // Complete when no entry is Pending or Executing; an empty dictionary counts as
                // complete.
                foreach (JobState status in _lanPlayerStatus.Select(x => x.Value)) {
                    if (status == JobState.Pending || status == JobState.Executing)
                        return false;
                }

                return true;
            }
        }
    }
}
