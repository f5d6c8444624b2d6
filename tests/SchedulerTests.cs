/*
 * Tests one Scheduler, held in a static field and shared by every test, against the per-user
 * database. The static constructor points the user folder at the test run's folder before the
 * Scheduler is made. Earlier tests leave schedules behind, so each test checks only the schedules
 * it made itself. Stored reads a schedule through a new SettingsDB data context, so the checks see
 * what the database holds. The timer tests stop the timers in finally, so a failed assertion
 * cannot leave them firing into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SettingsConfiguration.DataModel;
using SettingsConfiguration.PresetsConfigure;
using SettingsConfiguration.ScheduleConfigure;
using Xunit;

namespace SettingsConfiguration.Tests
{
    public class SchedulerTests
    {
        private static readonly Scheduler Scheduler;

        static SchedulerTests()
        {
            TestPaths.UseUserFolder();
            Scheduler = new Scheduler();
        }

        /// <summary>
        /// Two presets with no method, named name 1 and name 2, saved by the time the manager is
        /// disposed.
        /// </summary>
        private static List<Presets> TwoPresets(string name)
        {
            using (var presets = new PresetsManager())
                return new List<Presets> { presets.AddNewPreset(name + " 1", "/one", null), presets.AddNewPreset(name + " 2", "/two", null) };
        }

        /// <summary>
        /// The schedule as a new data context reads it from the database.
        /// </summary>
        private static Schedule Stored(int id)
        {
            // The SchedulePresets links are loaded before the context is disposed, because LINQ to
            // SQL cannot load them from a disposed context.
            using (var db = new SettingsDB(StringsStorage.SettingsDBConnectionString))
            {
                var schedule = db.Schedule.Single(u => u.ID == id);
                schedule.SchedulePresets.Load();
                return schedule;
            }
        }

        [Fact]
        public void DueScheduleRunsAndIsSavedWithItsNextStart()
        {
            // Disposing another Scheduler leaves this one working.
            new Scheduler().Dispose();
            var presets = TwoPresets("Nightly");
            // A NextStart five minutes back makes the schedule due, so it is on the waiting list.
            var schedule = Scheduler.AddNewSchedule(DateTime.Now.AddMinutes(-5), TimeSpan.FromHours(2), "Nightly", presets);
            Assert.Contains(schedule, Scheduler.GetScheduleWaitingList());
            var runs = 0;
            Scheduler.SubscribeForSchedule(schedule, u => runs++);
            var before = DateTime.Now;
            // One run calls the subscribed action once and moves NextStart on by the two-hour
            // interval, so NextStart falls between before and now, each plus two hours. The
            // schedule then leaves the waiting list.
            Scheduler.RunSchedule(schedule);

            Assert.Equal(1, runs);
            Assert.InRange(schedule.NextStart, before.AddHours(2), DateTime.Now.AddHours(2));
            Assert.DoesNotContain(schedule, Scheduler.GetScheduleWaitingList());
            Scheduler.Reset();
            var stored = Scheduler.GetAllSchedules().Single(u => u.ID == schedule.ID);
            Assert.Equal("Nightly", stored.Name);
            Assert.Equal(TimeSpan.FromHours(2), stored.Interval);
            // The new NextStart and both preset links are in the database, not only in the
            // Scheduler's object.
            var saved = Stored(schedule.ID);
            Assert.Equal(schedule.NextStart, saved.NextStart);
            Assert.Equal(presets.Select(u => u.ID), saved.SchedulePresets.Select(u => u.PresetID).OrderBy(u => u));
        }

        [Fact]
        public void TimersRunADueScheduleOnlyWhileStarted()
        {
            var ran = new ManualResetEventSlim();
            var schedule = Scheduler.AddNewSchedule(DateTime.Now.AddMilliseconds(500), TimeSpan.FromDays(1), "Timed", new List<Presets>());
            Scheduler.SubscribeForSchedule(schedule, u => ran.Set());
            // The schedule is due in half a second, but the timers stop at once, so two seconds
            // pass with no run.
            Scheduler.StartAllTimers();
            Scheduler.StopAllTimers();
            Assert.False(ran.Wait(2000));

            // The edit sets NextStart half a second ahead again. With the timers left running, the
            // action must fire within three seconds.
            Scheduler.EditSchedule(schedule, DateTime.Now.AddMilliseconds(500), schedule.Interval, schedule.Name, new List<Presets>());
            Scheduler.StartAllTimers();
            try
            {
                Assert.True(ran.Wait(3000));
                // The run is saved: NextStart moves a day on in the database.
                Assert.True(SpinWait.SpinUntil(() => Stored(schedule.ID).NextStart > DateTime.Now.AddHours(23), 3000));
            }
            finally
            {
                Scheduler.StopAllTimers();
            }
        }

        [Fact]
        public void UnsubscribedActionNoLongerRuns()
        {
            // A null preset list is accepted.
            var schedule = Scheduler.AddNewSchedule(DateTime.Now.AddDays(1), TimeSpan.FromDays(1), "Unsubscribed", null);
            var runs = 0;
            Action<Schedule> action = u => runs++;
            Scheduler.SubscribeForSchedule(schedule, action);
            // Unsubscribing takes the same delegate instance that was subscribed, and RunSchedule
            // then calls nothing.
            Scheduler.UnSubscribeForSchedule(schedule, action);
            Scheduler.RunSchedule(schedule);
            Assert.Equal(0, runs);
        }

        [Fact]
        public void EditSavesNameIntervalAndPresets()
        {
            var presets = TwoPresets("Edited");
            var schedule = Scheduler.AddNewSchedule(DateTime.Now.AddDays(1), TimeSpan.FromHours(1), "Before", presets.Take(1).ToList());
            var nextStart = DateTime.Now.AddDays(2);
            // This edit widens the links from one preset to two, and the next edit narrows them to
            // the second alone, so the stored links must both gain and lose rows.
            Scheduler.EditSchedule(schedule, nextStart, TimeSpan.FromHours(6), "After", presets);
            Assert.Equal(presets.Select(u => u.ID), Stored(schedule.ID).SchedulePresets.Select(u => u.PresetID).OrderBy(u => u));
            Scheduler.EditSchedule(schedule, nextStart, TimeSpan.FromHours(6), "After", presets.Skip(1).ToList());

            var stored = Stored(schedule.ID);
            Assert.Equal("After", stored.Name);
            Assert.Equal(TimeSpan.FromHours(6), stored.Interval);
            // NextStart must read back equal to the value passed in.
            Assert.Equal(nextStart, stored.NextStart);
            Assert.Equal(new[] { presets[1].ID }, stored.SchedulePresets.Select(u => u.PresetID));
        }

        [Fact]
        public void DeletedSchedulesAreGoneAndDoNotRun()
        {
            var deleted = Scheduler.AddNewSchedule(DateTime.Now.AddDays(1), TimeSpan.FromDays(1), "Deleted", TwoPresets("Deleted"));
            var deletedByID = Scheduler.AddNewSchedule(DateTime.Now.AddMilliseconds(500), TimeSpan.FromDays(1), "Deleted by ID", null);
            var ran = new ManualResetEventSlim();
            Scheduler.SubscribeForSchedule(deletedByID, u => ran.Set());
            Scheduler.DeleteSchedule(deleted);
            // Both ways of deleting remove the schedule. deletedByID would be due in half a
            // second, so two seconds of running timers without a run shows that its timer went as
            // well.
            Scheduler.DeleteScheduleByID(deletedByID.ID);
            Assert.DoesNotContain(Scheduler.GetAllSchedules(), u => u.ID == deleted.ID || u.ID == deletedByID.ID);
            Scheduler.StartAllTimers();
            try
            {
                Assert.False(ran.Wait(2000));
            }
            finally
            {
                Scheduler.StopAllTimers();
            }
            // The absence is checked again after Reset.
            Scheduler.Reset();
            Assert.DoesNotContain(Scheduler.GetAllSchedules(), u => u.ID == deleted.ID || u.ID == deletedByID.ID);
        }
    }
}
