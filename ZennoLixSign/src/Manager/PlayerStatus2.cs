/*
 * Combines three views of one player, a LAN status record, a WAN status and a transition progress
 * record, behind one set of properties whose answers depend on Category. LAN reads the LAN record
 * and WAN reads the WAN status. Transition takes job message and progress from the transition
 * record and otherwise prefers the LAN record, falling back to WAN. A missing record or an Unknown
 * category gives an empty string, zero, None or Missing instead of throwing. Moving out of
 * Transition clears the transition record, so the next transition starts from empty values.
 */
using System;

using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Sign.Model;
using ZennoLix.Weblib;

namespace ZennoLix.Sign.Manager
{
    public class PlayerStatus2
    {
        public Guid ID { get; private set; }

        private PlayerCategory _category;
        private PlayerCategory _lastCategory;
        public PlayerCategory Category
        {
            get { return _category; }
            set
            {
                // Assigning the current value changes nothing, so LastCategory keeps the category
                // from before the last real change.
                if (_category != value)
                {
                    _lastCategory = _category;
                    _category = value;
                    // Transition to LAN clears TranStatus; LAN to Transition does not.
                    if (_lastCategory == PlayerCategory.Transition)
                    {
                        this.TranStatus.Clear();
                    }
                }
            }
        }

        public PlayerCategory LastCategory
        {
            get { return _lastCategory; }
        }

        public OnlineState OnlineStatus
        {
            get
            {
                if (this.Category == PlayerCategory.LAN)
                {
                    if (LanStatus != null)
                    {
                        return LanStatus.OnlineState;
                    }
                }
                else if (this.Category == PlayerCategory.WAN)
                {
                    if (WanStatus != null)
                    {
                        // Every WAN state other than Online is reported as Missing.
                        if (WanStatus.OnlineStatus == WanPlayerOnlineState.Online)
                        {
                            //online
                            return OnlineState.Online;
                        }
                        else
                        {
                            return OnlineState.Missing;
                        }
                    }
                }
                else if (this.Category == PlayerCategory.Transition)
                {
                    // During a transition the LAN state wins whenever a LAN record exists.
                    if (LanStatus != null)
                    {
                        return LanStatus.OnlineState;
                    }
                    else if (WanStatus != null)
                    {
                        if (WanStatus.OnlineStatus == WanPlayerOnlineState.Online)
                        {
                            //online
                            return OnlineState.Online;
                        }
                        else
                        {
                            return OnlineState.Missing;
                        }
                    }
                }
                // Reached for the Unknown category or when the record the category needs is null.
                return OnlineState.Missing;
            }
        }

        public string Name
        {
            get
            {
                if (this.Category == PlayerCategory.LAN)
                {
                    if (LanStatus == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return LanStatus.Name;
                    }
                }
                else if (this.Category == PlayerCategory.WAN)
                {
                    if (WanStatus == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return WanStatus.PlayerName;
                    }
                }
                else if (this.Category == PlayerCategory.Transition)
                {
                    if (LanStatus != null)
                    {
                        return LanStatus.Name;
                    }
                    else if (WanStatus != null)
                    {
                        return WanStatus.PlayerName;
                    }
                }
                return string.Empty;
            }
        }

        public string Model
        {
            get
            {
                // WAN status carries no model data, so WAN players get an empty string here and in
                // the three properties below.
                if (this.Category == PlayerCategory.LAN || this.Category == PlayerCategory.Transition)
                {
                    return LanStatus == null ? string.Empty : LanStatus.Model;
                }
                return string.Empty;
            }
        }

        public string ModelDescription
        {
            get
            {
                if (this.Category == PlayerCategory.LAN || this.Category == PlayerCategory.Transition)
                {
                    return LanStatus == null ? string.Empty : LanStatus.ModelDescription;
                }
                return string.Empty;
            }
        }

        public string PCB
        {
            get
            {
                if (this.Category == PlayerCategory.LAN || this.Category == PlayerCategory.Transition)
                {
                    return LanStatus == null ? string.Empty : LanStatus.PCB;
                }
                return string.Empty;
            }
        }

        public string PCBRevision
        {
            get
            {
                if (this.Category == PlayerCategory.LAN || this.Category == PlayerCategory.Transition)
                {
                    return LanStatus == null ? string.Empty : LanStatus.PCBRevision;
                }
                return string.Empty;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                if (this.Category == PlayerCategory.LAN || this.Category == PlayerCategory.Transition)
                {
                    return LanStatus == null ? string.Empty : LanStatus.FirmwareVersion;
                }
                return string.Empty;
            }
        }

        public string MAC
        {
            get
            {
                var id = this.ID;
                // An empty id returns an empty string without calling the helper.
                return id == Guid.Empty ? string.Empty : SAWebHelper.GetMac(id);
            }
        }

        public JobState JobStatus
        {
            get
            {
                if (this.Category == PlayerCategory.LAN)
                {
                    if (LanStatus != null)
                    {
                        return LanStatus.JobState;
                    }
                }
                else if (this.Category == PlayerCategory.WAN)
                {
                    if (WanStatus != null)
                    {
                        if (!WanStatus.IsProcessing)
                        {
                            // The WAN status has only a processing flag, so any idle WAN player is
                            // reported as Completed.
                            return JobState.Completed;
                        }
                        else
                        {
                            return JobState.Executing;
                        }
                    }
                }
                else if (this.Category == PlayerCategory.Transition)
                {
                    // A transition always reports Executing, whatever its progress or fault state.
                    return JobState.Executing;
                }
                return JobState.None;
            }
        }

        public string Host
        {
            get
            {
                // Host and DeviceType ignore Category and read the LAN record whenever one exists.
                return LanStatus == null ? string.Empty : LanStatus.Host;
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return LanStatus == null ? DeviceType.Unknown : LanStatus.Type;
            }
        }

        public string Message
        {
            get
            {
                if (this.Category == PlayerCategory.LAN)
                {
                    if (LanStatus != null)
                    {
                        return LanStatus.JobStateMessage;
                    }
                }
                else if (this.Category == PlayerCategory.WAN)
                {
                    if (WanStatus != null)
                    {
                        return WanStatus.Description;
                    }
                }
                else if (this.Category == PlayerCategory.Transition)
                {
                    // During a transition the message comes from the transition record rather than
                    // from either status.
                    if (TranStatus != null)
                    {
                        return TranStatus.Description;
                    }
                }
                return string.Empty;
            }
        }

        public int Progress
        {
            get
            {
                if (this.Category == PlayerCategory.LAN)
                {
                    if (LanStatus != null)
                    {
                        return LanStatus.JobProgress;
                    }
                }
                else if (this.Category == PlayerCategory.WAN)
                {
                    if (WanStatus != null)
                    {
                        return WanStatus.JobPercentage;
                    }
                }
                else if (this.Category == PlayerCategory.Transition)
                {
                    if (TranStatus != null)
                    {
                        return TranStatus.Percentage;
                    }
                }
                return 0;
            }
        }

        public bool IsOffline
        {
            get
            {
                // InvalidPassword and Validating count as reachable; Missing and every state not
                // listed count as offline.
                switch (this.OnlineStatus)
                {
                    case OnlineState.Online:
                    case OnlineState.Idle:
                    case OnlineState.InvalidPassword:
                    case OnlineState.Validating:
                        return false;

                    default:
                        return true;
                }
            }
        }

        public LANPlayerStatus LanStatus
        {
            get;
            internal set;
        }

        public WanPlayerStatus WanStatus
        {
            get;
            internal set;
        }

        public TransitionPlayerStatus TranStatus
        {
            get;
            internal set;
        }

        public PlayerStatus2(Guid playerID)
        {
            ID = playerID;
            LanStatus = null;
            WanStatus = null;
            // Created before Category is assigned, because the Category setter may call
            // TranStatus.Clear().
            TranStatus = new TransitionPlayerStatus();
            Category = PlayerCategory.Unknown;
        }
    }

    /// <summary>
    /// Progress, message and error of the current transition; Clear resets all four fields to their
    /// starting values.
    /// </summary>
    public class TransitionPlayerStatus
    {
        public int Percentage
        {
            get;
            internal set;
        }

        public string Description
        {
            get;
            internal set;
        }

        public bool IsFault
        {
            get;
            internal set;
        }

        public Exception LastError
        {
            get;
            internal set;
        }

        public void Clear()
        {
            this.Description = string.Empty;
            this.Percentage = 0;
            this.IsFault = false;
            this.LastError = null;
        }

        public TransitionPlayerStatus()
        {
            // Calling Clear here makes Description start as an empty string rather than null.
            this.Clear();
        }
    }
}
