/*
 * Wraps a TimeSlotSetting. Getters return defaults when no setting is held, and setters write
 * straight to the setting. Time-of-day and date values live in the struct values struActTimes and
 * struActDates, so each of those setters builds a whole new struct from the new value plus the
 * current other fields. IsScreenOff is stored only in this wrapper, not in the setting. Duplicate
 * builds a new slot with a fresh Guid and copies every value across.
 */
using ZennoLix.Sign.Model;
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Utility
{
    public class TimeSlotInfo
    {
        TimeSlotSetting _setting;
        /// <summary>
        /// Not part of TimeSlotSetting, so it is lost when only the setting is kept, and a slot
        /// built from a setting always starts with it false.
        /// </summary>
        private bool _isScreenOff;

        public bool IsScreenOff
        {
            get { return _isScreenOff; }
            set { _isScreenOff = value; }
        }

        public Guid UUID
        {
            get
            {
                return _setting == null ? Guid.Empty : _setting.UUID;
            }
        }

        public bool IsDefault
        {
            get { return _setting == null ? false : _setting.IsDefault; }
        }

        public string Name
        {
            get { return _setting == null ? string.Empty : _setting.Name; }
            set { _setting.Name = value; }
        }

        public TimeSlotMode ScheduleType
        {
            get { return _setting == null ? TimeSlotMode.Weekly : _setting.Mode; }
            set { _setting.Mode = value; }
        }

        public bool AllTimes
        {
            get { return _setting == null ? false : _setting.ActTimes.AllTimes; }
            // Because the struct is rebuilt, setting AllTimes keeps the current BeginTime and
            // EndTime. The same holds for BeginTime and EndTime below.
            set { _setting.ActTimes = new struActTimes(value, BeginTime, EndTime); }
        }

        public TimeSpan BeginTime
        {
            get { return _setting == null ? new TimeSpan(0, 0, 0) : _setting.ActTimes.BeginTime; }
            set { _setting.ActTimes = new struActTimes(AllTimes, value, EndTime); }
        }

        public TimeSpan EndTime
        {
            // The default of 24 hours marks the end of a whole day, paired with a default begin of
            // 0.
            get { return _setting == null ? new TimeSpan(24, 0, 0) : _setting.ActTimes.EndTime; }
            set { _setting.ActTimes = new struActTimes(AllTimes, BeginTime, value); }
        }

        public List<DayOfWeek> WorkWDay
        {
            // With a setting, this returns the setting's own list, so adding to it changes the
            // slot. Without a setting, each call returns a new empty list and additions are lost.
            get { return _setting == null ? new List<DayOfWeek>() : _setting.DayOfWeek; }
            set { _setting.DayOfWeek = value; }
        }

        public List<int> WorkMDay
        {
            get { return _setting == null ? new List<int>() : _setting.DayOfMonth; }
            set { _setting.DayOfMonth = value; }
        }

        public DateTime BeginDate
        {
            get { return _setting == null ? DateTime.Today : _setting.ActDates.BeginDate; }
            set { _setting.ActDates = new struActDates(value, EndDate); }
        }

        public DateTime EndDate
        {
            get { return _setting == null ? DateTime.Today : _setting.ActDates.EndDate; }
            set { _setting.ActDates = new struActDates(BeginDate, value); }
        }

        public bool EnableTrigger
        {
            get { return _setting == null ? false : _setting.EnableTrigger; }
            // The setter is internal, so code outside this assembly can read the trigger flag but
            // not change it through this wrapper.
            internal set { _setting.EnableTrigger = value; }
        }

        public TimeSlotInfo(Guid id)
        {
            _setting = new TimeSlotSetting(id);
        }

        public TimeSlotInfo(TimeSlotSetting t)
        {
            // Wraps a clone of t, so edits through this object do not write into t itself.
            _setting = t.Clone() as TimeSlotSetting;
        }

        public TimeSlotInfo Duplicate()
        {
            // The new slot gets a fresh Guid, so it never shares an identity with its source.
            TimeSlotInfo timeSlot = new TimeSlotInfo(Guid.NewGuid());
            
            // The name is copied only from a non-default slot. Duplicating the default slot leaves
            // the name that a new TimeSlotSetting starts with.
            if (!IsDefault)
                timeSlot.Name = Name; 

            timeSlot.IsScreenOff = IsScreenOff;
            timeSlot.ScheduleType = ScheduleType;
            // Each of these three assignments rebuilds struActTimes from the latest values. After
            // all three, the struct holds the source's AllTimes, BeginTime and EndTime; the same
            // happens for the dates below.
            timeSlot.AllTimes = AllTimes;
            timeSlot.BeginTime = BeginTime;
            timeSlot.EndTime = EndTime;
            // Copies the weekday and month-day lists into new instances, so the duplicate and the
            // source keep separate lists.
            timeSlot.WorkWDay = new List<DayOfWeek>(WorkWDay);
            timeSlot.WorkMDay = new List<int>(WorkMDay);
            timeSlot.BeginDate = BeginDate;
            timeSlot.EndDate = EndDate;
            // Allowed here because the internal setter is visible inside this class.
            timeSlot.EnableTrigger = EnableTrigger;
            return timeSlot;
        }
    }   
}
