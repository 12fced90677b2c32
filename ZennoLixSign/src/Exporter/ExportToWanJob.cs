/*
 * Uploads a translated playlist to a remote SignageDrive folder through SAGoogleServiceManager,
 * then points each target player at it. Do builds the upload entity from the script and content
 * files, subscribes to upload status events for the length of the upload, and then either merges
 * the data for WAN players with a channel or switches the other players to WAN mode. Upload
 * faults, Cancel, and removal of the last player all cancel the shared token source, which stops
 * the upload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;
using ZennoLix.Weblib;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.Exporter {

    public class ExportToWanJob : ExportBaseJob {

        /// <summary>
        /// Passed to UploadFile and MergeFile. It is cancelled by an upload fault or when no
        /// players remain, and Do checks it to choose between Cancel and Fail.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        public ExportToWanJob(Playlist source, IEnumerable<Guid> playerIDs, ExportDataProvider dataProvider)
            : base(source, playerIDs, ExportMode.SERVER, dataProvider) {
        }
        
        private void ExportToWanJob_SAWebFileUploadStatusChanged(object sender, SAWebFileUploadStateChangeEventArgs args) {
        
            // Progress events count only while the job is Exporting; fault events are handled in
            // any state.
            if (!args.IsFault) {
                //Progress
                if (JobStatus == ExportJobStatus.Exporting) {
                    if (args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateUIStatus) {
                        // Progress detail is sent as finished/total, for example "3/10".
                        OnJobStatusChange(ExportJobStatus.Exporting, ExportMode.SERVER, args.Description, args.FinishCount+"/"+args.TotalCount, null);
                        return;
                    }
                    if (   args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateSmilInfo
                        || args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateMediaInfo) {

                        // Records the remote file ID and ETag of each uploaded file with the data
                        // provider for this playlist.
                        _dataProvider.Update(_source, args.UploadFileName, args.UploadFileID, args.UploadFileEtag);
                        return;
                    }
                }
            }
            else {
                //Exception / Fault 
                OnJobStatusChange(ExportJobStatus.Fail, ExportMode.SERVER, null, null, args.Error);
                // Cancelling the token stops the upload that is in progress in Do.
                _cancelTokenSource.Cancel();  
                return;
            }
        }

        public override void Do() {
            try {
                // Returns without changing the status when there are no players or the job was
                // already cancelled.
                if (this.ExportPlayers.Count() == 0 || JobStatus == ExportJobStatus.Cancel)
                    return;

                var target = CheckAndGetTranslateData();
                if (target == null) {
                    JobStatus = ExportJobStatus.Fail;   //未處理或正在處理, 處理失敗
                    return;
                }

                TranslateResult transResult = target.Data;
                if (transResult == null) {
                    JobStatus = ExportJobStatus.Fail;   //transResult not found, 處理失敗
                    return;
                }

                JobStatus = ExportJobStatus.Exporting;

                // Example: cache folder A, RootDir R and ContentDir C give the root A/R and
                // content A/R/C under SignageDrive/.
                var remotefoldername = "SignageDrive/" + _source.GetPlaylistCacheFolderName();
                var remoteRootPath = remotefoldername + "/" + transResult.RootDir;
                var remoteContentPath = remoteRootPath + "/" + transResult.ContentDir;

                SAWebUploadFileEntity fileinfo = new SAWebUploadFileEntity(remoteRootPath, remoteContentPath);
                foreach (TransFileInfo item in transResult.ScriptFiles) {
                    // Each file carries its stored FileID and ETag along with its translated name.
                    fileinfo.AddScriptFile(item.SourceFile, new SAWebUploadFileInfo(item.TransedValue, item.FileID, item.ETag));
                }
                foreach (TransFileInfo item in transResult.ContentFiles) {
                    fileinfo.AddMediaFile(item.SourceFile, new SAWebUploadFileInfo(item.TransedValue, item.FileID, item.ETag));
                }

                try {

                    // The handler is attached only for this upload and removed in the finally
                    // block, so this job does not get events from later uploads on the shared
                    // manager.
                    SAGoogleServiceManager.GetInstance().SAWebFileUploadStatusChanged += ExportToWanJob_SAWebFileUploadStatusChanged;
                    SAGoogleServiceManager smgr = SAGoogleServiceManager.GetInstance();

                    //upload file
                    bool res = smgr.UploadFile(fileinfo, _cancelTokenSource);

                    if (res) {
                        PlayerManager pm = PlayerManager.GetInstance();
                        var plist = pm.Players;
                        bool status;
                        PlayerCategory category;
                        
                        // Players with no known category are skipped and are neither merged nor
                        // switched to WAN mode.
                        foreach (var playerID in ExportPlayers) {
                            status = pm.GetPlayerCategory(playerID, out category);

                            // A player with no known category is skipped.
                            if (!status) continue;

                            //Merge xml if wan player only
                            if (category == PlayerCategory.WAN) {
                                // A WAN player with a non-empty channel index gets a merge instead
                                // of being switched to WAN mode.
                                var channel = pm.GetChannelIndex(playerID);

                                if (!string.IsNullOrEmpty(channel)) {
                                    try {
                                        var player = plist.FirstOrDefault(item => item.ID.Equals(playerID));

                                        if (player != null) { 
                                            smgr.MergeFile(fileinfo, playerID, player.Name, _cancelTokenSource);
                                        }
                                    }
                                    catch (Exception) {
                                        //if merge fail, still no effect
                                    }
                                    finally {
                                        // The WAN job is marked complete even if the merge failed
                                        // or the player was not found.
                                        pm.SetWanJobComplete(playerID);
                                    }
                                    continue;
                                }
                            }

                            // Non-WAN players, and WAN players without a channel, are pointed at
                            // index.smil under the uploaded root.
                            pm.SetToWanMode(playerID, "SignageDrive/" + _source.GetPlaylistCacheFolderName() + "/" + transResult.RootDir + "/index.smil", null);
                        }

                        // A cancel requested while players were being processed turns the result
                        // into Cancel.
                        JobStatus = _cancelTokenSource.IsCancellationRequested ? ExportJobStatus.Cancel : ExportJobStatus.Success;
                    }
                    else {
                        // A failed upload returns all remaining players from WAN configuration.
                        PlayerManager.GetInstance().CancelToWan(ExportPlayers);
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                catch (System.AggregateException) {
                    //wait canceltoken执行完毕会跳此错误，不当做错误处理直接返回
                    if (_cancelTokenSource.IsCancellationRequested) {
                        JobStatus = ExportJobStatus.Cancel;
                    }
                    else {
                        PlayerManager.GetInstance().CancelToWan(ExportPlayers);
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                catch (Exception) {
                    //wait canceltoken执行完毕会跳此错误，不当做错误处理直接返回
                    if (_cancelTokenSource.IsCancellationRequested) {
                        JobStatus = ExportJobStatus.Cancel;
                    }
                    else {
                        PlayerManager.GetInstance().CancelToWan(ExportPlayers);
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                finally {
                    SAGoogleServiceManager.GetInstance().SAWebFileUploadStatusChanged -= ExportToWanJob_SAWebFileUploadStatusChanged;
                }
            }
            catch (Exception) {
                // Catches errors raised before the upload starts, such as while the upload entity
                // is built.
                JobStatus = ExportJobStatus.Fail;
            }
        }

        public override void Cancel() {
            IEnumerable<Guid> playerIDs = RemoveAllPlayers();

            // The upload keeps running for any players that remain; it is stopped only once none
            // are left.
            PlayerManager.GetInstance().CancelToWan(playerIDs);

            if (this.ExportPlayers.Count() == 0) {
                _cancelTokenSource.Cancel();
            }
        }

        public override void Dispose() {
            base.Dispose();
            if (_cancelTokenSource != null) {
                // Disposed after base.Dispose, so it must not be used after the job is disposed.
                _cancelTokenSource.Dispose();
            }
        }

        protected override IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs) {
            var succ = base.AddPlayer(playerIDs);

            // Newly added players are configured for WAN right away.
            PlayerManager.GetInstance().ConfigureToWan(succ);

            return succ;
        }

        protected override IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs) {
            var succ = base.RemovePlayer(playerIDs);

            PlayerManager.GetInstance().CancelToWan(succ);

            // Removing the last player cancels the token source, which ends an upload that no one
            // is waiting for.
            if (this.ExportPlayers.Count() == 0) {
                _cancelTokenSource.Cancel();
            }

            return succ;
        }
    }
}
