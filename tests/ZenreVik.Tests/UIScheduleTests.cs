/*
 * Runs the schedule logic without the screen. Slot builds a WrapTimeSlotInfo around a fresh
 * TimeSlotInfo with a 9:00 to 17:00 window. The date tests call UpdateOcurrDateTime with a chosen
 * "now" and then read OccurDateTime and IsExpired. The list test updates every slot against the
 * same instant before sorting, so the comparison works on matching values. The last test runs
 * inside a ManagersTestDomain and drives EditInfoManager through add, duplicate, reorder and
 * remove, in that order, each step starting from the state the previous one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.Tests
{
    /// <summary>
    /// The schedule page (Page_Schedule) and the time-slot dialog (TimeSlotSettingDialog) below the
    /// screen: the time-slot list's occurrence and expiry rules (WrapTimeSlotInfo) and the slot and
    /// slide operations the page hands to EditInfoManager.
    /// </summary>
    public class UIScheduleTests
    {
        /// <summary>
        /// Every date expectation below follows from the 9:00 start and 17:00 end fixed here; the
        /// tests set the day lists or date range on Content after this returns.
        /// </summary>
        static WrapTimeSlotInfo Slot(TimeSlotMode mode, bool allTimes = false)
        {
            var info = new TimeSlotInfo(Guid.NewGuid()) { ScheduleType = mode, AllTimes = allTimes };
            info.BeginTime = new TimeSpan(9, 0, 0);
            info.EndTime = new TimeSpan(17, 0, 0);
            return new WrapTimeSlotInfo(info);
        }

        [Fact]
        public void Weekly_NextOccurrence_IsTheNextListedDayOnceTodaysWindowHasEnded()
        {
            var slot = Slot(TimeSlotMode.Weekly);
            // Monday and Friday only, so the traces below step between these two days.
            slot.Content.WorkWDay = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday };

            // Monday 2026-12-14, inside the window: playing now.
            var monday = new DateTime(2026, 12, 14, 10, 0, 0);
            // At 10:00 the day's window is already open, so the occurrence is the given instant
            // itself, not the 9:00 start.
            slot.UpdateOcurrDateTime(monday);
            Assert.Equal(monday, slot.OccurDateTime);
            Assert.False(slot.IsExpired);

            // Monday evening: Friday's window comes first, not next Monday's.
            slot.UpdateOcurrDateTime(new DateTime(2026, 12, 14, 18, 0, 0));
            Assert.Equal(new DateTime(2026, 12, 18, 9, 0, 0), slot.OccurDateTime);
            Assert.False(slot.IsExpired);

            // Friday evening: wraps to next Monday.
            slot.UpdateOcurrDateTime(new DateTime(2026, 12, 18, 18, 0, 0));
            Assert.Equal(new DateTime(2026, 12, 21, 9, 0, 0), slot.OccurDateTime);

            // No weekday chosen: never occurs.
            slot.Content.WorkWDay = new List<DayOfWeek>();
            // With an empty weekday list the occurrence becomes DateTime.MaxValue, and the slot
            // still does not count as expired.
            slot.UpdateOcurrDateTime(monday);
            Assert.Equal(DateTime.MaxValue, slot.OccurDateTime);
            Assert.False(slot.IsExpired);
        }

        [Fact]
        public void Monthly_SkipsMonthsWithoutTheDay_SpecificDay_ExpiresAfterItsRange()
        {
            var monthly = Slot(TimeSlotMode.Monthly);
            monthly.Content.WorkMDay = new List<int> { 31 };
            // November has only 30 days, so from mid-November the first 31st is in December, and
            // the occurrence is that day at 9:00.
            monthly.UpdateOcurrDateTime(new DateTime(2026, 11, 10, 12, 0, 0));
            Assert.Equal(new DateTime(2026, 12, 31, 9, 0, 0), monthly.OccurDateTime);

            var days = Slot(TimeSlotMode.SpecificDay);
            days.Content.BeginDate = new DateTime(2026, 12, 1);
            days.Content.EndDate = new DateTime(2026, 12, 5);
            // The 3rd at 20:00 is past that day's window, but the 4th and 5th are still in the
            // range, so the slot is not expired.
            days.UpdateOcurrDateTime(new DateTime(2026, 12, 3, 20, 0, 0));
            Assert.False(days.IsExpired);
            // At 18:00 on the 5th the window of the range's last day has closed, so the whole
            // range counts as expired.
            days.UpdateOcurrDateTime(new DateTime(2026, 12, 5, 18, 0, 0));
            Assert.True(days.IsExpired);
            days.UpdateOcurrDateTime(new DateTime(2026, 12, 10));
            Assert.True(days.IsExpired);
            // Once expired, OccurDateTime points at the first day of the range at 9:00, not at a
            // later time.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0), days.OccurDateTime);
        }

        [Fact]
        public void SlotList_SortsByNextOccurrence_AnEventBeforeACycleOnATie()
        {
            // At Monday 8:00 every window is still ahead: the specific-day slot and the Monday
            // slot both fall on today at 9:00, and Friday falls four days later.
            var now = new DateTime(2026, 12, 14, 8, 0, 0);   // Monday
            var friday = Slot(TimeSlotMode.Weekly);
            friday.Content.WorkWDay = new List<DayOfWeek> { DayOfWeek.Friday };
            var monday = Slot(TimeSlotMode.Weekly);
            monday.Content.WorkWDay = new List<DayOfWeek> { DayOfWeek.Monday };
            var today = Slot(TimeSlotMode.SpecificDay);
            today.Content.BeginDate = today.Content.EndDate = now.Date;
            var list = new List<WrapTimeSlotInfo> { friday, monday, today };
            foreach (var slot in list)
                slot.UpdateOcurrDateTime(now);

            // Sort uses the slots' own comparison: the specific-day slot wins the 9:00 tie with
            // the weekly one, and Friday comes last.
            list.Sort();
            Assert.Equal(new[] { today, monday, friday }, list);
        }

        [Fact]
        public void TimeSlots_AddDuplicateWithSlidesReorderDelete_AsThePageHandsThemOn()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    ManagersTestDomain.StartManagers();
                    var edit = EditInfoManager.GetInstance();
                    // The template presentation gives EditInfoManager a current time slot, which
                    // is kept as source before any slot is added.
                    ManagersTestDomain.AddTemplatePresentation();
                    var source = edit.CurrentTimeSlot;
                    // AddSlide goes to the current slot, so source holds two slides after this
                    // call, the number the duplicate check expects.
                    Assert.True(edit.AddSlide(new SlideInfo()));
                    // Baseline count for the add and remove checks below.
                    int slots = edit.TimeSlots.Count;

                    // Add (btnAddTimeSlot: dialog in Create mode, then AddTimeSlot).
                    var weekly = new TimeSlotInfo(Guid.NewGuid()) { Name = "Mornings", ScheduleType = TimeSlotMode.Weekly };
                    weekly.WorkWDay = new List<DayOfWeek> { DayOfWeek.Monday };
                    Assert.True(edit.AddTimeSlot(weekly));
                    Assert.Equal(slots + 1, edit.TimeSlots.Count);

                    // Duplicate (bgw_duplicate_DoWork): the copy is added, then the source's slides.
                    var copy = source.Duplicate();
                    copy.Name = "Copy";
                    Assert.True(edit.AddTimeSlot(copy));
                    // DuplicateSlides copies into a slot that is already in the list, which is why
                    // the copy is added on the line before.
                    Assert.True(edit.DuplicateSlides(copy, source));
                    Assert.Equal(edit.GetSlideCount(source), edit.GetSlideCount(copy));
                    Assert.Equal(2, edit.GetSlideCount(copy));

                    // Reorder (slide list drop): the full id list in the new order; any other list is refused.
                    edit.CurrentTimeSlot = source;
                    var ids = edit.Slides.Select(s => s.UUID).ToList();
                    ids.Reverse();
                    Assert.True(edit.ReorderSlide(ids));
                    Assert.Equal(ids, edit.Slides.Select(s => s.UUID).ToList());
                    // A list that is not the slot's full set of ids returns false and keeps the
                    // reversed order.
                    Assert.False(edit.ReorderSlide(new[] { ids[0], Guid.NewGuid() }));
                    Assert.Equal(ids, edit.Slides.Select(s => s.UUID).ToList());

                    // Delete (Del key on the list) takes the copy's slides with it.
                    Assert.True(edit.RemoveTimeSlot(new[] { copy.UUID }));
                    // The count is back to baseline plus the weekly slot; a second removal of the
                    // same id returns false because it is gone.
                    Assert.Equal(slots + 1, edit.TimeSlots.Count);
                    Assert.DoesNotContain(edit.TimeSlots, t => t.UUID == copy.UUID);
                    Assert.False(edit.RemoveTimeSlot(new[] { copy.UUID }));
                    ManagersTestDomain.CloseManagers();
                });
            }
        }
    }
}
