using System;

namespace ZennoLix.Weblib
{
    public enum WebRequestJobCategory
    {
        HeartBeat,
        PairFromLAN,
        PairByPairingCode,
        ConfigWAN,
        TrigConfigWAN,
        TrigConfigLAN,
        Unpair,
        Rename
    }

    public enum WebRequestJobStatus
    {
        Waiting,
        Processing,
        Success,
        Fail,
        Cancel
    }

    public enum WebRequestJobErrorType
    {
        None,
        TokenExpired,
        NetworkError,
        ServiceUnavailable,
        ParameterFault,
        PlayerBelongToAnotherAccount,
        ServerQueryTimeout,
        RequestError,
        Unknown
    }

    /// <summary>
    /// On success WebRequestResponse holds the adapter's response data untyped, and consumers cast
    /// it to the type they expect. On failure ErrorMessage holds the exception.
    /// </summary>
    public class WebRequestJobResult
    {
        public bool IsFault { get; set; }
        public object WebRequestResponse { get; set; }
        public WebRequestJobErrorType ErrorType { get; set; }
        public Exception ErrorMessage { get; set; }
    }

    public class WebRequestJobStatusChangeEventArgs : EventArgs
    {
        public WebRequestJob SubTask { get; private set; }
        public Guid PlayerID { get; private set; }
        public string PlayerMac { get; private set; }
        public Guid JobID { get; private set; }
        public WebRequestJobCategory Category { get; private set; }
        public WebRequestJobStatus Status { get; private set; }
        public string Description { get; private set; }
        public string Log { get; private set; }
        /// <summary>
        /// Progress comes from these two counts: the finished share is (Total - Remaining) / Total.
        /// </summary>
        public int TotalSubTaskCount { get; private set; }
        public int RemainingSubTaskCount { get; private set; }
        public object Request { get; private set; }

        /// <summary>
        /// Any status other than Waiting or Processing counts as finished, so Success, Fail and
        /// Cancel all clear a player's processing flag.
        /// </summary>
        public bool IsFinished { get { return Status != WebRequestJobStatus.Waiting && Status != WebRequestJobStatus.Processing; } }
        /// <summary>
        /// Cancel counts as a fault just as Fail does. Only Success does not.
        /// </summary>
        public bool IsFault { get { return Status == WebRequestJobStatus.Fail || Status == WebRequestJobStatus.Cancel; } }

        public WebRequestJobStatusChangeEventArgs(WebRequestJob subTask, Guid playerID, string mac, Guid jobID,
            WebRequestJobCategory category, WebRequestJobStatus status, string description, string log,
            int totalSubTaskCount, int remainingSubTaskCount, object request)
        {
            SubTask = subTask;
            PlayerID = playerID;
            PlayerMac = mac;
            JobID = jobID;
            Category = category;
            Status = status;
            Description = description;
            Log = log;
            TotalSubTaskCount = totalSubTaskCount;
            RemainingSubTaskCount = remainingSubTaskCount;
            Request = request;
        }
    }
}
