using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using SettingsConfiguration.DataModel;

namespace SettingsConfiguration.ScheduleConfigure
{
    /// <summary>
    /// Schedules tasks.
    /// </summary>
    public class Scheduler : IDisposable
    {
        /// <summary>
        /// Default start
        /// </summary>
        public static DateTime ProgramStart { get; private set; }

        #region Private Fields
        /// <summary>
        /// Each Scheduler has its own data context, created with it and disposed with it. Timer
        /// ticks use it from pool threads, so every query and save holds a lock on it.
        /// </summary>
        private readonly SettingsDB _dataContext;
        private Dictionary<Schedule, Timer> _scheduleToTimerMapping = new Dictionary<Schedule, Timer>();
        private List<Schedule> _schedules = new List<Schedule>();
        private Dictionary<Schedule, Action<Schedule>> _schedulesActions = new Dictionary<Schedule, Action<Schedule>>();
        private Dictionary<Timer, Schedule> _timerToScheduleMapping = new Dictionary<Timer, Schedule>();

        private static readonly TimeSpan _defTimersTimeSpan = new TimeSpan(0, 0, 1);
        private static int _millisecondsInSecond = 1000;
        private static readonly DateTime _minDateTime = new DateTime(2000, 1, 1);
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="Scheduler"/> class.
        /// </summary>
        static Scheduler()
        {
            ProgramStart = DateTime.Now;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scheduler"/> class.
        /// </summary>
        public Scheduler()
        {
            _dataContext = new SettingsDB(StringsStorage.SettingsDBConnectionString);
            Reset();
        }
        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Disposes object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Old timers are stopped and disposed before the maps are replaced. Otherwise they
            // would keep firing for schedules no longer tracked.
            DisposeTimers();
            lock (_dataContext)
            {
                _schedules = _dataContext.Schedule.ToList();
            }
            _timerToScheduleMapping = new Dictionary<Timer, Schedule>();
            _scheduleToTimerMapping = new Dictionary<Schedule, Timer>();
            _schedulesActions = new Dictionary<Schedule, Action<Schedule>>();
            foreach (Schedule schedule in _schedules)
            {
                RegisterSchedule(schedule);
            }
        }

        private void DisposeTimers()
        {
            foreach (var timerAndSchedule in _timerToScheduleMapping)
            {
                timerAndSchedule.Key.Stop();
                timerAndSchedule.Key.Dispose();
            }
        }

        /// <summary>
        /// Gets all schedules.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Schedule> GetAllSchedules()
        {
            return _schedules;
        }

        /// <summary>
        /// Deletes the schedule by ID.
        /// </summary>
        /// <param name="ID">The ID.</param>
        public void DeleteScheduleByID(int ID)
        {
            Schedule schedule = _schedules.FirstOrDefault(u => u.ID == ID);
            if (schedule != null)
            {
                // The row is deleted at once, and the schedule's timer with it.
                DeleteSchedule(schedule);
            }
        }

        /// <summary>
        /// Deletes the schedule.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public void DeleteSchedule(Schedule schedule)
        {
            lock (_dataContext)
            {
                _dataContext.Schedule.DeleteOnSubmit(schedule);
                _dataContext.SubmitChanges();
            }
            // Its timer is stopped and it is no longer listed, so it does not run again.
            Timer timer = _scheduleToTimerMapping[schedule];
            timer.Dispose();
            _timerToScheduleMapping.Remove(timer);
            _scheduleToTimerMapping.Remove(schedule);
            _schedulesActions.Remove(schedule);
            _schedules.Remove(schedule);
        }

        /// <summary>
        /// Edits the schedule.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <param name="nextStart">The next start.</param>
        /// <param name="interval">The interval.</param>
        /// <param name="name">The name.</param>
        /// <param name="presets">The presets.</param>
        /// <returns></returns>
        public Schedule EditSchedule(Schedule schedule, DateTime nextStart, TimeSpan interval, string name, List<Presets> presets)
        {
            lock (_dataContext)
            {
                schedule.NextStart = nextStart;
                // The interval is stored as two dates: TimeSpan1 holds _minDateTime and TimeSpan2
                // holds _minDateTime plus the interval. A 2-hour interval is the 2-hour gap between
                // them.
                schedule.TimeSpan1 = _minDateTime;
                schedule.TimeSpan2 = _minDateTime + interval;
                schedule.Name = name;

                // The old links are deleted, so the schedule is left linked to these presets alone.
                var oldLinks = schedule.SchedulePresets.ToList();
                schedule.SchedulePresets.Clear();
                _dataContext.SchedulePresets.DeleteAllOnSubmit(oldLinks);
                IEnumerable<SchedulePresets> presetsSheduleList = presets.Select(u => new SchedulePresets
                                                                                          {
                                                                                              PresetID =
                                                                                                  u.ID,
                                                                                              Schedule = schedule
                                                                                          });
                schedule.SchedulePresets.AddRange(presetsSheduleList);
                _dataContext.SubmitChanges();
            }
            return schedule;
        }

        /// <summary>
        /// Starts all timers.
        /// </summary>
        public void StartAllTimers()
        {
            foreach (Schedule schedule in _schedules)
            {
                // Every schedule in _schedules has a timer, because Reset and AddNewSchedule
                // register each one they add.
                _scheduleToTimerMapping[schedule].Start();
            }
        }

        /// <summary>
        /// Stops all timers.
        /// </summary>
        public void StopAllTimers()
        {
            foreach (Schedule schedule in _schedules)
            {
                _scheduleToTimerMapping[schedule].Stop();
            }
        }

        /// <summary>
        /// Gets the schedule waiting list.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Schedule> GetScheduleWaitingList()
        {
            var res = new List<Schedule>();
            foreach (Schedule schedule in _schedules)
            {
                // Only schedules due strictly before now are listed. One due exactly now is left
                // out.
                if (schedule.NextStart < DateTime.Now)
                {
                    res.Add(schedule);
                }
            }
            return res;
        }

        /// <summary>
        /// Runs the schedule.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        public void RunSchedule(Schedule schedule)
        {
            // Throws for a schedule not registered by this instance.
            _schedulesActions[schedule].Invoke(schedule);
            // The next start counts from when the actions finish, not from the old NextStart, so
            // start times shift by run time and tick lateness. If an action throws, NextStart is
            // not advanced and nothing is saved.
            lock (_dataContext)
            {
                schedule.NextStart = DateTime.Now + schedule.Interval;
                _dataContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Subscribes for schedules result.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <param name="action">The action.</param>
        public void SubscribeForSchedule(Schedule schedule, Action<Schedule> action)
        {
            _schedulesActions[schedule] += action;
        }

        /// <summary>
        /// Unsubscribes for schedule result.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <param name="action">The action.</param>
        public void UnSubscribeForSchedule(Schedule schedule, Action<Schedule> action)
        {
            _schedulesActions[schedule] -= action;
        }

        /// <summary>
        /// Adds the new schedule.
        /// </summary>
        /// <param name="nextStart">The next start.</param>
        /// <param name="interval">The interval.</param>
        /// <param name="name">The name.</param>
        /// <param name="presets">The presets.</param>
        /// <returns></returns>
        public Schedule AddNewSchedule(DateTime nextStart, TimeSpan interval, string name, List<Presets> presets)
        {
            var schedule = new Schedule();
            schedule.NextStart = nextStart;
            schedule.TimeSpan1 = _minDateTime;
            schedule.TimeSpan2 = _minDateTime + interval;
            schedule.Name = name;
            if (presets != null)
            {
                IEnumerable<SchedulePresets> presetsSheduleList = presets.Select(u => new SchedulePresets
                                                                                          {
                                                                                              PresetID = u.ID,
                                                                                              Schedule = schedule
                                                                                          });
                schedule.SchedulePresets.AddRange(presetsSheduleList);
            }

            lock (_dataContext)
            {
                _dataContext.Schedule.InsertOnSubmit(schedule);
                try
                {
                    _dataContext.SubmitChanges();
                }
                catch
                {
                    // A failed insert is taken back with its preset links, so later saves do not
                    // retry it.
                    _dataContext.SchedulePresets.DeleteAllOnSubmit(schedule.SchedulePresets);
                    _dataContext.Schedule.DeleteOnSubmit(schedule);
                    throw;
                }
            }
            // The schedule is listed and given a timer only after a successful save, so a failed
            // insert leaves no timer behind.
            _schedules.Add(schedule);
            RegisterSchedule(schedule);
            return schedule;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Handles the Elapsed event of the timer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = sender as Timer;
            Schedule schedule = _timerToScheduleMapping[timer];
            // A tick runs the schedule only within the one second after NextStart. With NextStart
            // at 10:00:00, a tick at 10:00:00.4 runs it. If no tick lands before 10:00:01, this
            // timer does not run it until NextStart changes, and it then shows in
            // GetScheduleWaitingList.
            if (DateTime.Now > schedule.NextStart && DateTime.Now <= schedule.NextStart + _defTimersTimeSpan)
            {
                RunSchedule(schedule);
            }
        }
        #endregion // Private Methods

        #region Dispose
        /// <summary>
        /// Finalizes an instance of the <see cref="Scheduler"/> class.
        /// </summary>
        ~Scheduler()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataContext.Dispose();
                DisposeTimers();
            }
            else
            {
                if (_dataContext != null)
                    _dataContext.Dispose();
                if (_timerToScheduleMapping != null)
                    DisposeTimers();
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        #region registration of one task
        private void RegisterSchedule(Schedule item)
        {
            var timer = new Timer();
            // Ticks every second. The one-second run window in timer_Elapsed relies on this. New
            // timers stay stopped until StartAllTimers.
            timer.Interval = _millisecondsInSecond;
            // Elapsed is raised on a thread-pool thread, so actions and saves run off the caller's
            // thread.
            timer.Elapsed += timer_Elapsed;
            _timerToScheduleMapping.Add(timer, item);
            _scheduleToTimerMapping.Add(item, timer);
            // Each schedule starts with a no-op action, so RunSchedule always has a delegate to
            // invoke even after every subscriber has unsubscribed.
            _schedulesActions.Add(item, a => { });
        }

        #endregion
    }
}
