/*
 * Saves playlists with hand-built schedule trees to config.xml, reloads them from the same folder,
 * and checks that each setting comes back. The tree runs from a time slot to a Composite of
 * slides, from each SlideSetting to a Composite of activities, and down to Decorator subclasses.
 * It is read back level by level with Component.GetComponentList, in insertion order. Both tests
 * use Presentation.ScreenOff as content, which must come back as the same shared instance. In the
 * second test it must also leave no ScreenOff.tsk in the folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Model;

namespace ZenreVik.Tests
{
    public class ModelScheduleTests
    {
        /// <summary>
        /// Three slots are built. The first is weekly, with a trigger, a default activity and a
        /// GPIO button activity. The second is a specific-day slot whose default activity has no
        /// duration. The third is a monthly slot with no days chosen.
        /// </summary>
        [Fact]
        public void ScheduleTree_SurvivesConfigXmlRoundTrip()
        {
            string dir = ModelTestEnv.NewDir("sched");
            // The name holds XML special characters, and the reload expects it back unchanged, so
            // escaping must round-trip.
            var pl = new Playlist(Guid.NewGuid(), "Schedule <&>", dir, PlaylistFuncFilter.NoFuncFilter);

            var weekly = new TimeSlotSetting(Guid.NewGuid())
            {
                Name = "Mornings",
                Mode = TimeSlotMode.Weekly,
                DayOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }.ToList(),
                ActTimes = new struActTimes(false, new TimeSpan(8, 30, 0), new TimeSpan(11, 0, 0)),
                EnableTrigger = true
            };
            var slide = new SlideSetting(Guid.NewGuid());
            var acts = new Composite();
            // The slide has no duration of its own; after reload it reports the 45 set on this
            // default activity.
            acts.Add(new DefaultActivitySetting(Guid.NewGuid()) { Duration = 45, Content = Presentation.ScreenOff });
            acts.Add(new InteractivitySetting(Guid.NewGuid())
            {
                Mode = InteractivityMode.GPIO_BUTTON,
                InteractivityIndex = 2,
                Interruptable = true,
                Behavior = PlaybackBehavior.Once,
                ButtonEffect = ButtonEffect.Blink,
                ButtonEffectBlinkInterval = 0.75,
                Content = Presentation.ScreenOff
            });
            slide.Content = acts;
            var slides = new Composite();
            slides.Add(slide);
            weekly.Content = slides;
            pl.AddTimeSlot(weekly);

            var specific = new TimeSlotSetting(Guid.NewGuid())
            {
                Name = "Launch",
                Mode = TimeSlotMode.SpecificDay,
                ActDates = new struActDates(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3)),
                ActTimes = new struActTimes(false, new TimeSpan(22, 0, 0), new TimeSpan(2, 0, 0))
            };
            var slides2 = new Composite();
            var slide2 = new SlideSetting(Guid.NewGuid());
            var acts2 = new Composite();
            // With DUR_NONE on the default activity, the reloaded slide reports a duration of -1.
            acts2.Add(new DefaultActivitySetting(Guid.NewGuid()) { Duration = DefaultActivitySetting.DUR_NONE, Content = Presentation.ScreenOff });
            slide2.Content = acts2;
            slides2.Add(slide2);
            specific.Content = slides2;
            pl.AddTimeSlot(specific);
            // a monthly slot saved before any day is chosen
            pl.AddTimeSlot(new TimeSlotSetting(Guid.NewGuid()) { Name = "Monthly", Mode = TimeSlotMode.Monthly, Content = new Composite() });

            Assert.True(pl.Save());

            var back = new Playlist(dir);
            Assert.True(back.Load());
            Assert.Equal(pl.GUID, back.GUID);
            Assert.Equal("Schedule <&>", back.Name);

            var slots = Component.GetComponentList<TimeSlotSetting>(back.Content);
            // Slots come back in the order they were added, so index 2 is the monthly slot.
            Assert.Equal(3, slots.Count);
            // A monthly slot saved with no day comes back with an empty DayOfMonth, not null.
            Assert.Empty(slots[2].DayOfMonth);
            var w = slots[0];
            Assert.Equal(weekly.UUID, w.UUID);
            Assert.Equal("Mornings", w.Name);
            Assert.Equal(TimeSlotMode.Weekly, w.Mode);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }.ToList(), w.DayOfWeek);
            Assert.False(w.ActTimes.AllTimes);
            Assert.Equal(new TimeSpan(8, 30, 0), w.ActTimes.BeginTime);
            Assert.Equal(new TimeSpan(11, 0, 0), w.ActTimes.EndTime);
            Assert.True(w.EnableTrigger);

            var s = Component.GetComponentList<SlideSetting>(w.Content).Single();
            Assert.Equal(slide.UUID, s.UUID);
            Assert.Equal(45, s.Duration);   // a slide lasts as long as its default activity
            var a = Component.GetComponentList<Decorator>(s.Content);
            Assert.Equal(2, a.Count);
            var def = Assert.IsType<DefaultActivitySetting>(a[0]);
            Assert.Equal(45, def.Duration);
            // Assert.Same requires that ScreenOff content resolves to the shared static instance
            // after reload, not to a copy.
            Assert.Same(Presentation.ScreenOff, def.Content);
            var gpio = Assert.IsType<InteractivitySetting>(a[1]);
            Assert.Equal(InteractivityMode.GPIO_BUTTON, gpio.Mode);
            Assert.Equal(2, gpio.InteractivityIndex);
            Assert.True(gpio.Interruptable);
            Assert.Equal(PlaybackBehavior.Once, gpio.Behavior);
            Assert.Equal(ButtonEffect.Blink, gpio.ButtonEffect);
            Assert.Equal(0.75, gpio.ButtonEffectBlinkInterval);
            Assert.Same(Presentation.ScreenOff, gpio.Content);

            var sp = slots[1];
            Assert.Equal(TimeSlotMode.SpecificDay, sp.Mode);
            // Only the date parts are compared, so any time of day stored with the range does not
            // affect the check.
            Assert.Equal(new DateTime(2026, 3, 1), sp.ActDates.BeginDate.Date);
            Assert.Equal(new DateTime(2026, 3, 3), sp.ActDates.EndDate.Date);
            Assert.Equal(-1, Component.GetComponentList<SlideSetting>(sp.Content).Single().Duration);
        }

        [Fact]
        public void AudienceTrigger_KeepsModeButDropsButtonSettings()
        {
            // Index and button effect belong to GPIO buttons only: they are not written for an
            // audience (motion) trigger and come back at their defaults.
            string dir = ModelTestEnv.NewDir("sched");
            // The slot gets only a name, so its mode and times stay at their defaults.
            var pl = new Playlist(Guid.NewGuid(), "Audience", dir, PlaylistFuncFilter.NoFuncFilter);
            var slot = new TimeSlotSetting(Guid.NewGuid()) { Name = "All day" };
            var acts = new Composite();
            acts.Add(new InteractivitySetting(Guid.NewGuid())
            {
                Mode = InteractivityMode.AUDIENCE,
                InteractivityIndex = 3,
                ButtonEffect = ButtonEffect.AlwaysOff,
                Content = Presentation.ScreenOff
            });
            var slide = new SlideSetting(Guid.NewGuid()) { Content = acts };
            var slides = new Composite();
            slides.Add(slide);
            slot.Content = slides;
            pl.AddTimeSlot(slot);
            Assert.True(pl.Save());

            var back = new Playlist(dir);
            Assert.True(back.Load());
            var slot2 = Component.GetComponentList<TimeSlotSetting>(back.Content).Single();
            var slide2 = Component.GetComponentList<SlideSetting>(slot2.Content).Single();
            var act = Component.GetComponentList<Decorator>(slide2.Content).Single() as InteractivitySetting;
            Assert.NotNull(act);
            Assert.Equal(InteractivityMode.AUDIENCE, act.Mode);
            // The expected values come from a freshly constructed InteractivitySetting rather than
            // literals, so the check follows whatever the defaults are.
            Assert.Equal(new InteractivitySetting().InteractivityIndex, act.InteractivityIndex);
            Assert.Equal(new InteractivitySetting().ButtonEffect, act.ButtonEffect);
            // Saving a playlist whose only content is ScreenOff writes no .tsk for it.
            Assert.False(File.Exists(Path.Combine(dir, "ScreenOff.tsk")));
        }
    }
}
