/*
 * Wraps a signage cloud service for a host app: it tracks Internet availability and an
 * enable/connect status for the service, registers a network and drive for an account, and uploads
 * playlists made of script and media files to a cloud drive. The constructor reads the current
 * network state and subscribes to system network-availability changes, which feed InternetStatus
 * and, through SetStatus, the status object shared with subclasses; Close detaches that
 * subscription. Registration sets NetworkID and DriveID, which every later upload, merge and
 * authorization call reads. Upload progress, errors and the new file IDs and ETags reach the host
 * only through SAWebFileUploadStatusChanged, while the upload methods return just true or false.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SignApp.Logger;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
#endregion

namespace ZennoLix.Weblib
{
    /// <summary>
    /// 多螢幕看板網路伺服器管理物件
    /// </summary>
    public abstract class SAWebServiceManager
    {
        #region Public Events
        /// <summary>
        /// 網路狀態變更事件宣告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void NetworkStatusChangeEventHandler(object sender, NetworkStatus e);

        /// <summary>
        /// Web登入完成事件宣告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void SAWebLoginCompleteEventHandler(object sender, EventArgs args);

        /// <summary>
        /// 網路伺服器狀態改變事件宣告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void SAWebFileUploadStateChangeEventHandler(object sender, SAWebFileUploadStateChangeEventArgs args);

        /// <summary>
        /// Web查詢完成事件宣告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public delegate void SAWebQueryCompleteEventHandler(object sender, SAWebQueryCompleteEventArgs args);

        /// <summary>
        /// 服務狀態改變事件宣告
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SAServiceStatusChangedEventHandler(object sender, SAServiceStatusChangedEventArgs args);

        /// <summary>
        /// Web登入完成事件
        /// </summary>
        public event SAWebLoginCompleteEventHandler SAWebLoginCompleted;

        /// <summary>
        /// 網路伺服器狀態改變事件
        /// </summary>
        public event SAWebFileUploadStateChangeEventHandler SAWebFileUploadStatusChanged;

        /// <summary>
        /// Web查詢完成事件
        /// </summary>
        public event SAWebQueryCompleteEventHandler SAWebQueryCompleted;

        /// <summary>
        /// 服務連線狀態改變事件
        /// </summary>
        public event SAServiceStatusChangedEventHandler SAServiceStatusChanged;

        /// <summary>
        /// Network status change event
        /// </summary>
        public event NetworkStatusChangeEventHandler NetworkStatusChanged;
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Left to subclasses to switch the service on and report success; the protected
        /// SetServiceEnabled and SetServiceDisable helpers below update ServiceStatus and raise
        /// SAServiceStatusChanged when a flag really changes.
        /// </summary>
        public abstract bool Enable();

        public abstract bool Disable();

        /// <summary>
        /// Called by the network-availability handler right after the network returns and
        /// SetServiceConnected has run. It therefore runs on the thread that raised the system
        /// event, not on the host's thread.
        /// </summary>
        internal abstract void UpdateLoginStatus();
        #endregion

        #region Public Properties

        /// <summary>
        /// Created once in the constructor and updated field by field in SetStatus. Its ErrorType
        /// and ErrorMessage are overwritten on every SetStatus call, even when neither the enabled
        /// nor the connected flag changes.
        /// </summary>
        private WebServiceStatus _serviceStatus;
        /// <summary>
        /// Internal setters mean only code in this assembly can change these three values; the
        /// constructor starts all of them as empty strings rather than null.
        /// </summary>
        public string Account { get; internal set; }
        /// <summary>
        /// Set by RegisterNetworkAsync from the add-network response; IsAccountExist,
        /// IsAccountAuthorizedAsync and the MergeFile player calls all read it, and IsAccountExist
        /// returns false without a request while it is empty.
        /// </summary>
        public string NetworkID { get; internal set; }
        /// <summary>
        /// Set either by IsAccountExist when the account already has a drive or by
        /// RegisterNetworkAsync when a drive is created; every drive path, media URL and folder
        /// request built here starts from it.
        /// </summary>
        public string DriveID { get; internal set; }

        /// <summary>
        /// Backing field for InternetStatus; assignments go through the private setter so
        /// NetworkStatusChanged is raised consistently.
        /// </summary>
        private NetworkStatus _networkStatus;
        /// <summary>
        /// Web server status
        /// </summary>
        public WebServiceStatus ServiceStatus
        {
            get { return _serviceStatus; }
        }

        /// <summary>
        /// Check Internet connection
        /// </summary>
        public NetworkStatus InternetStatus
        {
            get { return _networkStatus; }
            private set
            {
                // The early return means NetworkStatusChanged fires only on a real transition; two
                // "available" system events in a row raise it once.
                if (_networkStatus == value) return;
                // The field is written before the event is raised, so a handler that reads
                // InternetStatus already sees the new value. Handlers run synchronously on the
                // thread that set the property.
                _networkStatus = value;
                if (NetworkStatusChanged != null)
                    NetworkStatusChanged(this, _networkStatus);
            }
        }
        #endregion

        #region Event Handler Methods
        // Web登入完成
        protected virtual void OnLoginCompleted()
        {
            // Protected virtual hook for subclasses to signal that a login finished; with no
            // handler attached nothing is raised. It passes a fresh, empty EventArgs.
            if (SAWebLoginCompleted != null)
                SAWebLoginCompleted(this, new EventArgs());
        }

        // Web查詢完成
        protected virtual void OnSAWebQueryCompleted(SAWebQueryCompleteEventArgs args)
        {
            // Copies the delegate into a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            SAWebQueryCompleteEventHandler handler = SAWebQueryCompleted;
            if (handler != null)
                handler(this, args);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// 初始化網路伺服器通訊物件
        /// </summary>
        public SAWebServiceManager()
        {
            // Starting these as empty strings keeps string concatenation in the path builders free
            // of null, and the IsNullOrEmpty guards treat "not yet registered" the same as empty.
            Account = string.Empty;
            NetworkID = string.Empty;
            DriveID = string.Empty;
            // The status object exists before the network probe and subscription below, so
            // SetStatus can never see a null field.
            _serviceStatus = new WebServiceStatus();

            // Seeds InternetStatus from a one-off availability probe. No outside handler can be
            // attached while the constructor runs, so any NetworkStatusChanged raised by this
            // assignment reaches no one.
            InternetStatus = SAWebHelper.IsNetworkAvailable() ?
                NetworkStatus.Connected : NetworkStatus.Disconnected;

            // Subscribes to a static system event. The event keeps a reference to this instance
            // until Close unsubscribes, and the handler runs on a thread chosen by the system.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Initialize the log file, path given by host app
        /// </summary>
        /// <param name="logDir"></param>
        public void InitLog(string logDir)
        {
            // Creates the log directory when missing; Directory.CreateDirectory also creates any
            // missing parent folders along the path.
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // Rolling settings: keep 10 files of at most 10 * 1048576 bytes (10 MiB) each, so the
            // log folder grows to about 100 MiB at most.
            SignStaticLogger.SetParameter(10, 10 * 1048576); // Keep10 file , and  per file = 10 m
            // Logs go to WebSvc.log inside logDir at Trace level with size-based rolling; every
            // method in this class logs through the same static logger, so InitLog has to run
            // first for their lines to be written there.
            SignStaticLogger.Initialize(Path.Combine(logDir, "WebSvc.log"), SignLogLevel.Trace, SignLogType.LogFileSizeRolling, true, true);
            
            // Marks in the log that logging was set up.
            SignStaticLogger.LogInfo("Init");

        }

        #endregion

        /// <summary>
        /// Internet status check
        /// </summary>
        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Mirrors the system flag into InternetStatus first, so NetworkStatusChanged
            // subscribers hear about the change before the service status is touched.
            InternetStatus = e.IsAvailable ? NetworkStatus.Connected : NetworkStatus.Disconnected;
            
            // Check the service connection
            if (e.IsAvailable)
            {
                // SetServiceConnected flips IsConnect only when the service is enabled, and
                // UpdateLoginStatus runs whatever its result.
                SetServiceConnected();
                UpdateLoginStatus();
            }
            else
            {
                // Losing the network marks the service disconnected with NetworkError but leaves
                // IsEnabled unchanged, so a later return of the network can mark it connected
                // again without re-enabling.
                SetNetworkErrorStatus();
            }
        }

        /// <summary>
        /// Support for Dispose called by host app
        /// </summary>
        public virtual void Close()
        {
            // Removing the handler from the static system event releases this instance from it; an
            // override that does not call base.Close() leaves the handler attached.
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }


        protected void SetNetworkErrorStatus()
        {
            // Passes null for isEnabled so only the connected flag drops to false; the fixed text
            // ends up in the status object's ErrorMessage.
            SetStatus(null, false, WebServiceErrorType.NetworkError, "Network is disconnected.");
        }

        protected void SetServerErrorStatus(string errorReason = null)
        {
            // Without a reason a default token-refresh message is stored; e.g.
            // SetServerErrorStatus() stores ServerError with that default text, while
            // SetServerErrorStatus("timeout") stores ServerError with "timeout".
            SetStatus(null, false, WebServiceErrorType.ServerError, errorReason == null ? "Could not retrieve new access token from the server." : errorReason);
        }

        /// <summary>
        /// Set the status to service activated
        /// </summary>
        /// <param name="isConnected"> Only update the status when user logged in </param>
        protected void SetServiceEnabled(bool? isConnected = null)
        {
            // Sets isEnabled to true; a null isConnected leaves the connection flag as it was, so
            // enabling alone does not mark the user as logged in. Error type and message are reset
            // to None and null.
            SetStatus(true, isConnected, WebServiceErrorType.None);
        }

        /// <summary>
        /// Set the status to service deactivated
        /// </summary>
        protected void SetServiceDisable()
        {
            // Turns both flags off in one SetStatus call, so listeners get at most one
            // SAServiceStatusChanged event for the pair.
            SetStatus(false, false, WebServiceErrorType.None);
        }

        /// <summary>
        /// Update the connection status
        /// </summary>
        protected bool SetServiceConnected()
        {
            // A disabled service stays disconnected even when the network returns; the false
            // result tells the caller that nothing was changed.
            if (_serviceStatus.IsEnabled) // 服务还在? 是否还在
            {
                // Clears any earlier error and marks the service connected; SAServiceStatusChanged
                // is raised only if IsConnect was false before.
                SetStatus(null, true, WebServiceErrorType.None);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set the status to offline
        /// </summary>
        /// <param name="errorType"> Network error/Server error </param>
        protected void SetServiceDisconnect(WebServiceErrorType errorType, string errorMessage = null)
        {
            // Leaves IsEnabled unchanged; a null errorMessage also clears any message stored
            // earlier.
            SetStatus(null, false, errorType, errorMessage);
        }

        /// <summary>
        /// Set the status to new value
        /// </summary>
        /// <param name="isEnabled"> Null == not changed </param>
        /// <param name="isConnected"> Null == not changed </param>
        /// <param name="errorType"> WebServiceErrorType </param>
        private void SetStatus(bool? isEnabled, bool? isConnected, WebServiceErrorType errorType = WebServiceErrorType.None, string errorMessage = null)
        {
            // Error fields are written unconditionally, so an error-only change, with both flags
            // already matching, updates them silently without raising SAServiceStatusChanged.
            _serviceStatus.ErrorType = errorType;
            _serviceStatus.ErrorMessage = errorMessage;

            // Tracks whether either flag really changed; e.g. calling SetServiceConnected twice in
            // a row raises the event only on the first call.
            bool statusUpdate = false;
            // Update the login status
            if (isConnected != null && _serviceStatus.IsConnect != isConnected)
            {
                // The cast cannot fail here because the condition above has already checked
                // isConnected for null.
                _serviceStatus.IsConnect = (bool)isConnected;
                statusUpdate = true;
            }

            // Update the service enable status
            if (isEnabled != null && _serviceStatus.IsEnabled != isEnabled)
            {
                _serviceStatus.IsEnabled = (bool)isEnabled;
                statusUpdate = true;
            }

            // One event covers both flags; its args are built after both updates, so listeners see
            // the final combined state.
            if (statusUpdate && SAServiceStatusChanged != null)
                SAServiceStatusChanged(this, new SAServiceStatusChangedEventArgs(this._serviceStatus));
        }
        #region google API 
        /// <summary>
        /// 網路API是否可用
        /// </summary>
        /// <param name="response">API傳回值</param>
        /// <returns>伺服器回應API是否可用</returns>
        public static bool IsAPIQuerySuccess(string response)
        {
            // Case-insensitive ordinal match on the whole text API_OK; null, empty or any other
            // reply, even API_OK with surrounding spaces, counts as failure.
            return (!string.IsNullOrEmpty(response) && response.Equals("API_OK", StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Web path of media file
        /// </summary>
        /// <param name="webPlaylistFolderName"> Web playlist folder name </param>
        /// <param name="mediaName"> Media file name </param>
        /// <returns></returns>
        public string GetMediaWebPath(string webPlaylistFolderName, string mediaName)
        {
            // Builds an absolute http URL from the signage constants, the current DriveID and the
            // playlist folder: .../DriveID/root/SignDriveFolder/folder/SMIL/media/name. E.g.
            // DriveID "d1", folder "p", media "a.mp4" gives
            // .../d1/root/<SignDriveFolder>/p/SMIL/media/a.mp4.
            return "http://" + SAWebConstants.SignageAddress + SAWebConstants.SignageDriveUri + "/" + DriveID + "/root/" + SAWebConstants.SignDriveFolder + "/" + webPlaylistFolderName + "/SMIL/media/" + mediaName;
        }

        /// <summary>
        /// Check the account is authorized or not
        /// </summary>
        /// <returns> loop until authorized </returns>
        internal Task<bool> IsAccountAuthorizedAsync()
        {
            // check account authorized by networkID & driveID
            if (string.IsNullOrEmpty(NetworkID) || string.IsNullOrEmpty(DriveID))
                throw new Exception("NetworkID || DriveID is null");

            // The check for a missing NetworkID or DriveID throws straight to the caller before
            // any task exists; the polling itself runs on a Task.Factory task with default options
            // and no cancellation token.
            var runTask = Task.Factory.StartNew<bool>(() =>
             {
                 // Polls until the server reports the drive as authorized; a failed or negative
                 // answer only leads to another attempt, so the returned task completes only with
                 // true.
                 while (true)
                 {
                     var result = SAWebCheckAccountAuthAdapter.CheckAuthorization(NetworkID, DriveID);

                     if (result != null && !result.IsFault && result.ResponseData != null)
                     {
                         var responseData = result.ResponseData;

                         // A fault-free result, an API_OK result string, non-null data and
                         // HasAuthorized must all hold; anything else, including a null response,
                         // falls through to the wait.
                         if (responseData.Result.Equals("API_OK", StringComparison.OrdinalIgnoreCase) && responseData.Data != null && responseData.Data.HasAuthorized)
                         {
                             // HasAuthorized is known to be true at this point, so the task's
                             // result is always true.
                             return responseData.Data.HasAuthorized;
                         }
                     }

                     // Blocks a pool thread for 3 seconds between attempts, which limits the
                     // checks to at most 20 per minute.
                     Thread.Sleep(3000);
                 }
             });


            // The caller gets the running task immediately; awaiting it waits as long as the drive
            // stays unauthorized.
            return runTask;


        }

        /// <summary>
        /// Is account already attached to a drive?
        /// </summary>
        /// <param name="accountToCompare">要比較的account</param>
        /// <returns>true: 已存在; false: 不存在(且網路回應成功)</returns>
        protected bool IsAccountExist(string accountToCompare)
        {
            // Without a network ID there is nothing to query, so "not found" is returned without a
            // request.
            if (string.IsNullOrEmpty(NetworkID))
                return false;

            // The relative URL is the network ID followed by /drives, e.g. "n42/drives".
            var url = NetworkID + "/drives";

            var result = SAWebListDriveAdapter.CheckAccountAndDrive(url);
            // Only the first drive in the list is examined, and only if it is authorized; an empty
            // list or an unauthorized first drive counts as not existing.
            if (result != null && result.ResponseData != null && result.ResponseData.Data != null &&
                result.ResponseData.Data.Count() > 0 && result.ResponseData.Data[0].HasAuthorized)
            {
                var account = result.ResponseData.Data[0].Account;
                // Accounts compare case-insensitively with ordinal rules; an empty account from
                // the server never matches.
                if (!string.IsNullOrEmpty(account) && string.Equals(account, accountToCompare, StringComparison.OrdinalIgnoreCase))
                {
                    // Side effect: on a match DriveID is taken from that drive, which lets
                    // RegisterNetworkAsync skip creating a new one.
                    DriveID = result.ResponseData.Data[0].DriveID;
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Runs registration on a background task: add the network, check whether the account
        /// already owns its first drive, otherwise create a drive, and report whether browser
        /// authorization is needed. NetworkID and DriveID are set as side effects along the way,
        /// even when a later step fails.
        /// </summary>
        internal Task<RegisterAccountResult> RegisterNetworkAsync(string networkName, string account, string password)
        {
            // The try covers only starting the task; exceptions thrown inside the delegate do not
            // reach the catch and instead fault the returned task.
            try
            {
                var runTask = Task.Factory.StartNew<RegisterAccountResult>(() =>
                {
                    // Only the network name and password are sent here; the account is used in the
                    // later steps.
                    var addNetResult = SAWebAddNetAdapter.AddNetwork(networkName, password);
                    // A fault or a missing response returns an error result whose message does not
                    // include the adapter's exception.
                    if (addNetResult.IsFault || addNetResult.ResponseData == null)
                    {
                        return RegisterAccountResult.CreateErrorResult("Add network fail.");
                    }
                    else
                    {
                        // A response without a network ID is also an error; the adapter's
                        // Exception is appended, and string concatenation turns a null exception
                        // into empty text.
                        if (addNetResult.ResponseData.Data == null ||
                            string.IsNullOrEmpty(addNetResult.ResponseData.Data.NetworkID))
                            return RegisterAccountResult.CreateErrorResult("Could not get Net ID. " + addNetResult.Exception);
                    }

                    // NetworkID must be set before IsAccountExist, which builds its drives URL
                    // from it.
                    NetworkID = addNetResult.ResponseData.Data.NetworkID;

                    // An account already on the network's first authorized drive needs no new
                    // drive or authorization; IsAccountExist has set DriveID in that case.
                    if (IsAccountExist(account))
                        return RegisterAccountResult.CreateSuccessResult(false, null);


                    // Creates the drive for the account under the new network, with "google"
                    // passed as the provider.
                    var createAcctResult = SAWebCreateAccountAdapter.CreateAccount(NetworkID, account, "google");
                    if (createAcctResult == null || createAcctResult.IsFault || createAcctResult.ResponseData == null)
                        return RegisterAccountResult.CreateErrorResult("Error on add-drive api. ");

                    // A response without a drive ID counts as failure even though the call itself
                    // succeeded.
                    if (string.IsNullOrEmpty(createAcctResult.ResponseData.DriveID))
                        return RegisterAccountResult.CreateErrorResult("Could not get drive ID.");

                    // DriveID is stored before the message check, so it is kept whichever result
                    // follows.
                    DriveID = createAcctResult.ResponseData.DriveID;

                    // check create account response by message
                    if (createAcctResult.ResponseData.Message.Equals("drive need auth", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string cockpitAuthUrl = "http://" + SAWebConstants.SignageAddress + ":" + SAWebConstants.SignagePort + SAWebConstants.SignageNetUri + "/{0}/drives/{1}/AUTH";
                        // The true flag tells the caller to send the user to this URL; any other
                        // message means the drive is ready without that step.
                        return RegisterAccountResult.CreateSuccessResult(true, string.Format(cockpitAuthUrl, NetworkID, DriveID));
                    }
                    else
                    {
                        // No authorization step is needed, so no URL is returned.
                        return RegisterAccountResult.CreateSuccessResult(false, null);
                    }

                });
                // Returned right away; the registration steps run on a pool thread.
                return runTask;
            }
            catch
            {
                // A null task comes back only when starting the task itself throws, so callers
                // have to handle null as well as a faulted task.
                return null;
            }
        }
        #endregion

        #region Upload
        // method to upload
        private void OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs args)
        {
            // Raised synchronously on whichever thread runs the upload, so in UploadFileAsync
            // handlers run on a pool thread and have to marshal to a UI thread themselves.
            if (SAWebFileUploadStatusChanged != null)
                SAWebFileUploadStatusChanged(this, args);
        }

        /// <summary>
        /// Gets or creates a drive folder at a path relative to DriveID and returns its ID and an
        /// access token for writing into it; on failure both outs stay null, one error update is
        /// raised, the status is logged and false is returned.
        /// </summary>
        private bool _prepare_folder(string folderRelativePath, out string folderID, out string token)
        {
            // Outs are cleared first because C# requires them to be assigned on every path,
            // including the failure return.
            folderID = null;
            token = null;
            var folderIDResult = SAWebPrepareFolderAdapter.PrepareFolder(this.DriveID, folderRelativePath);
            // Three failure cases share one exit: a transport fault, no parsed response, or a
            // result string other than API_OK.
            if (folderIDResult.IsFault || folderIDResult.ResponseData == null ||
                !SAWebServiceManager.IsAPIQuerySuccess(folderIDResult.ResponseData.Result))
            {
                // The error event carries the exception text and HTTP status code when available;
                // otherwise it carries a message naming the folder.
                if (folderIDResult.Exception != null)
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(folderIDResult.Exception.ToString(), null,
                        folderIDResult.StatusCode));
                }
                else
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not get/create the folder \"" + folderRelativePath + "\"",
                        null));
                }
                SignStaticLogger.LogError("Code: " + folderIDResult.StatusCode + ", Error: " + folderIDResult.Exception);
                return false;
            }
            // Callers need both values: the folder ID is the parent for copies and uploads, and
            // the token authorizes them.
            folderID = folderIDResult.ResponseData.Data.FolderID;
            token = folderIDResult.ResponseData.Data.AccessToken;
            return true;
        }

        /// <summary>
        /// Checks the token between upload steps; on cancellation it deletes the partial folder at
        /// pathToDelete and then throws OperationCanceledException, so callers unwind by exception
        /// instead of returning false.
        /// </summary>
        private void _cancel_upload(CancellationToken cancelToken, string driveID, string pathToDelete)
        {
            if (cancelToken.IsCancellationRequested)
            {
                SignStaticLogger.LogInfo("Cancel upload: " + pathToDelete);
                // The delete runs before the throw so the drive is cleaned up even though the
                // caller's remaining code never runs; its result is not checked.
                SAWebDeleteItemAdapter.DeleteItem(this.DriveID, pathToDelete);
                // Throws OperationCanceledException carrying this token; inside UploadFileAsync
                // that ends the task as cancelled.
                cancelToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Merges a player's current SMIL (A) with the uploaded playlist (B): adds a hidden swap
        /// region, URL state entries, prefetch items for every uploaded media file and a swap page
        /// that loads once all are cached, uploads the result as index_&lt;playerID&gt;.smil beside
        /// the player's channel, points the prepare channel at B's first script, then unpairs and
        /// re-pairs the player. Each step logs and returns false on failure; four progress events
        /// are raised.
        /// </summary>
        public bool MergeFile(SAWebUploadFileEntity uploadTargetContents, Guid playerID, string playerName, CancellationTokenSource cancelTokenSrc)
        {
            SignStaticLogger.LogInfo("Merge file. playerID: " + playerID.ToString() + " ,playerName: " + playerName );
            // An empty player ID returns false at once, before any request; only the entry line
            // above has been logged.
            if (playerID == Guid.Empty)
                return false;

            // The token is only handed to the SMIL upload below; the other steps run without
            // cancellation checks.
            var cancelToken = cancelTokenSrc.Token;

            // 1-1 下載播放器的所屬smil
            var getSmilResult = SAWebGetSmilAdapter.GetSmil(playerID.ToString());
            // Works on the raw SMIL text; every later edit is a string insert located with plain
            // IndexOf rather than XML parsing, so the markers must appear literally as searched,
            // e.g. "</layout>" with no inner whitespace.
            if (!getSmilResult.IsFault && getSmilResult.ResponseRawData != null)
            {
                SignStaticLogger.LogInfo("Get A-smil");
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(1, 4, playerID, "Merging SMIL ..."));
                var xmlContents = getSmilResult.ResponseRawData;

                // 1-2 替換成雲端路徑
                // get uris
                int playIndex = 1;
                // Keys are numbered from __urlNew001 in MediaFiles enumeration order, e.g. three
                // media files give __urlNew001 to __urlNew003; each key becomes a state element
                // name and a {key} placeholder in the prefetch expressions.
                Dictionary<string, string> urlDict = new Dictionary<string, string>();
                foreach (var mediaFile in uploadTargetContents.MediaFiles.Values)
                {
                    // Each value is the drive URL of one uploaded media file:
                    // DriveID/root/MediaFolderPath/TargetName.
                    urlDict.Add("__urlNew" + playIndex.ToString("000"), "http://" + SAWebConstants.SignageAddress + SAWebConstants.SignageDriveUri + "/" + DriveID + "/root/" + uploadTargetContents.MediaFolderPath + "/" + mediaFile.TargetName);
                    playIndex += 1;
                }

                //1-3 替換 B-smil
                // insert prefetch
                int lastLayout = xmlContents.IndexOf("</layout>");
                // IndexOf finds the first "</layout>"; without one the merge stops before anything
                // is written or uploaded.
                if (lastLayout < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</layout>\" missing.");
                    return false;
                }

                // A 1x1 pixel region at z-index -100 gives the swap page somewhere to load without
                // covering the visible layout.
                const string insertRegion = "<region xml:id=\"swap_region\" width=\"1px\" height=\"1px\" left=\"100px\" top=\"100px\" z-index=\"-100\" />\n";
                xmlContents = xmlContents.Insert(lastLayout, insertRegion);

                // Searched after the region insert, so this index is in the coordinates of the
                // current, already extended text.
                int headEnd = xmlContents.IndexOf("</head>");
                if (headEnd < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</head>\" missing.");
                    return false;
                }

                // insert state start
                int stateStart = xmlContents.IndexOf("<state");
                // The URL entries go into the first state element's data block; without "<state"
                // the merge stops.
                if (stateStart < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"<state\" missing.");
                    return false;
                }

                // Searches for "</data>" only from the first "<state" onward, so a data block
                // before it is ignored.
                int dataIdx = xmlContents.IndexOf("</data>", stateStart);
                if (dataIdx < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</data>\" missing.");
                    return false;
                }

                // insert url to states
                if (dataIdx < headEnd)
                {
                    var stateInsert = string.Join("\n",
                              urlDict.Select(pair => "<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">"));
                    xmlContents = xmlContents.Insert(dataIdx, stateInsert);
                }

                // insert prefetch
                int lastPrefetch = xmlContents.LastIndexOf("<prefetch");
                // The last "<prefetch" in the document anchors the new prefetch items.
                if (lastPrefetch < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"<prefetch\" missing.");
                    return false;
                }

                // The first "</seq>" after that prefetch is the insertion point, so the new items
                // follow the existing ones inside the same sequence.
                lastPrefetch = xmlContents.IndexOf("</seq>", lastPrefetch);
                if (lastPrefetch < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</seq>\" missing.");
                    return false;
                }

                // Each new prefetch item loads a placeholder URL and runs only while that URL is
                // not cached; e.g. key __urlNew001 yields src="{__urlNew001}" with
                // expr="not(smil-cache('{__urlNew001}'))".
                var prefetchInsert = string.Join("\n",
                            urlDict.Keys.Select(key => "<prefetch src=\"{" + key + "}\" expr=\"not(smil-cache('{" + key + "}'))\"/>"));

                // The __allPrefetched seq runs only when every new URL is cached, its expr being
                // the keys' smil-cache checks joined with " and "; with no media files the join is
                // empty and expr is left blank.
                prefetchInsert += "\n<seq id=\"__allPrefetched\" dur=\"1s\" expr=\"";
                prefetchInsert += string.Join(" and ", urlDict.Keys.Select(key => "smil-cache('{" + key + "}')"));
                prefetchInsert += "\" />\n";
                // The inserted text starts at lastPrefetch, which is still where the search for
                // the closing par begins next.
                xmlContents = xmlContents.Insert(lastPrefetch, prefetchInsert);


                // insert swap
                // insert bf prefetch end
                lastPrefetch = xmlContents.IndexOf("</par>", lastPrefetch);
                // The search starts where the new prefetch text begins, and that text contains no
                // "</par>", so the match is the first "</par>" after the new items.
                if (lastPrefetch < 0)
                {
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</par>\" missing.");
                    return false;
                }
                // Steps past the closing tag so the swap block goes after that par rather than
                // inside it.
                lastPrefetch += "</par>".Length;

                // The swap par begins 1s after __allPrefetched starts, runs indefinitely, never
                // restarts and shows an HTML page in swap_region; {0} and {1} take the signage
                // address and swap URI.
                const string xmlTemplate =
                    "<par id=\"__prefetchComplete\" begin=\"__allPrefetched.beginEvent + 1s;\" dur=\"indefinite\" restart=\"never\">\n" +
                    "<seq dur=\"indefinite\">\n" +
                    "<ref src=\"http://{0}{1}\" type=\"text/html\" region=\"swap_region\" />\n" +
                    "</seq>\n" +
                    "</par>\n";


                // A leading newline keeps the inserted par on its own line.
                string abXmlContents = string.Concat("\n", string.Format(xmlTemplate, SAWebConstants.SignageAddress, SAWebConstants.SignageSwapUri));

                xmlContents = xmlContents.Insert(lastPrefetch, abXmlContents);

                // write to file
                var tmpSmilPath = Path.GetTempPath() + "index_" + playerID.ToString() + ".smil";
                // The merged SMIL is written to the temp folder as index_<playerID>.smil;
                // StreamWriter replaces an existing file of that name, and WriteLine adds a
                // trailing newline.
                try
                {
                    using (var file = new System.IO.StreamWriter(tmpSmilPath))
                    {
                        file.WriteLine(xmlContents);
                    }

                }
                catch (Exception ex)
                {
                    // A write failure is logged and ends the merge before anything on the server
                    // has changed.
                    SignStaticLogger.LogError(ex.ToString());
                    return false;
                }

                //1-4 上傳 A+B smil
                // 取得播放器的指定排程路徑
                var getAssignSmilResult = SAWebGetPlayerInfo.GetPlayer(this.NetworkID, playerID.ToString());
                // Fetches the player's record to learn its channel URL, which tells where the
                // current SMIL lives on the drive.
                if (getAssignSmilResult.IsFault || getAssignSmilResult.ResponseData == null || getAssignSmilResult.ResponseData.Data == null)
                {
                    SignStaticLogger.LogError("A-smil channel-index is null.");
                    return false;
                }
                SignStaticLogger.LogInfo("Get A-smil channel-index: " + getAssignSmilResult.ResponseData.Data.ChannelURL);

                var channelPath = getAssignSmilResult.ResponseData.Data.ChannelURL;
                int drivesignIndex = channelPath.IndexOf("SignageDrive", StringComparison.InvariantCultureIgnoreCase);
                int lastSlash = channelPath.LastIndexOf("/");
                channelPath = (drivesignIndex >= 0 && lastSlash > drivesignIndex) ?
                    channelPath.Substring(drivesignIndex, lastSlash - drivesignIndex) : string.Empty;
                // A URL without SignageDrive, or with its last slash before it, yields an empty
                // path and stops the merge.
                if (string.IsNullOrEmpty(channelPath))
                {
                    SignStaticLogger.LogError("A-smil channel-index format is wrong. Should be SignageDrive/[channel]/SMIL/...");
                    return false;
                }

                // 1-3建立資料夾
                string newFolderID = string.Empty;
                string newFolderToken = string.Empty;
                // Gets or creates that folder on the drive so the merged file lands next to the
                // player's existing SMIL.
                if (!this._prepare_folder(channelPath, out newFolderID, out newFolderToken))
                {
                    SignStaticLogger.LogError("Could not get A-smil folder id on Web.");
                    return false;
                }
                SignStaticLogger.LogInfo("Get A-smil folder id: " + newFolderID);

                // Second of four progress steps for this player.
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(2, 4,
                    playerID,"Upload merged SMIL ..."));

                // 檔名統一為 index_playerID.smil
                var fileResult = SAWebUploadFileAdapter.UploadSmilFile(newFolderToken, newFolderID, tmpSmilPath, cancelToken);
                // The uploaded name is the temp file's own name, index_<playerID>.smil, which the
                // re-pair step references later.
                if (fileResult.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + fileResult.StatusCode + " , Error: " + fileResult.Exception);
                    return false;
                }
                SignStaticLogger.LogInfo("Upload A+B smil.");

                //1-5 設定prepare_smil
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(3, 4, 
                    playerID,"Reset channel index"));

                // Points the player's prepare channel at B: RootFolderPath plus the first script
                // file's TargetName in ScriptFiles enumeration order; ElementAt(0) throws if
                // ScriptFiles is empty.
                var prepareResult = SAWebSetPrepareChannelAdapter.SetPrepareChannel(NetworkID,
                    this.DriveID, playerID.ToString(), uploadTargetContents.RootFolderPath + "/" + uploadTargetContents.ScriptFiles.ElementAt(0).Value.TargetName, true);

                if (prepareResult.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + prepareResult.StatusCode + ", Error: " + prepareResult.Exception);
                    return false;
                }
                SignStaticLogger.LogInfo("Set prepare_index to B-smil channel.");

                //1-6 unpair
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(4, 4, 
                    playerID, "Re-pairing.."));

                // The player is removed before being added again with the merged SMIL path; if the
                // re-pair fails, the player stays unpaired.
                var unPairResult = SAWebDeletePlayerAdapter.DeletePlayer(playerID.ToString());
                if (unPairResult.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + unPairResult.StatusCode + ", Error: " + unPairResult.Exception);
                    return false;
                }
                SignStaticLogger.LogInfo("Unpair player: " + playerID.ToString());
                //1-7 re-pair
                var addPlayerResult = SAWebAddPlayerAdapter.AddPlayerByID(this.NetworkID,
                    this.DriveID, playerID.ToString(), channelPath + "/index_" + playerID.ToString() + ".smil", playerName);

                // Re-pairs under the same player ID and name, pointing at
                // channelPath/index_<playerID>.smil, the file uploaded above.
                if (addPlayerResult.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + addPlayerResult.StatusCode + ", Error: " + addPlayerResult.Exception);
                    return false;
                }
                SignStaticLogger.LogInfo("Re-pair player: " + playerID.ToString() + " to A+B smil channel index");
            }
            else
            {
                // No usable SMIL for the player: the adapter's status and exception are logged and
                // false is returned without any upload event.
                SignStaticLogger.LogError("Code: " + getSmilResult.StatusCode + ", Error: " + getSmilResult.Exception);

                return false;
            }

            // Reached only after every step, from SMIL download to re-pair, has succeeded.
            return true;
        }
        /// <summary>
        /// 上傳檔案到GOOGLE雲端
        /// </summary>
        /// <param name="uploadContents">上傳檔案資訊</param>
        /// <param name="cancelTokenSrc">取消檔案上傳變數</param>
        /// <returns></returns>
        public bool UploadFile(SAWebUploadFileEntity uploadContents, CancellationTokenSource cancelTokenSrc)
        {
            // Synchronous playlist upload: check for an existing index.smil, prepare the root
            // folder (a GUID-suffixed temporary one when the playlist exists), copy or upload each
            // script file, prepare the media folder and do the same for media, then in the
            // temporary case delete the old folder and rename the new one into place. Cancellation
            // throws from _cancel_upload; other failures return false after an error event.
            SignStaticLogger.LogInfo("Upload files. NetID: " + this.NetworkID + ", DriveID: " + this.DriveID );

            var cancelToken = cancelTokenSrc.Token;
            // Counts files copied or uploaded; together with TotalFileCount it drives every
            // progress event.
            int completeCount = 0;
            var rootFolderPath = uploadContents.RootFolderPath;
            var mediaFolderPath = uploadContents.MediaFolderPath;

            SignStaticLogger.LogInfo("File existed. RootFolder: " + rootFolderPath + "\nMediaFolder: " + mediaFolderPath);

            // Becomes true when the playlist already exists, so new files go to a temporary folder
            // first.
            bool mergeSmil = false;//是否需要把暫存資料夾替換為正式資料夾
            // 0. check if the play list exist
            // check the index is existed ?
            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, null, "Checking the files on Google drive ..."));

            SignStaticLogger.LogInfo("Check file exist: " + uploadContents.RootFolderPath + "/index.smil");

            // Whether RootFolderPath/index.smil exists decides if this is a replacement;
            // IsItemExists returns a nullable, and null is treated like "not existing".
            var result = SAWebGetItemAdapter.CheckItemExistence(this.DriveID, uploadContents.RootFolderPath + "/index.smil", cancelToken);
            var isExisted = SAWebGetItemAdapter.IsItemExists(result);
            if (isExisted != null && (bool)isExisted == true)
            {
                // Appends a new GUID straight to the root path with no separator, e.g. "p/list"
                // becomes "p/list" followed by the GUID text; the media folder moves under it as
                // /media, and the old folder stays in use until the end.
                rootFolderPath = uploadContents.RootFolderPath + Guid.NewGuid().ToString();
                mediaFolderPath = rootFolderPath + "/media";

                SignStaticLogger.LogInfo("File existed. Change RootFolder to: " + rootFolderPath + "\nChange MediaFolder to: " + mediaFolderPath);

                // Marks that the old folder must be deleted and the temporary one renamed once
                // every file is in place.
                mergeSmil = true;
            }

            // 1. Prepare the folder
            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, null, "Create the folder: \"" + uploadContents.RootFolderPath + "\""));

            // This first cancellation check runs before the folder is prepared, so the delete it
            // issues may target a folder that does not exist yet.
            _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
            string scriptFileSourceID = string.Empty;
            string scriptFileAccessToken = string.Empty;
            // On success the two outs hold the root folder's ID and token, used for every script
            // copy and upload below.
            if (!_prepare_folder(rootFolderPath, out scriptFileSourceID, out scriptFileAccessToken))
            {
                return false;
            }
            SignStaticLogger.LogInfo("Greate the Root-folder: " + rootFolderPath);
            // Checks cancellation again now that the folder exists, so a cancel here removes it.
            _cancel_upload(cancelToken, this.DriveID, rootFolderPath);

            // 2. Upload/Copy the script files
            // 複製舊版檔案到新結構
            foreach (var scriptFile in uploadContents.ScriptFiles)
            {
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, scriptFile.Key, "Check the file: \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\""));

                // true means the file still has to be uploaded; it becomes false only after a
                // successful server-side copy.
                var fileExisted = true;
                // A recorded FileID allows copying on the server instead of uploading again, but
                // only when the server's current ETag equals the recorded FileEtag, compared
                // case-insensitively.
                if (!string.IsNullOrEmpty(scriptFile.Value.FileID))
                {
                    var checkResult = SAWebUploadFileAdapter.GetFileInfo(scriptFileAccessToken, scriptFile.Value.FileID, cancelToken);
                    if (!checkResult.IsFault && checkResult.ResponseData != null &&
                        !string.IsNullOrEmpty(checkResult.ResponseData.ETag))
                    {
                        SignStaticLogger.LogInfo("Check file e-tag: [server]: " + checkResult.ResponseData.ETag + " [local]: " + scriptFile.Value.FileID);
                        if (checkResult.ResponseData.ETag.Equals(scriptFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            // Copies the existing drive file into the new folder under its
                            // TargetName; the update event carries the copy's new ID and ETag so
                            // the host can store them for the next upload.
                            var copyResult = SAWebUploadFileAdapter.CopyFile(scriptFileAccessToken,
                                scriptFile.Value.FileID, scriptFileSourceID, scriptFile.Value.TargetName, cancelToken);
                            // A faulted or cancelled copy leaves fileExisted true, so the file is
                            // uploaded in full below.
                            if (!copyResult.IsFault && !copyResult.IsCancel)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(scriptFile.Value.TargetName,
                                    copyResult.ResponseData.FileID, copyResult.ResponseData.ETag));


                                SignStaticLogger.LogInfo("Copy file: " + System.IO.Path.GetFileName(scriptFile.Key));

                                fileExisted = false;
                                completeCount += 1;
                            }
                        }
                    }
                    else
                    {
                        // A failed metadata check is only logged; the file is then uploaded
                        // normally.
                        SignStaticLogger.LogError("Code: " + checkResult.StatusCode + ", Error: " + checkResult.Exception);
                    }
                }
                // Cancellation is checked after every copy attempt and again after every upload.
                _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                // 上傳檔案
                if (fileExisted)
                {
                    OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                        scriptFile.Key, "Upload the file: \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\""));
                    // Script files go through UploadSmilFile, with the local path as source and
                    // TargetName as the name on the drive.
                    var uploadResult = SAWebUploadFileAdapter.UploadSmilFile(scriptFileAccessToken, scriptFileSourceID,
                        scriptFile.Key, cancelToken, scriptFile.Value.TargetName);
                    // Here a cancelled upload also takes the failure branch: the root folder is
                    // removed and false is returned.
                    if (!uploadResult.IsFault && !uploadResult.IsCancel)
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(scriptFile.Value.TargetName,
                            uploadResult.ResponseData.FileID, uploadResult.ResponseData.ETag));

                        SignStaticLogger.LogInfo("Upload file: " + System.IO.Path.GetFileName(scriptFile.Key));
                        completeCount += 1;
                    }
                    else
                    {

                        // 上傳失敗後 刪除雲端資料
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, "Remove the folder: \"" + rootFolderPath + "\""));
                        // Removes the whole root folder (the temporary one for a replacement),
                        // dropping files already copied or uploaded in this run; the delete result
                        // is not checked.
                        SAWebDeleteItemAdapter.DeleteItem(this.DriveID, rootFolderPath);

                        SignStaticLogger.LogError("Code: " + uploadResult.StatusCode + ", Error: " + uploadResult.Exception);

                        // The error event carries exception text and status code when the adapter
                        // has an exception, otherwise a message naming the file.
                        if (uploadResult.Exception != null)
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadResult.Exception.ToString(), null,
                                uploadResult.StatusCode));
                        }
                        else
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not upload the file \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\"", scriptFile.Key));
                        }
                        // Returning here skips the media step, so a failed script upload leaves no
                        // media folder behind.
                        return false;
                    }
                    _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                }
            }



            // 3. Upload/Copy the media files
            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                null, "Create the folder: \"" + uploadContents.MediaFolderPath + "\""));
            // Reuses the same variables for the media folder's ID and token; from here on copies
            // and uploads target the media folder.
            if (!_prepare_folder(mediaFolderPath, out scriptFileSourceID, out scriptFileAccessToken))
            {
                return false;
            }
            SignStaticLogger.LogInfo("Create the Media-folder: " + mediaFolderPath);
            // A cancel still deletes rootFolderPath, which now contains the media folder as well.
            _cancel_upload(cancelToken, this.DriveID, rootFolderPath);

            foreach (var mediaFile in uploadContents.MediaFiles)
            {
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, mediaFile.Key, "Check the file: \"" + System.IO.Path.GetFileName(mediaFile.Key) + "\""));

                var fileExisted = true;
                // Same copy-or-upload choice as for script files, with the media file's recorded
                // FileID and FileEtag.
                if (!string.IsNullOrEmpty(mediaFile.Value.FileID))
                {
                    var checkResult = SAWebUploadFileAdapter.GetFileInfo(scriptFileAccessToken, mediaFile.Value.FileID, cancelToken);
                    if (!checkResult.IsFault && checkResult.ResponseData != null &&
                        !string.IsNullOrEmpty(checkResult.ResponseData.ETag))
                    {
                        SignStaticLogger.LogInfo("Check file e-tag: [server]: " + checkResult.ResponseData.ETag + " [local]: " + mediaFile.Value.FileID);

                        if (checkResult.ResponseData.ETag.Equals(mediaFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {

                            var copyResult = SAWebUploadFileAdapter.CopyFile(scriptFileAccessToken,
                                mediaFile.Value.FileID, scriptFileSourceID, mediaFile.Value.TargetName, cancelToken);

                            if (!copyResult.IsFault && !copyResult.IsCancel)
                            {
                                // Media copies raise the media variant of the file-info update so
                                // the host stores the new ID and ETag for this file.
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(mediaFile.Value.TargetName,
                                    copyResult.ResponseData.FileID, copyResult.ResponseData.ETag));


                                SignStaticLogger.LogInfo("Copy file: " + System.IO.Path.GetFileName(mediaFile.Key));


                                fileExisted = false;
                                completeCount += 1;
                            }
                        }
                    }
                    else
                    {
                        SignStaticLogger.LogError("Code: " + checkResult.StatusCode + ", Error: " + checkResult.Exception);
                    }
                }
                _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                // 上傳檔案
                if (fileExisted)
                {
                    OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                        mediaFile.Key, "Upload the file: \"" + System.IO.Path.GetFileName(mediaFile.Key) + "\""));
                    // Media files use UploadFile instead of UploadSmilFile.
                    var uploadResult = SAWebUploadFileAdapter.UploadFile(scriptFileAccessToken, scriptFileSourceID,
                        mediaFile.Key, cancelToken, mediaFile.Value.TargetName);
                    // For media, a cancelled upload without a fault is not a failure: nothing is
                    // counted, and the next _cancel_upload check deletes the folder and throws if
                    // the token was cancelled.
                    if (!uploadResult.IsFault)
                    {
                        if (!uploadResult.IsCancel)
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(mediaFile.Value.TargetName,
                               uploadResult.ResponseData.FileID, uploadResult.ResponseData.ETag));

                            SignStaticLogger.LogInfo("Upload file: " + System.IO.Path.GetFileName(mediaFile.Key));

                            completeCount += 1;
                        }
                    }
                    else
                    {
                        // 上傳失敗後 刪除雲端資料
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, "Remove the folder: \"" + rootFolderPath + "\""));
                        // Same cleanup as for a script failure: the whole root folder, scripts
                        // included, is removed.
                        SAWebDeleteItemAdapter.DeleteItem(this.DriveID, rootFolderPath);

                        SignStaticLogger.LogError("Code: " + uploadResult.StatusCode + ", Error: " + uploadResult.Exception);

                        if (uploadResult.Exception != null)
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadResult.Exception.ToString(), null,
                                uploadResult.StatusCode));
                        }
                        else
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not upload the file \""
                                + System.IO.Path.GetFileName(mediaFile.Key) + "\"", mediaFile.Key));
                        }
                        return false;
                    }
                    _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                }
            }

            // 刪除原本檔案
            if (mergeSmil)
            {
                // Only reached when the playlist already existed and the new files sit in the
                // temporary folder.
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                    null, "Remove old files on Google drive ..."));

                // The old folder is deleted only after every new file is in place, so any earlier
                // failure leaves the previous playlist untouched.
                var deleteItemsResult = SAWebDeleteItemAdapter.DeleteItem(this.DriveID, uploadContents.RootFolderPath);
                if (deleteItemsResult.IsFault || deleteItemsResult.ResponseData == null ||
                    !SAWebServiceManager.IsAPIQuerySuccess(deleteItemsResult.ResponseData.Result))
                {
                    SignStaticLogger.LogError("Code: " + deleteItemsResult.StatusCode + ", Error: " + deleteItemsResult.Exception);

                    if (deleteItemsResult.Exception != null)
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(deleteItemsResult.Exception.ToString(), null,
                            deleteItemsResult.StatusCode));
                    }
                    else
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not remove the old files", null));
                    }
                    // On this failure the old folder may still exist next to the temporary one;
                    // false is returned with no retry.
                    return false;
                }
                SignStaticLogger.LogInfo("Remove old folder: " + uploadContents.RootFolderPath);

                // rename temp folder
                var renameResult = SAWebRenameItemAdapter.RenameItem(this.DriveID, rootFolderPath, uploadContents.RootFolderPath.Substring(uploadContents.RootFolderPath.LastIndexOf("/") + 1));
                // The new name is the last segment of RootFolderPath, e.g. "p/list" gives "list",
                // so the temporary folder takes the old folder's place in the same parent.
                if (renameResult.IsFault || renameResult.ResponseData == null ||
                    !SAWebServiceManager.IsAPIQuerySuccess(renameResult.ResponseData.Result))
                {
                    SignStaticLogger.LogError("Code: " + renameResult.StatusCode + ", Error: " + renameResult.Exception);

                    if (renameResult.Exception != null)
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(renameResult.Exception.ToString(), null,
                            renameResult.StatusCode));
                    }
                    else
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not rename the folder.", null));
                    }
                    return false;
                }
                SignStaticLogger.LogInfo("Rename foler: " + rootFolderPath);
            }

            // Final cancellation check before success is reported.
            _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
            return true;
        }

        /// <summary>
        /// Upload files to the cloud 
        /// </summary>
        /// <param name="uploadContents"> Files to upload </param>
        /// <param name="cancelTokenSrc"> Cancel the upload </param>
        public Task<bool> UploadFileAsync(SAWebUploadFileEntity uploadContents, CancellationTokenSource cancelTokenSrc)
        {
            // Same steps as UploadFile on a Task.Factory task, with most log lines left out. The
            // token also goes to StartNew, so a cancel before the task starts leaves it cancelled
            // without running the delegate.
            var cancelToken = cancelTokenSrc.Token;

            Task<bool> runningTask = Task.Factory.StartNew<bool>(new Func<bool>(() =>
            {
                int completeCount = 0;
                var rootFolderPath = uploadContents.RootFolderPath;
                var mediaFolderPath = uploadContents.MediaFolderPath;

                // Becomes true when the playlist already exists, so new files go to a temporary
                // folder first.
                bool mergeSmil = false;//是否需要把暫存資料夾替換為正式資料夾
                // 0. check if the play list exist
                // check the index is existed ?
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, null, "Checking the files on Google drive ..."));

                // Same existence check as UploadFile; a null answer counts as "not existing".
                var result = SAWebGetItemAdapter.CheckItemExistence(this.DriveID, uploadContents.RootFolderPath + "/index.smil", cancelToken);
                var isExisted = SAWebGetItemAdapter.IsItemExists(result);
                if (isExisted != null && (bool)isExisted == true)
                {
                    // Same GUID-suffixed temporary root and media folder as in UploadFile.
                    rootFolderPath = uploadContents.RootFolderPath + Guid.NewGuid().ToString();
                    mediaFolderPath = rootFolderPath + "/media";
                    mergeSmil = true;
                }

                // 1. Prepare the folder
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, null, "Create the folder: \"" + uploadContents.RootFolderPath + "\""));

                // The first check comes before the folder exists, as in UploadFile.
                _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                string scriptFileSourceID = string.Empty;
                string scriptFileAccessToken = string.Empty;
                // On success the outs hold the root folder's ID and token for the script files.
                if (!_prepare_folder(rootFolderPath, out scriptFileSourceID, out scriptFileAccessToken))
                {
                    return false;
                }
                _cancel_upload(cancelToken, this.DriveID, rootFolderPath);

                // 2. Upload/Copy the script files
                // 複製舊版檔案到新結構
                foreach (var scriptFile in uploadContents.ScriptFiles)
                {
                    OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, scriptFile.Key, "Check the file: \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\""));

                    var fileExisted = true;
                    if (!string.IsNullOrEmpty(scriptFile.Value.FileID))
                    {
                        var checkResult = SAWebUploadFileAdapter.GetFileInfo(scriptFileAccessToken, scriptFile.Value.FileID, cancelToken);
                        // The ETag check and the match form one condition here, and a failed check
                        // is not logged; either way the file falls back to a normal upload.
                        if (!checkResult.IsFault && checkResult.ResponseData != null &&
                            !String.IsNullOrEmpty(checkResult.ResponseData.ETag) &&
                            checkResult.ResponseData.ETag.Equals(scriptFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            var copyResult = SAWebUploadFileAdapter.CopyFile(scriptFileAccessToken,
                                scriptFile.Value.FileID, scriptFileSourceID, scriptFile.Value.TargetName, cancelToken);
                            if (!copyResult.IsFault && !copyResult.IsCancel)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(scriptFile.Value.TargetName,
                                    copyResult.ResponseData.FileID, copyResult.ResponseData.ETag));
                                fileExisted = false;
                                completeCount += 1;
                            }
                        }
                    }
                    _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                    // 上傳檔案
                    if (fileExisted)
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                            scriptFile.Key,"Upload the file: \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\""));
                        var uploadResult = SAWebUploadFileAdapter.UploadSmilFile(scriptFileAccessToken, scriptFileSourceID,
                            scriptFile.Key, cancelToken, scriptFile.Value.TargetName);
                        // Unlike UploadFile, a cancelled script upload without a fault is not a
                        // failure here; nothing is counted and the next _cancel_upload handles the
                        // cancellation.
                        if (!uploadResult.IsFault)
                        {
                            if (!uploadResult.IsCancel)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(scriptFile.Value.TargetName,
                                    uploadResult.ResponseData.FileID, uploadResult.ResponseData.ETag));
                                completeCount += 1;
                            }
                        }
                        else
                        {

                            // 上傳失敗後 刪除雲端資料
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, "Remove the folder: \"" + rootFolderPath + "\""));
                            // Removes the whole root folder, including files already copied or
                            // uploaded in this run, before the error is reported.
                            SAWebDeleteItemAdapter.DeleteItem(this.DriveID, rootFolderPath);

                            if (uploadResult.Exception != null)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadResult.Exception.ToString(), null,
                                    uploadResult.StatusCode));
                            }
                            else
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not upload the file \"" + System.IO.Path.GetFileName(scriptFile.Key) + "\"", scriptFile.Key));
                            }
                            return false;
                        }
                        _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                    }
                }


                // 3. Upload/Copy the media files
                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                    null, "Create the folder: \"" + uploadContents.MediaFolderPath + "\""));
                // Switches the ID and token to the media folder for the loop below.
                if (!_prepare_folder(mediaFolderPath, out scriptFileSourceID, out scriptFileAccessToken))
                {
                    return false;
                }
                _cancel_upload(cancelToken, this.DriveID, rootFolderPath);

                foreach (var mediaFile in uploadContents.MediaFiles)
                {
                    OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount, mediaFile.Key, "Check the file: \"" + System.IO.Path.GetFileName(mediaFile.Key) + "\""));

                    var fileExisted = true;
                    if (!string.IsNullOrEmpty(mediaFile.Value.FileID))
                    {
                        var checkResult = SAWebUploadFileAdapter.GetFileInfo(scriptFileAccessToken, mediaFile.Value.FileID, cancelToken);
                        // Copying needs a fault-free check, a non-empty server ETag and a match
                        // with the recorded FileEtag; otherwise the file is uploaded.
                        if (!checkResult.IsFault && checkResult.ResponseData != null &&
                            !string.IsNullOrEmpty(checkResult.ResponseData.ETag) &&
                            checkResult.ResponseData.ETag.Equals(mediaFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {

                            var copyResult = SAWebUploadFileAdapter.CopyFile(scriptFileAccessToken,
                                mediaFile.Value.FileID, scriptFileSourceID, mediaFile.Value.TargetName, cancelToken);
                            if (!copyResult.IsFault && !copyResult.IsCancel)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(mediaFile.Value.TargetName,
                                    copyResult.ResponseData.FileID, copyResult.ResponseData.ETag));
                                fileExisted = false;
                                completeCount += 1;
                            }
                        }
                    }
                    _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                    // 上傳檔案
                    if (fileExisted)
                    {
                        OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                            mediaFile.Key,"Upload the file: \"" + System.IO.Path.GetFileName(mediaFile.Key) + "\""));
                        // Media files use UploadFile, as in the synchronous version.
                        var uploadResult = SAWebUploadFileAdapter.UploadFile(scriptFileAccessToken, scriptFileSourceID,
                            mediaFile.Key, cancelToken, mediaFile.Value.TargetName);
                        if (!uploadResult.IsFault)
                        {
                            if (!uploadResult.IsCancel)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(mediaFile.Value.TargetName,
                                    uploadResult.ResponseData.FileID, uploadResult.ResponseData.ETag));
                                completeCount += 1;
                            }
                        }
                        else
                        {
                            // 上傳失敗後 刪除雲端資料
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, "Remove the folder: \"" + rootFolderPath + "\""));
                            // Same whole-folder cleanup as for a failed script upload.
                            SAWebDeleteItemAdapter.DeleteItem(this.DriveID, rootFolderPath);

                            if (uploadResult.Exception != null)
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadResult.Exception.ToString(), null,
                                    uploadResult.StatusCode));
                            }
                            else
                            {
                                OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not upload the file \""
                                    + System.IO.Path.GetFileName(mediaFile.Key) + "\"", mediaFile.Key));
                            }
                            return false;
                        }
                        _cancel_upload(cancelToken, this.DriveID, rootFolderPath);
                    }
                }

                // 刪除原本檔案
                if (mergeSmil)
                {
                    OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(completeCount, uploadContents.TotalFileCount,
                        null, "Remove old files on Google drive ..."));
                    // The old folder is removed and the temporary one renamed in the same order as
                    // in UploadFile, only after every new file is in place.
                    var deleteItemsResult = SAWebDeleteItemAdapter.DeleteItem(this.DriveID, uploadContents.RootFolderPath);
                    if (deleteItemsResult.IsFault || deleteItemsResult.ResponseData == null ||
                        !SAWebServiceManager.IsAPIQuerySuccess(deleteItemsResult.ResponseData.Result))
                    {
                        if (deleteItemsResult.Exception != null)
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(deleteItemsResult.Exception.ToString(), null,
                                deleteItemsResult.StatusCode));
                        }
                        else
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not remove the old files", null));
                        }
                        return false;
                    }

                    // rename temp folder
                    var renameResult = SAWebRenameItemAdapter.RenameItem(this.DriveID, rootFolderPath, uploadContents.RootFolderPath.Substring(uploadContents.RootFolderPath.LastIndexOf("/") + 1));
                    // Renames the temporary folder to the last segment of RootFolderPath, e.g.
                    // "p/list" gives "list".
                    if (renameResult.IsFault || renameResult.ResponseData == null ||
                        !SAWebServiceManager.IsAPIQuerySuccess(renameResult.ResponseData.Result))
                    {
                        if (renameResult.Exception != null)
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(renameResult.Exception.ToString(), null,
                                renameResult.StatusCode));
                        }
                        else
                        {
                            OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate("Failed!!! Could not rename the folder.", null));
                        }
                        return false;
                    }
                }
                // Reaching this line means every file is in place; an OperationCanceledException
                // from _cancel_upload inside the delegate ends the task as cancelled instead of
                // returning false.
                return true;
            }), cancelToken);
            // The task is returned right away; progress and errors arrive through
            // SAWebFileUploadStatusChanged on the pool thread.
            return runningTask;
        }
        #endregion
    }
}
