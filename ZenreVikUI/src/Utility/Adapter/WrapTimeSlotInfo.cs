/*
 * Wraps one schedule time slot for display in a list, turning its fields into localized text, an
 * icon path and a next-occurrence time used for ordering. Text properties fetch strings from the
 * language manager on each read, and CultureChange re-raises their notifications after a language
 * switch. OccurDateTime and IsExpired keep their initial values, MaxValue and false, until
 * UpdateOcurrDateTime is called with a current time. CompareTo orders non-default slots by that
 * time, so an order only reflects the time last passed in.
 */
namespace ZenreVik.UI.Utility.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using ZennoLix.Sign.Manager.Utility;
    using ZennoLix.Sign.Model;
    using ZennoLix.Sign.Utility;

    public class WrapTimeSlotInfo : INotifyPropertyChanged, IComparable
    {
        #region Data Members e
        /// <summary>
        /// Stays at MaxValue until UpdateOcurrDateTime runs, which places slots that were never
        /// updated, or have no next occurrence, last by time.
        /// </summary>
        DateTime _occurDateTime = DateTime.MaxValue;
        #endregion

        #region CTOR
        public WrapTimeSlotInfo(TimeSlotInfo info)
        {
            this._content = info;
        }
        #endregion

        #region Custom APIs
        public TimeSlotInfo Content
        {
            get { return this._content; }
        }


        // For UpdtaeInformationList.
        private TimeSlotInfo _content = null;
        /// <summary>
        /// Backing flag for HasExtraInfo. It is kept apart from whether _extraInfo is set.
        /// </summary>
        private bool _useExtrainfo = false;
        private WrapTimeSlotInfo _extraInfo = null;
        public bool HasExtraInfo
        {
            get { return _useExtrainfo; }
            set
            {
                // Notifies only on a real change.
                if (this._useExtrainfo != value)
                {
                    this._useExtrainfo = value;
                    OnPropertyChanged("HasExtraInfo");
                }
            }
        }

        public WrapTimeSlotInfo ExtraInfo
        {
            get { return _extraInfo; }
            set 
            {
                // Notifies on every assignment, even when the same instance is assigned again.
                _extraInfo = value;
                OnPropertyChanged("ExtraInfo");
            }
        }

        public bool IsDefault
        {
            get { return _content.IsDefault; }
        }

        public bool IsScreenOff
        {
            get { return _content.IsScreenOff; }
            set 
            {
                // ContentTypeImagePath is notified because the icon depends on this flag.
                if (this._content.IsScreenOff != value)
                {
                    this._content.IsScreenOff = value;
                    this.OnPropertyChanged("ContentTypeImagePath");
                }
            }
        }
            
        public string Name
        {
            get 
            {
                // Default or Screen-off schedule name.
                string name = _content.Name;
                // Default slots show a fixed localized name instead of the stored one, chosen by
                // the screen-off flag.
                if (_content.IsDefault)
                {
                    if (!_content.IsScreenOff)
                        name = ManagerService.LangManager.Text("Header.Schedule.Default");
                    else
                        name = ManagerService.LangManager.Text("Header.ScreenOff");
                }

                return name; 
            }

            set 
            {
                // Names of default slots cannot be changed, so writes to them are ignored.
                if (_content.IsDefault)
                    return;

                _content.Name = value; 
            }
        }

        public string DisplayName
        {
            get
            {
                string name = this.Name;
                // A null or empty name is shown as a localized placeholder.
                if (string.IsNullOrEmpty(name))
                    name = ManagerService.LangManager.Text("Header.EmptyEventName");

                return name;
            }
        }

        public string ContentType
        {
            get
            {
                string content_type = string.Empty;
                if (!_content.IsScreenOff)
                    content_type = ManagerService.LangManager.Text("Header.PresentationPlayback");
                else
                    content_type = ManagerService.LangManager.Text("Header.ScreenOff");

                return content_type;
            }
        }

        public string ContentTypeImagePath
        {
            get
            {
                // The default check comes first, so a default screen-off slot shows the default
                // icon.
                if (_content.IsDefault)
                    return "pack://application:,,,/AppData/images/icon_default_schedule.png";

                if (_content.IsScreenOff)
                    return "pack://application:,,,/AppData/images/icon_screen_off.png";

                return "pack://application:,,,/AppData/images/icon_calendar.png";
            }
        }

        public string ActiveTime
        {
            get
            {
                string active_time = string.Empty;
                if (_content.AllTimes)
                {
                    active_time = ManagerService.LangManager.Text("Header.Schedule.ActTime.AllDay");
                }
                else
                {
                    // Formats the TimeSpan hours and minutes as two digits each, with the
                    // backslash escaping the colon in the custom format. For 9:05 to 17:30 this
                    // gives "09:05 - 17:30".
                    active_time =
                        string.Format("{0} - {1}",
                        _content.BeginTime.ToString("hh\\:mm"),
                        _content.EndTime.ToString("hh\\:mm"));
                }

                return active_time;
            }
        }

        public string ActiveDate
        {
            get
            {
                string active_date = string.Empty;
                switch (_content.ScheduleType)
                { 
                    case TimeSlotMode.Weekly:
                    {
                        List<DayOfWeek> workWDay = _content.WorkWDay;
                        var raw_Wday = new List<int>();
                        foreach(DayOfWeek wday in workWDay)
                        {
                            // Sunday becomes 7, so the numbers run from Monday as 1 to Sunday as 7
                            // instead of starting at Sunday as 0.
                            if (wday == DayOfWeek.Sunday) { raw_Wday.Add(7); }
                            else{ raw_Wday.Add((int)wday); }
                        }
                        string show_Wday = CommonAPIs.ConvertToRangeExpansion(raw_Wday);
                        // Each digit from 1 to 7 left in the range text is swapped for its
                        // localized day name, in order from Monday to Sunday.
                        if (show_Wday.Contains("1")) { show_Wday = show_Wday.Replace("1", ManagerService.LangManager.Text("Header.Mon")); }
                        if (show_Wday.Contains("2")) { show_Wday = show_Wday.Replace("2", ManagerService.LangManager.Text("Header.Tue")); }
                        if (show_Wday.Contains("3")) { show_Wday = show_Wday.Replace("3", ManagerService.LangManager.Text("Header.Wed")); }
                        if (show_Wday.Contains("4")) { show_Wday = show_Wday.Replace("4", ManagerService.LangManager.Text("Header.Thu")); }
                        if (show_Wday.Contains("5")) { show_Wday = show_Wday.Replace("5", ManagerService.LangManager.Text("Header.Fri")); }
                        if (show_Wday.Contains("6")) { show_Wday = show_Wday.Replace("6", ManagerService.LangManager.Text("Header.Sat")); }
                        if (show_Wday.Contains("7")) { show_Wday = show_Wday.Replace("7", ManagerService.LangManager.Text("Header.Sun")); }
                        // The localized template receives the day text as its {0} argument.
                        active_date = string.Format(ManagerService.LangManager.Text("Header.Schedule.ActDate.EveryWeek"), show_Wday);
                       
                        break;
                    }
                    case TimeSlotMode.Monthly:
                    {
                        List<int> workMDay = _content.WorkMDay;
                        // Month days go into the range text as plain numbers, without names.
                        string raw_Mday = CommonAPIs.ConvertToRangeExpansion(workMDay);
                        active_date = string.Format(ManagerService.LangManager.Text("Header.Schedule.ActDate.EveryMonth"), raw_Mday);
                       
                        break;
                    }
                    case TimeSlotMode.SpecificDay:{
                        // Both dates use the invariant short date pattern, MM/dd/yyyy, whatever
                        // the UI language is.
                        active_date = string.Format("{0} {1} {2} {3}",
                                            ManagerService.LangManager.Text("Header.From"),
                                            _content.BeginDate.ToString("d", System.Globalization.CultureInfo.InvariantCulture),
                                            ManagerService.LangManager.Text("Header.To"),
                                            _content.EndDate.ToString("d", System.Globalization.CultureInfo.InvariantCulture));
                        
                        break;
                    }
                }

                return active_date;
            }
        }

        public string EventType
        {
            get
            {
                // Stays empty for any schedule type other than the three handled.
                string type = string.Empty;
                
                switch (_content.ScheduleType)
                {
                    case TimeSlotMode.Weekly:
                        type = ManagerService.LangManager.Text("Header.Schedule.Type.Weekly");
                        break;
                    case TimeSlotMode.Monthly:
                        type = ManagerService.LangManager.Text("Header.Schedule.Type.Monthly");
                        break;
                    case TimeSlotMode.SpecificDay:
                        type = ManagerService.LangManager.Text("Header.Schedule.Type.SpecificDay");
                        break;
                }

                return type;
            }
        }

        public DateTime OccurDateTime 
        {
            get { return this._occurDateTime; }  
        }

		bool _isExpired = false;
        public bool IsExpired
        {
            get 
            {
                return _isExpired;
            }
        }

        /// <summary>
        /// A slot is expired when its next occurrence lies before now. Of the branches below, only
        /// SpecificDay can return such a time.
        /// </summary>
        public void UpdateOcurrDateTime(DateTime now)
        {
            this._occurDateTime = _getOcuurDateTime(now);
            this._isExpired = _occurDateTime < now;
        }

        /// <summary>
        /// Returns now while the slot is active and the start of its next window otherwise. It
        /// returns MaxValue when no occurrence can be found.
        /// </summary>
        private DateTime _getOcuurDateTime(DateTime now)
        {
            TimeSlotInfo si = this.Content;
            switch (si.ScheduleType)
            {
                case TimeSlotMode.Weekly:
                    {
                        List<DayOfWeek> wd = si.WorkWDay;
                        if (wd.Count <= 0)
                            return DateTime.MaxValue;
                        // wd[0] is the fallback when no listed day remains this week. The loop
                        // below takes the first match in list order.
                        DayOfWeek dw = wd[0];
                        // Takes the first listed weekday after today, or today while its window
                        // has not ended, and falls back to wd[0] for next week. For example, today
                        // Wednesday (3) with [Mon(1), Fri(5)] gives Friday, and with [Mon] gives
                        // Monday.
                        foreach (DayOfWeek w in wd)
                        {
                            if (w > now.DayOfWeek || (w == now.DayOfWeek && (si.AllTimes || si.EndTime > now.TimeOfDay)))
                            {
                                dw = w;
                                break;
                            }
                        }

                        // Midnight today; the steps below add days and the begin time to it.
                        DateTime dest = new DateTime(now.Year, now.Month, now.Day);
                        if (now.DayOfWeek == dw)
                        {
                            // On the chosen day an all-day slot is active now. Otherwise the slot
                            // is upcoming before BeginTime and active inside its window. Once the
                            // window has ended it moves a week ahead, which happens when the
                            // fallback wd[0] is today.
                            if (si.AllTimes)
                                return now;
                            else
                                if (si.BeginTime > now.TimeOfDay)
                                    return new DateTime(now.Year, now.Month, now.Day).Add(si.BeginTime);
                                else if ((si.BeginTime <= now.TimeOfDay) && (si.EndTime > now.TimeOfDay))
                                    return now;
                                else
                                    dest = dest.AddDays(7);
                        }
                        else
                        {
                            // Days forward to dw, wrapped into 0 to 6. For example, from Friday
                            // (5) to Monday (1) gives (1 - 5 + 7) % 7 = 3.
                            int days_offset = ((int)dw - (int)dest.DayOfWeek + 7) % 7;
                            dest = dest.AddDays(days_offset);
                        }
                        // All-day slots start at midnight of their day.
                        if (!si.AllTimes)
                            dest = dest.Add(si.BeginTime);
                        return dest;
                    }

                case TimeSlotMode.Monthly:
                    {
                        var monthDays = si.WorkMDay;
                        if (monthDays.Count <= 0)
                            return DateTime.MaxValue;
                        // Searches this month and then next month only. If neither gives a date,
                        // the switch falls through to MaxValue.
                        var start_date = new DateTime(now.Year, now.Month, 1);
                        for (int t = 0; t < 2; t++)
                        {
                            foreach (int d in monthDays)
                            {
                                // Days beyond the month's length are skipped; for example, day 30
                                // is not used in February.
                                if (d <= DateTime.DaysInMonth(start_date.Year, start_date.Month))
                                {
                                    DateTime occurDT = new DateTime(start_date.Year, start_date.Month, d);
                                    // Today counts only for an all-day slot, before BeginTime, or
                                    // inside the window. Once today's window has ended, the loop
                                    // moves on to later days.
                                    if (occurDT == now.Date)
                                    {
                                        if (si.AllTimes)
                                            return occurDT.Add(now.TimeOfDay);
                                        else
                                            if (si.BeginTime > now.TimeOfDay)
                                                return occurDT.Add(si.BeginTime);
                                            else if ((si.BeginTime <= now.TimeOfDay) && (si.EndTime > now.TimeOfDay))
                                                return occurDT.Add(now.TimeOfDay);
                                    }
                                    else if (occurDT > now.Date)
                                    {
                                        // The first later day in list order is returned, at its
                                        // begin time or at midnight when the slot is all-day.
                                        if (!si.AllTimes)
                                            occurDT = occurDT.Add(si.BeginTime);
                                        return occurDT;
                                    }
                                }
                            }

                            // Moves to the first day of next month for the second pass.
                            start_date = start_date.AddMonths(1);
                        }
                        break;
                    }
                case TimeSlotMode.SpecificDay:
                    {
                        // While today lies inside the date range, the slot is active now unless
                        // today is the last day. On the last day the time window decides.
                        if (si.EndDate >= now.Date && si.BeginDate <= now.Date)
                        {
                            if (si.AllTimes)
                                return now;
                            if (si.EndDate > now.Date)
                                return now;
                            if (si.BeginTime > now.TimeOfDay)
                                return new DateTime(now.Year, now.Month, now.Day).Add(si.BeginTime);
                            if ((si.BeginTime <= now.TimeOfDay) && (si.EndTime > now.TimeOfDay))
                                return now;
                        }
                        // Outside the range, or after the window on the last day, the start of the
                        // range is returned. For a range that has already ended this time is in
                        // the past, which marks the slot expired.
                        DateTime dt = si.BeginDate;
                        if (!si.AllTimes)
                            dt = dt.Add(si.BeginTime);
                        return dt;
                    }
                default:
                    break;
            }
            // Reached by Monthly when neither month gave a day, and by any other schedule type.
            return DateTime.MaxValue;
        }
        
        #endregion

        #region Observer Interface
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public void CultureChange()
        {
            // Re-raises the properties that read localized strings, so bindings fetch them again
            // in the new language.
            OnPropertyChanged("Name");
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("ContentType");
            OnPropertyChanged("Mode");
            OnPropertyChanged("ActiveTime");
            OnPropertyChanged("ActiveDate");
            OnPropertyChanged("EventType");
            OnPropertyChanged("ExtraInfo");
        }

        #region IComparable implementation
        /// <summary>
        /// Non-default slots sort by next occurrence. Between a default and a non-default slot, the
        /// default one comes first. Among defaults, screen-off comes after the others.
        /// </summary>
        public int CompareTo(object obj)
        {
            WrapTimeSlotInfo other = obj as WrapTimeSlotInfo;
            // Anything that is not a WrapTimeSlotInfo, null included, sorts after this one.
            if (other == null)
                return -1;
            if (Object.ReferenceEquals(this, other))
                return 0;

            // normal schedule with normal schedule.
            if (!this.IsDefault && !other.IsDefault)
            {
                // The earlier occurrence comes first. On equal times the slot with the larger
                // TimeSlotMode value comes first, because the comparison below is negated.
                if (this.OccurDateTime != other.OccurDateTime)
                    return this.OccurDateTime.CompareTo(other.OccurDateTime);

                // event 優先序高於 cycle
                return -1 * this.Content.ScheduleType.CompareTo(other.Content.ScheduleType);
            }

            // default schedule with default schedule (仍要判斷 IsScreenOff).
            if (this.IsDefault == other.IsDefault)
            { 
                // screen-off schedule 永遠放在最低優先度.    
                if (this.IsScreenOff != other.IsScreenOff)
                { 
                    // Between two default slots, the screen-off one sorts after the other.
                    if(this.IsScreenOff)
                        return 1;
                    else
                        return -1;    
                }

                return 0;
            }

            // default 最低優先度.      
            if (this.IsDefault)
                return -1;
            else
                return 1;
        }
        #endregion
    }
}
