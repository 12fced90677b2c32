/*
 * Carries the state of one file-upload step to event subscribers, plus a separate result type for
 * account registration. Callers build the args through the static factories, and each factory
 * fixes UpdateType and fills only the fields that kind of update uses. The others keep the
 * constructor defaults: empty strings, zero counts and an empty Guid. Subscribers check IsFault
 * first and then read the fields that match UpdateType.
 */
using System;
using System.Net;
using System.IO;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// 檔案上傳狀態變更事件
    /// </summary>
    public class SAWebFileUploadStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The kind of update decides which properties hold data: UpdateSmilInfo and
        /// UpdateMediaInfo carry the file ID and etag, while UpdateUIStatus and UpdatePlayerStatus
        /// carry counts and Description.
        /// </summary>
        public enum SAWebFileUploadStateType
        {
            UpdatePlayerStatus,
            UpdateUIStatus,
            UpdateSmilInfo,
            UpdateMediaInfo,
        }

        /// <summary>
        /// 是否為錯誤訊息
        /// false 代表程序正常結束
        /// </summary>
        public bool IsFault { get; internal set; }
        public string Error { get; internal set; }
        public string SourceFilePath { get; internal set; }
        public string UploadFileName
        {
            get
            {
                if (String.IsNullOrEmpty(this.SourceFilePath))
                    return null;
                // Path.GetFileName can throw on a malformed path, and a getter that throws would
                // break subscribers, so any failure becomes null.
                try
                {
                    return Path.GetFileName(this.SourceFilePath);
                }
                catch
                {
                    return null;
                }
            }
        }

        public string Description { get; internal set; }

        /// <summary>
        /// 雲端存放的檔案 ID
        /// </summary>
        public string UploadFileID { get; internal set; }

        /// <summary>
        /// 雲端存放的檔案 etag
        /// </summary>
        public string UploadFileEtag { get; internal set; }

        /// <summary>
        /// 該上傳作業總共要上傳多少檔案
        /// 如果這個數值不是 0 就是上傳過程中的更新
        /// 請一個個的處理
        /// </summary>
        public int TotalCount { get; internal set; }

        /// <summary>
        /// 該上傳作業已經處理多少檔案
        /// 如果這個數值不是 0 就是上傳過程中的更新
        /// 請一個個的處理
        /// </summary>
        public int FinishCount { get; internal set; }

        /// <summary>
        /// 該狀態更新的類型
        /// </summary>
        public SAWebFileUploadStateType UpdateType { get; internal set; }

        public System.Guid PlayerID { get; internal set; }

        /// <summary>
        /// Defaults are empty strings rather than null, but every factory below sets Error to null,
        /// so subscribers should test Error with IsNullOrEmpty.
        /// </summary>
        public SAWebFileUploadStateChangeEventArgs()
        {
            this.IsFault = false;
            this.Error = string.Empty;
            this.SourceFilePath = string.Empty;
            this.Description = string.Empty;
            this.UploadFileID = string.Empty;
            this.UploadFileEtag = string.Empty;
            this.TotalCount = this.FinishCount = 0;
            this.PlayerID = System.Guid.Empty;
        }

        /// <summary>
        /// Reports a finished upload of a script file with its cloud ID and etag; the counts stay
        /// 0, so this is not a progress update.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessScriptFileInfoUpdate(string srcFilePath, string uploadFileID, string uploadFileEtag)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateType.UpdateSmilInfo,
                SourceFilePath = srcFilePath,
                UploadFileID = uploadFileID,
                UploadFileEtag = uploadFileEtag,
            };
        }

        public static SAWebFileUploadStateChangeEventArgs CreateSuccessMediaFileInfoUpdate(string srcFilePath, string uploadFileID, string uploadFileEtag)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateType.UpdateMediaInfo,
                SourceFilePath = srcFilePath,
                UploadFileID = uploadFileID,
                UploadFileEtag = uploadFileEtag,
            };
        }

        /// <summary>
        /// A progress step for the UI, for example finishCount 3 and totalCount 10 while
        /// srcFilePath is being sent.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessUIStatusUpdate(int finishCount, int totalCount, string srcFilePath, string description)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateType.UpdateUIStatus,
                SourceFilePath = srcFilePath,
                Description = description,
                FinishCount = finishCount,
                TotalCount = totalCount,
            };
        }

        /// <summary>
        /// Progress keyed by PlayerID instead of a file: SourceFilePath is null, so UploadFileName
        /// also returns null.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessPlayerStatusUpdate(int finishCount, int totalCount, Guid playerID, string description)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateType.UpdatePlayerStatus,
                SourceFilePath = null,
                Description = description,
                PlayerID = playerID,
                FinishCount = finishCount,
                TotalCount = totalCount,
            };
        }

        /// <summary>
        /// Error updates reuse the UpdateUIStatus type, so subscribers must check IsFault to tell
        /// them from progress. With a status code the message becomes name(number) : text, for
        /// example NotFound(404) : upload failed; without one it is errorMessage unchanged. The
        /// counts stay 0 and Description stays empty.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateErrorUpdate(string errorMessage, string srcFilePath, HttpStatusCode? statusCode = null)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = true,
                Error = statusCode.HasValue ? string.Format("{0}({1}) : {2}", statusCode.ToString(), (int)statusCode.Value, errorMessage) : errorMessage,
                UpdateType = SAWebFileUploadStateType.UpdateUIStatus,
                SourceFilePath = srcFilePath,
            };
        }
    }

    /// <summary>
    /// Result of an account registration: either a fault with an Error text, or a success that may
    /// need the user to authorize at AuthUri.
    /// </summary>
    public class RegisterAccountResult
    {
        public bool NeedAuthByUser { get; internal set; }

        public string AuthUri { get; internal set; }

        public bool IsFault { get; internal set; }

        public string Error { get; internal set; }

        public static RegisterAccountResult CreateErrorResult(string errorMessage)
        {
            return new RegisterAccountResult()
            {
                IsFault = true,
                Error = errorMessage,
            };
        }

        /// <summary>
        /// AuthUri is kept only when needAuth is true; otherwise any given URI is dropped to null,
        /// so a non-null AuthUri always means authorization is required.
        /// </summary>
        public static RegisterAccountResult CreateSuccessResult(bool needAuth, string authUri = null)
        {
            return new RegisterAccountResult()
            {
                IsFault = false,
                NeedAuthByUser = needAuth,
                AuthUri = needAuth ? authUri : null,
                Error = null,
            };
        }

        public RegisterAccountResult()
        {

        }
    }
}
