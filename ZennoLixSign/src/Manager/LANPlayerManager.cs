/*
 * Shared limits and timing values for LAN player operations, plus the result object for manually
 * adding a player and the arguments for job status events. The result object can only be built
 * through its two factories, which tie Status and Error to IsFault so that only one of them is
 * set.
 */
using System;
using System.Collections.Concurrent;
using ZennoLix.Sign.Model.FunctionFilter;

namespace ZennoLix.Sign.Manager
{
    public static class LANPlayerConstant
    {
        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the values at run
        /// time instead of copying them in when they compile.
        /// </summary>
        public static readonly int MAX_EXECUTING_JOBS = 30;
        public static readonly int MAX_EXECUTING_LOCATE = 15;
        public static readonly int MAX_EXECUTING_SETWAN = 3;
        public static readonly int MAX_EXECUTING_EXPORT = 3;
        public static readonly int MAX_EXECUTING_UPGRADE = 3;
        public static readonly int MAX_EXECUTING_CONFIGURE = 30;
        public static readonly int MAX_EXECUTING_REBOOT = 30;

        /// <summary>
        /// If OperationType == Add, fetching upnp device every 10 seconds
        /// </summary>
        public static readonly int UPNP_DISCOVER_PERIOD = 10;

        /// <summary>
        /// If OperationType == Scan, polling player status every 2 minutes(120 seconds)
        /// </summary>
        public static readonly int AUTO_SCAN_INTERVAL = 120;

        /// <summary>
        /// 最大播放器数量
        /// </summary>
        public static readonly int MAX_ALLOW_PLAYERS = 50;
    }

    public class LANPlayerManualAddResult
    {
        public LANPlayerStatus Status { get; private set; }
        public bool IsFault { get; private set; }
        public string Error { get; private set; }

        public static LANPlayerManualAddResult CreateErrorResult(string error)
        {
            // Error results carry a null Status, so callers that read Status must test IsFault
            // first.
            return new LANPlayerManualAddResult()
            {
                Status = null,
                IsFault = true,
                Error = error,
            };
        }

        public static LANPlayerManualAddResult CreateSuccessResult(LANPlayerStatus status)
        {
            return new LANPlayerManualAddResult()
            {
                Status = status,
                IsFault = false,
                Error = null
            };
        }
    }

    public class LANPlayerJobStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills these fields before the event is
        /// raised.
        /// </summary>
        public Guid PlayerID { get; internal set; }
        public JobState Status { get; internal set; }
        public JobType Type { get; internal set; }
        public object Data { get; internal set; }
    }
}
