/*
 * Describes one schedule slot: a daily time window plus a rule for which days it applies, which is
 * either chosen weekdays, chosen days of the month or a date range. It reads and writes that
 * description as XML elements under a given node. Weekday and month-day choices are stored as
 * fixed bool arrays of 7 and 31 entries and exposed as lists that are rebuilt on every get and
 * set. Every property setter calls Notify(null) only when the stored value really changes. Load
 * accepts "1.0.0" data that lacks some elements, and Save writes only the day data that belongs to
 * the current Mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace ZennoLix.Sign.Model
{
    public class TimeSlotSetting : Model.Decorator, ICloneable
    {
        public static readonly string STR_DEFAULT = "Default";

        public static readonly string STR_DEFAULT_SCREENOFF = "DefaultScreenOff";


        public object Clone()
        {
            // DayOfWeek and DayOfMonth go through their setters, which build new arrays, so the
            // clone does not share day arrays with this instance; Content is assigned as it is.
            return new TimeSlotSetting(this.UUID)
            {
                IsDefault = this.IsDefault,
                Name = this.Name,
                Mode = this.Mode,
                DayOfWeek = this.DayOfWeek,
                DayOfMonth = this.DayOfMonth,
                ActTimes = this.ActTimes,
                ActDates = this.ActDates,
                EnableTrigger = this.EnableTrigger,
                Content = this.Content
            };
        }

        private bool _isDefault = false;
        public bool IsDefault
        {
            get { return this._isDefault; }
            set { this._isDefault = value; }
        }

        private string _name = string.Empty;
        private TimeSlotMode _mode = TimeSlotMode.Weekly;
        /// <summary>
        /// The index is the System.DayOfWeek value, 0 for Sunday to 6 for Saturday; all seven days
        /// start enabled.
        /// </summary>
        private bool[] m_WDays = Enumerable.Repeat<bool>(true, 7).ToArray<bool>();
        /// <summary>
        /// The index is the day of the month minus one, covering days 1 to 31; none start enabled.
        /// </summary>
        private bool[] m_MDays = Enumerable.Repeat<bool>(false, 31).ToArray<bool>();
        private struActTimes m_ActTimes = new struActTimes(true, new TimeSpan(0, 0, 0), new TimeSpan(1, 0, 0));      
        private struActDates m_ActDates = new struActDates(DateTime.MinValue, DateTime.MaxValue);
        private bool _enableTrigger = false;

        public TimeSlotSetting()
        {
        }

        public TimeSlotSetting(Guid id)
        {
            this.UUID = id;
        }

        /// <summary>
        /// Gives the copy a new UUID and no Content, so it can sit next to the original as a
        /// separate slot with the same schedule.
        /// </summary>
        public TimeSlotSetting Duplicate()
        {
            var newtimeslotSetting = (TimeSlotSetting)this.Clone();
            newtimeslotSetting.UUID = Guid.NewGuid();
            newtimeslotSetting.Content = null;//we do not copy content
            return newtimeslotSetting;
        }

        /// <summary>
        /// Returns false on missing required elements or unparsable values, but properties read
        /// before that point have already been assigned, so a failed load can leave this instance
        /// partly changed. Bad booleans, times, dates or month-day numbers throw instead of
        /// returning false.
        /// </summary>
        public override bool Load(XmlNode root, CultureInfo culture, string version)
        {
            XmlNode node = root.SelectSingleNode("isDefault");
            if (node != null)
            {
                this.IsDefault = Convert.ToBoolean(node.InnerText);
            }
            else if(version == "1.0.0")
            {
                this.IsDefault = true;
            }
            else
            {
                return false;
            }

            node = null;
            node = root.SelectSingleNode("id");
            if (node == null)
            {
                // Under "1.0.0", a missing id keeps the UUID this instance already has.
                if (version != "1.0.0")
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    this.UUID = new Guid(node.InnerText);
                }
                catch
                {
                    return false;
                }
            }

            node = root.SelectSingleNode("name");
            if (node == null)
            {
                // Without a name element, the name is taken from a "name" attribute on root.
                this.Name = root.Attributes["name"].Value;
            }
            else
            {
                this.Name = node.InnerText;
            }

            XmlNode timesettingNode = null;
            timesettingNode = root.SelectSingleNode("timesetting");
            if (timesettingNode == null)
            {
                return false;
            }

            // A fresh value is filled here, so elements absent from the XML take the parameterless
            // constructor's values rather than the field initializer's.
            struActTimes acttimes = new struActTimes();
            node = timesettingNode.SelectSingleNode("alltimes");
            if (node != null)
            {
                acttimes.AllTimes = Convert.ToBoolean(node.InnerText);
            }

            node = timesettingNode.SelectSingleNode("begintime");
            if (node != null)
            {
                acttimes.BeginTime = TimeSpan.Parse(node.InnerText, culture);
            }

            node = timesettingNode.SelectSingleNode("endtime");
            if (node != null)
            {
                acttimes.EndTime = TimeSpan.Parse(node.InnerText, culture);
            }

            this.ActTimes = acttimes;

            node = timesettingNode.SelectSingleNode("mode");
            // Only "1.0.0" may omit mode, and it then defaults to Weekly.
            if (node == null)
            {
                if ("1.0.0" == version)
                {
                    this.Mode = TimeSlotMode.Weekly;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                TimeSlotMode mode;
                // This TryParse overload is case-sensitive and also accepts numeric text; Save
                // writes the enum name.
                if (!Enum.TryParse<TimeSlotMode>(node.InnerText, out mode))
                {
                    return false;
                }

                this.Mode = mode;
            }

            switch (this.Mode)
            {               
                case TimeSlotMode.Weekly:
                    {
                        node = timesettingNode.SelectSingleNode("days");
                        if (node == null)
                        {
                            return false;
                        }
                        var weekdays = new List<DayOfWeek>();
                        foreach (var day in node.InnerText.Split(new char[] { ',' }))
                        {
                            // IsDefined with a string needs an exact, case-sensitive name such as
                            // "Monday", which is what Save writes; numbers or "monday" fail the
                            // load.
                            if (!Enum.IsDefined(typeof(DayOfWeek), day))
                            {
                                return false;
                            }


                            weekdays.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), day));
                        }
                        this.DayOfWeek = weekdays;
                    }
                    break;
                case TimeSlotMode.Monthly:
                    {
                        node = timesettingNode.SelectSingleNode("mdays");
                        if (node == null)
                        {
                            return false;
                        }
                        var dayOfMonth = new List<int>();
                        // Empty entries are dropped, e.g. "1,,15" gives days 1 and 15.
                        foreach (var day in node.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Non-numeric text throws here rather than returning false.
                            // Values above 31 pass this check and are then dropped by the
                            // DayOfMonth setter.
                            int d = Convert.ToInt32(day);
                            if (d <= 0)
                            {
                                return false;
                            }
                            dayOfMonth.Add(d);
                        }
                        this.DayOfMonth = dayOfMonth;
                    }
                    break;
                case TimeSlotMode.SpecificDay:
                    {
                        // A missing begindate or enddate leaves that field at the value of a
                        // freshly constructed struActDates, not at the MinValue/MaxValue default
                        // range.
                        struActDates SpecificDay = new struActDates();
                        node = timesettingNode.SelectSingleNode("begindate");
                        if (node != null)
                        {
                            SpecificDay.BeginDate = Convert.ToDateTime(node.InnerText, culture);
                        }

                        node = timesettingNode.SelectSingleNode("enddate");
                        if (node != null)
                        {
                            SpecificDay.EndDate = Convert.ToDateTime(node.InnerText, culture);
                        }

                        this.ActDates = SpecificDay;
                    }
                    break;
            }

            // enabletrigger is optional in every version; when it is absent, the current value
            // stays.
            node = timesettingNode.SelectSingleNode("enabletrigger");
            if (node != null)
            {
                this.EnableTrigger = Convert.ToBoolean(node.InnerText);
            }

            return true;
        }

        /// <summary>
        /// Writes isDefault, name, id and a timesetting element, which Load reads back by element
        /// name. Day data for modes other than the current one is not saved.
        /// </summary>
        public override void Save(XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
            XmlNode elem = xmldoc.CreateElement("isDefault");
            elem.InnerText = this.IsDefault.ToString();
            root.AppendChild(elem);

            elem = xmldoc.CreateElement("name");
            // CDATA keeps the name text as written; Load reads it back through InnerText.
            elem.AppendChild(xmldoc.CreateCDataSection(this.Name));
            root.AppendChild(elem);

            elem = xmldoc.CreateElement("id");
            elem.InnerText = this.UUID.ToString();
            root.AppendChild(elem);

            XmlNode timesettingNode = xmldoc.CreateElement("timesetting");
            XmlNode settingnode = null;

            settingnode = xmldoc.CreateElement("alltimes");
            settingnode.InnerText = this.ActTimes.AllTimes.ToString();
            timesettingNode.AppendChild(settingnode);

            settingnode = xmldoc.CreateElement("begintime");
            // "c" is the invariant constant format, e.g. 01:30:00, which TimeSpan.Parse reads
            // back.
            settingnode.InnerText = this.ActTimes.BeginTime.ToString("c", culture);
            timesettingNode.AppendChild(settingnode);

            settingnode = xmldoc.CreateElement("endtime");
            settingnode.InnerText = this.ActTimes.EndTime.ToString("c", culture);
            timesettingNode.AppendChild(settingnode);

            settingnode = xmldoc.CreateElement("mode");
            settingnode.InnerText = this.Mode.ToString();
            timesettingNode.AppendChild(settingnode);

            switch (this.Mode)
            {
                case TimeSlotMode.Weekly:
                    settingnode = xmldoc.CreateElement("days");
                    // Joins enum names, e.g. "Monday,Friday", which matches the name check in
                    // Load.
                    settingnode.InnerText = string.Join(",", this.DayOfWeek);
                    timesettingNode.AppendChild(settingnode);
                    break;
                case TimeSlotMode.Monthly:
                    settingnode = xmldoc.CreateElement("mdays");
                    // Joins the 1-based day numbers, e.g. "1,15".
                    settingnode.InnerText = string.Join(",", this.DayOfMonth);
                    timesettingNode.AppendChild(settingnode);
                    break;

                case TimeSlotMode.SpecificDay:
                    settingnode = xmldoc.CreateElement("begindate");
                    // Uses the short date pattern of the given culture; Load must get the same
                    // culture to parse it back, and the time of day is dropped.
                    settingnode.InnerText = this.ActDates.BeginDate.ToString("d", culture);
                    timesettingNode.AppendChild(settingnode);

                    settingnode = xmldoc.CreateElement("enddate");
                    settingnode.InnerText = this.ActDates.EndDate.ToString("d", culture);
                    timesettingNode.AppendChild(settingnode);
                    break;
            }

            settingnode = xmldoc.CreateElement("enabletrigger");
            settingnode.InnerText = this.EnableTrigger.ToString();
            timesettingNode.AppendChild(settingnode);
            root.AppendChild(timesettingNode);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _assign_datamember_value<string>(ref this._name, ref value);
            }
        }

        public TimeSlotMode Mode
        {
            get { return _mode; }
            set
            {
                _assign_datamember_value<TimeSlotMode>(ref this._mode, ref value);
            }
        }

        public List<DayOfWeek> DayOfWeek
        {
            // Builds a new list from the array on every call, so editing the returned list changes
            // nothing; assign a list back to change the days.
            get
            {
                var weekdays = new List<DayOfWeek>();
                for (int i = 0; i < m_WDays.Length; ++i)
                {
                    if (m_WDays[i]) weekdays.Add((DayOfWeek)i);
                }
                return weekdays;
            }
            set
            {
                // Starts from all false, so days not in value are turned off, and duplicates in
                // value are harmless; Notify runs only when the resulting set differs.
                var days = Enumerable.Repeat<bool>(false, m_WDays.Count<bool>()).ToArray<bool>();
                foreach (DayOfWeek d in value)
                {
                    days[(int)d] = true;
                }
                if (!days.SequenceEqual<bool>(m_WDays))
                {
                    m_WDays = days;
                    Notify(null);
                }
            }
        }

        public List<int> DayOfMonth
        {
            get
            {
                var dayofmonths = new List<int>();
                for (int i = 0; i < m_MDays.Length; ++i)
                {
                    if (m_MDays[i]) dayofmonths.Add(i + 1);
                }
                return dayofmonths;
            }
            set
            {
                bool[] days = Enumerable.Repeat<bool>(false, m_MDays.Count<bool>()).ToArray<bool>();
                foreach (int dayofmonth in value)
                {
                    // Days above 31 are skipped, and callers must pass values of at least 1, which
                    // Load checks; e.g. [1, 15, 40] sets entries 0 and 14.
                    if (dayofmonth <= m_MDays.Count<bool>())
                        days[dayofmonth - 1] = true;
                }

                if (!days.SequenceEqual<bool>(m_MDays))
                {
                    m_MDays = days;
                    Notify(null);
                }
            }
        }

        public struActTimes ActTimes
        {
            get { return m_ActTimes; }

            set
            {
                _assign_datamember_value<struActTimes>(ref m_ActTimes, ref value);
            }
        }

        public struActDates ActDates
        {
            get { return m_ActDates; }
            set
            {
                _assign_datamember_value<struActDates>(ref m_ActDates, ref value);
            }
        }

        public bool EnableTrigger
        {
            get { return this._enableTrigger; }
            set
            {
                _assign_datamember_value<bool>(ref this._enableTrigger, ref value);
            }
        }
        
        /// <summary>
        /// Compares with Equals, so for the value types used here Notify fires only on a real
        /// change of value; member must not be null when this is called.
        /// </summary>
        private void _assign_datamember_value<T>(ref T member, ref T newvalue)
        {
            if (!member.Equals(newvalue))
            {
                member = newvalue;
                this.Notify(null);
            }
        }
    }
}
