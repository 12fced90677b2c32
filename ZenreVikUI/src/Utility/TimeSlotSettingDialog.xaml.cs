/*
 * Edits one time slot in a dialog. InitInfo must be called after construction to attach the
 * WrapTimeSlotInfo, seed the four time pickers and fill the schedule controls from the stored
 * content. While the dialog is open, the checkbox, radio, text and date handlers raise OKIsEnable
 * so the OK state is re-evaluated, and the time and date handlers adjust paired pickers. On OK the
 * name is checked against the list passed to the constructor, then _updateInfo writes the control
 * values back into the same object that callers read through Info. For a default slot, only its
 * screen-off window is taken from the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager.Utility;
using ZenreVik.UI.Utility.Adapter;


namespace ZenreVik.UI.Utility
{
    public partial class TimeSlotSettingDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// IsCreateMode and OKIsEnable are computed on each read, so their listeners see new values
        /// only when their names are raised through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Depends on _mode, which only InitInfo sets, so InitInfo raises this name right after
        /// assigning it.
        /// </summary>
        public bool IsCreateMode{ get{ return _mode == EditMode.Create;} }

        /// <summary>
        /// Names already in use. A null list skips the duplicate check in OKCancel_OkClick. The
        /// list is held by reference, so the caller's list is what gets searched.
        /// </summary>
        private List<string> _existTimeslotNames;

        public TimeSlotSettingDialog(List<string> existTimeslotNames=null)
        {
            InitializeComponent();
            this._existTimeslotNames = existTimeslotNames;
        }

        public enum EditMode
        {
            Create,
            Modify
        };

        #region Info
        private WrapTimeSlotInfo _info;
        private EditMode _mode;
        /// <summary>
        /// Until this runs, Info is null, OKIsEnable returns false and _updateInfo returns false.
        /// </summary>
        public void InitInfo(WrapTimeSlotInfo info, EditMode mode)
        {
            this._info = info;
            this._mode = mode;
            this.OnPropertyChanged("IsCreateMode");
            this.OnPropertyChanged("OKIsEnable");

            // A missing ExtraInfo is replaced by a placeholder with a fresh Guid and AllTimes off,
            // so the screen-off pickers below have times to read. HasExtraInfo stays false to mark
            // it as not real, and for a default slot _updateInfo drops it again if the screen-off
            // box is left unchecked.
            if(this._info.ExtraInfo == null)
            {
                this._info.HasExtraInfo = false;
                
                TimeSlotInfo extraInfo = new TimeSlotInfo(Guid.NewGuid());
                extraInfo.AllTimes = false;
                this._info.ExtraInfo = new WrapTimeSlotInfo(extraInfo);
            }

            // Other controls can bind to this object through the DataContext, while the four time
            // pickers are filled by hand from the content.
            this.DataContext = this._info;
            this.timeBegin2.Value = this._info.Content.BeginTime;
            this.timeEnd2.Value = this._info.Content.EndTime;
            this.timeScreenOffBegin2.Value = this._info.ExtraInfo.Content.BeginTime;
            this.timeScreenOffEnd2.Value = this._info.ExtraInfo.Content.EndTime;

            this._updateUIScheduleTypeDetail();
        }

        public WrapTimeSlotInfo Info { get { return _info; } }

        /// <summary>
        /// Computed on each read, so the click and text handlers raise OKIsEnable to refresh the OK
        /// button. Only the Weekly, Monthly and SpecificDay choices are checked.
        /// </summary>
        public bool OKIsEnable
        {
            get
            {
                // Before InitInfo attaches a slot there is nothing to save, so OK stays off.
                if (Info == null)
                    return false;

                bool canOk = true;
                if (this.radioBtnWeekly.IsChecked == true)
                {
                    List<DayOfWeek> wdays = _getCheckedWDay();
                    canOk &= (wdays.Count > 0);
                }
                else if (this.radioBtnMonthly.IsChecked == true)
                {
                    // Every parsed day must lie in 1..31. For example, days parsed as {5, 32}
                    // disable OK, and so does text that parses to an empty list.
                    List<int> days = _getEnteredMDay();
                    canOk &= (days.Count > 0);
                    foreach(int d in days)
                        canOk &= (d > 0 && d <= 31);
                }
                else if (this.radioBtnSpecificDay.IsChecked == true)
                {
                    // Only the presence of both dates is checked here; _adjustDate keeps them in
                    // order.
                    canOk &= (this.pickerDateBegin.SelectedDate != null && this.pickerDateEnd.SelectedDate != null);
                }

                return canOk;
            }
        }

        private void _updateUIScheduleTypeDetail()
        {
            if (Info == null)
                return;

            // A default slot has no schedule detail, so the weekly, monthly and date controls keep
            // the values they already have.
            if (Info.Content.IsDefault)
                return;

            switch (Info.Content.ScheduleType)
            {
                case TimeSlotMode.Weekly:
                    {
                        List<DayOfWeek> wdays = Info.Content.WorkWDay;
                        this.ckSun.IsChecked = wdays.Contains(DayOfWeek.Sunday);
                        this.ckMon.IsChecked = wdays.Contains(DayOfWeek.Monday);
                        this.ckTue.IsChecked = wdays.Contains(DayOfWeek.Tuesday);
                        this.ckWed.IsChecked = wdays.Contains(DayOfWeek.Wednesday);
                        this.ckThu.IsChecked = wdays.Contains(DayOfWeek.Thursday);
                        this.ckFri.IsChecked = wdays.Contains(DayOfWeek.Friday);
                        this.ckSat.IsChecked = wdays.Contains(DayOfWeek.Saturday);
                    }
                    break;
                case TimeSlotMode.Monthly:
                    {
                        List<int> mdays = Info.Content.WorkMDay;
                        // The stored list is turned into text by the counterpart of
                        // ParseRangeExpansion, which _getEnteredMDay uses to read the text back.
                        this.tbMonthlyDay.Text = CommonAPIs.ConvertToRangeExpansion(mdays);
                    }
                    break;
                case TimeSlotMode.SpecificDay:
                    {
                        this.pickerDateBegin.SelectedDate = Info.Content.BeginDate;
                        this.pickerDateEnd.SelectedDate = Info.Content.EndDate;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false only when no info is attached; OKCancel_OkClick passes that straight to
        /// DialogResult.
        /// </summary>
        private bool _updateInfo()
        {
            if (Info == null)
                return false;

            // For a default slot, only the screen-off window is written. If the box is checked,
            // the placeholder ExtraInfo is kept and its times are filled in. If it is unchecked,
            // ExtraInfo is removed. Name, schedule and main times are left as they were.
            if (Info.Content.IsDefault)
            {
                if (this.ckboxScreenOff.IsChecked.Value)
                {
                    Info.HasExtraInfo = true;
                    // Seconds are dropped, so stored times are whole minutes; for example,
                    // 07:45:30 is stored as 07:45:00.
                    TimeSpan begin = new TimeSpan(this.timeScreenOffBegin2.Value.Hours, this.timeScreenOffBegin2.Value.Minutes, 0);
                    TimeSpan end = new TimeSpan(this.timeScreenOffEnd2.Value.Hours, this.timeScreenOffEnd2.Value.Minutes, 0);
                    this.Info.ExtraInfo.Content.BeginTime = begin;
                    this.Info.ExtraInfo.Content.EndTime = end;
                }
                else
                {
                    Info.HasExtraInfo = false;
                    Info.ExtraInfo = null;
                }
                return true;
            }

            this.Info.Content.Name = this.tbName.Text;
            this.Info.Content.IsScreenOff = this.radioBtnScreenOff.IsChecked.Value;
            this.Info.Content.AllTimes = this.ckAllTimes.IsChecked.Value;
            // With AllTimes on, the earlier BeginTime and EndTime are kept unchanged.
            if (this.Info.Content.AllTimes == false)
            {
                this.Info.Content.BeginTime = new TimeSpan(this.timeBegin2.Value.Hours, this.timeBegin2.Value.Minutes, 0);
                this.Info.Content.EndTime = new TimeSpan(this.timeEnd2.Value.Hours, this.timeEnd2.Value.Minutes, 0);
            }

            // Only the chosen schedule's fields are written; the day lists or dates of the other
            // schedule types keep their earlier values.
            if (this.radioBtnWeekly.IsChecked == true)
            {
                this.Info.Content.ScheduleType = TimeSlotMode.Weekly;
                this.Info.Content.WorkWDay = _getCheckedWDay();
            }
            else if (this.radioBtnMonthly.IsChecked == true)
            {
                this.Info.Content.ScheduleType = TimeSlotMode.Monthly;
                this.Info.Content.WorkMDay = _getEnteredMDay();
            }
            else if (this.radioBtnSpecificDay.IsChecked == true)
            {
                this.Info.Content.ScheduleType = TimeSlotMode.SpecificDay;
                this.Info.Content.BeginDate = this.pickerDateBegin.SelectedDate.Value;
                this.Info.Content.EndDate = this.pickerDateEnd.SelectedDate.Value;
            }

            return true;
        }

        /// <summary>
        /// Builds the list in Sunday-to-Saturday order whatever order the boxes were clicked in.
        /// The list is empty when no box is checked, which disables OK.
        /// </summary>
        private List<DayOfWeek> _getCheckedWDay()
        {
            List<DayOfWeek> wdays = new List<DayOfWeek>();
            if (this.ckSun.IsChecked == true)
                wdays.Add(DayOfWeek.Sunday);
            if (this.ckMon.IsChecked == true)
                wdays.Add(DayOfWeek.Monday);
            if (this.ckTue.IsChecked == true)
                wdays.Add(DayOfWeek.Tuesday);
            if (this.ckWed.IsChecked == true)
                wdays.Add(DayOfWeek.Wednesday);
            if (this.ckThu.IsChecked == true)
                wdays.Add(DayOfWeek.Thursday);
            if (this.ckFri.IsChecked == true)
                wdays.Add(DayOfWeek.Friday);
            if (this.ckSat.IsChecked == true)
                wdays.Add(DayOfWeek.Saturday);

            return wdays;
        }

        /// <summary>
        /// Parsed fresh from the text on every call, both by OKIsEnable after each edit and by
        /// _updateInfo on save.
        /// </summary>
        private List<int> _getEnteredMDay()
        {
            return CommonAPIs.ParseRangeExpansion(this.tbMonthlyDay.Text);
        }
        #endregion


        #region UI control
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            bool canClose = true;
            // IsScreenOff here is kept current by the two radio click handlers at the end of the
            // class; for screen-off slots the name is not required.
            if(this._info.IsScreenOff == false)
            {
                if(string.IsNullOrEmpty(this._info.Name))
                {
                    MessageBox.Show("Please enter the event name!!!");
                    canClose = false;
                }
                else if(this._existTimeslotNames != null && this._existTimeslotNames.Contains(this._info.Name))
                {
                    MessageBox.Show("The event name \"" + this._info.Name + "\" already exists. Please use another name!!!");
                    canClose = false;
                }
            }

            if (canClose == true)
            {
                // The caller gets true only after Info has been written.
                this.DialogResult = _updateInfo();
                this.Close();
            }
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void pickerDateBegin_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The dates are reordered before OK is re-evaluated, so the check sees the corrected
            // values.
            _adjustDate();
            this.OnPropertyChanged("OKIsEnable");
        }

        private void pickerDateEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            _adjustDate();
            this.OnPropertyChanged("OKIsEnable");
        }

        /// <summary>
        /// Keeps a time window from being empty. When begin and end fall on the same minute, end
        /// moves one hour later, wrapping past midnight. For example, 23:30 and 23:30 give 24:30,
        /// whose Days is 1, so end becomes 00:30. Seconds are ignored in the comparison.
        /// </summary>
        private void _adjustTime(ref TimePicker pickerBegin, ref TimePicker pickerEnd)
        {
            TimeSpan beginAdjusted = new TimeSpan(pickerBegin.Value.Hours, pickerBegin.Value.Minutes, 0);
            TimeSpan endAdjusted = new TimeSpan(pickerEnd.Value.Hours, pickerEnd.Value.Minutes, 0);
            if (beginAdjusted.Equals(endAdjusted))
            {
                endAdjusted = endAdjusted + new TimeSpan(1, 0, 0);
                if (endAdjusted.Days > 0) endAdjusted = endAdjusted - new TimeSpan(1, 0, 0, 0);
                pickerEnd.Value = endAdjusted;
            }
        }

        // Avoid the two times being the same
        private void _adjustTime(ref Xceed.Wpf.Toolkit.TimePicker pickerBegin, ref Xceed.Wpf.Toolkit.TimePicker pickerEnd)
        {
            // An unset picker leaves the pair alone. The new end is a DateTime built from ticks
            // alone, so its date part is 1 January of year 1 and only its time of day carries
            // meaning.
            if (pickerBegin.Value == null || pickerEnd.Value == null)
                return;

            TimeSpan begin = new TimeSpan(pickerBegin.Value.Value.Hour, pickerBegin.Value.Value.Minute, 0);
            TimeSpan end = new TimeSpan(pickerEnd.Value.Value.Hour, pickerEnd.Value.Value.Minute, 0);
            if (begin.Equals(end))
            {
                end = end + new TimeSpan(1, 0, 0);
                if (end.Days > 0) end = end - new TimeSpan(1, 0, 0, 0);
                pickerEnd.Value = new DateTime(end.Ticks);
            }
        }

        // Avoid the two date the same and set them to today if not set to avoid Monthly/SpecificDay to go wrong
        private void _adjustDate()
        {
            if (this.pickerDateBegin.SelectedDate == null || this.pickerDateEnd.SelectedDate == null)
                return;

            DateTime begin = this.pickerDateBegin.SelectedDate.Value;
            DateTime end = this.pickerDateEnd.SelectedDate.Value;
            // A date equal to DateTime.MinValue or MaxValue is treated as unset and replaced by
            // today.
            if (begin.Date.Equals(DateTime.MinValue.Date) == true || begin.Date.Equals(DateTime.MaxValue.Date) == true)
            {
                begin = DateTime.Today;
                this.pickerDateBegin.SelectedDate = begin;
            }
            if (end.Date.Equals(DateTime.MinValue.Date) == true || end.Date.Equals(DateTime.MaxValue.Date) == true)
            {
                end = DateTime.Today;
                this.pickerDateEnd.SelectedDate = end;
            }
            // An end date earlier than the begin date is raised to match it; for example, begin 10
            // March and end 5 March make end 10 March. Equal dates are left as they are.
            if (begin > end)
                this.pickerDateEnd.SelectedDate = begin;
        }
        
        private void ckWeekDay_Click(object sender, RoutedEventArgs e)
        {
            // Checking or clearing a weekday can empty or fill the list that OKIsEnable tests.
            this.OnPropertyChanged("OKIsEnable");
        }

        private void tbMonthlyDay_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit re-parses the day list through OKIsEnable.
            this.OnPropertyChanged("OKIsEnable");
        }

        private void radioBtnScheduleType_Click(object sender, RoutedEventArgs e)
        {
            // Switching schedule type changes which rule OKIsEnable applies.
            this.OnPropertyChanged("OKIsEnable");
        }
        #endregion

        private void radioBtnPresentation_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the wrapper's IsScreenOff in step with the radio pair, because
            // OKCancel_OkClick reads it to decide whether a name is required. Content.IsScreenOff
            // is only set later, in _updateInfo.
            this.Info.IsScreenOff = radioBtnScreenOff.IsChecked.Value;
        }

        private void radioBtnScreenOff_Click(object sender, RoutedEventArgs e)
        {
            this.Info.IsScreenOff = radioBtnScreenOff.IsChecked.Value;
        }

        private void timeBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            // The field pair is passed by ref, and the declared type of these fields decides which
            // _adjustTime overload runs; the main window is adjusted whichever end changed.
            this._adjustTime(ref timeBegin2, ref timeEnd2);
        }

        private void timeEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            this._adjustTime(ref timeBegin2, ref timeEnd2);
        }

        private void timeScreenOffEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            // The screen-off pair gets the same same-minute rule as the main window.
            this._adjustTime(ref timeScreenOffBegin2, ref timeScreenOffEnd2);
        }

        private void timeScreenOffBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            this._adjustTime(ref timeScreenOffBegin2, ref timeScreenOffEnd2);
        }
    }
}
