/*
 * Maps one schedule: a name, the next start time, a repeat interval and its preset links. The
 * interval is not a column of its own. It is stored as two DateTime columns, and the unmapped
 * Interval property returns their difference. Link rows live in an EntitySet whose attach/detach
 * callbacks set or clear each link's Schedule reference. Setters raise change notifications only
 * when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL entity for one schedule: when it runs next, how often, and its presets.
    /// </summary>
    [Table]
    public class Schedule : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private string _Name;
        private DateTime _NextStart;
        /// <summary>
        /// TimeSpan1 and TimeSpan2 are DateTime columns; only their difference carries meaning
        /// here.
        /// </summary>
        private DateTime _TimeSpan1;
        private DateTime _TimeSpan2;
        private EntitySet<SchedulePresets> _SchedulePresets;

        public Schedule()
        {
            // The callbacks are wired here, so every link added to or removed from the set updates
            // its Schedule reference.
            _SchedulePresets = new EntitySet<SchedulePresets>(new Action<SchedulePresets>(attach_SchedulePresets), new Action<SchedulePresets>(detach_SchedulePresets));
        }

        /// <summary>
        /// The interval between runs, stored as the gap from TimeSpan1 to TimeSpan2.
        /// </summary>
        public TimeSpan Interval
        {
            // For example, TimeSpan1 at midnight and TimeSpan2 at 06:00 the following day give 1
            // day 6 hours. The result is negative when TimeSpan2 is earlier, and zero on a new
            // object where both are default. The property has no setter, so to change the
            // interval, set both columns.
            get { return TimeSpan2 - TimeSpan1; }
        }

        [Column(Storage = "_ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID != value)
                {
                    SendPropertyChanging();
                    _ID = value;
                    SendPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Unlike Presets.Name, this column allows null.
        /// </summary>
        [Column(Storage = "_Name", DbType = "NVarChar(100)")]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    SendPropertyChanging();
                    _Name = value;
                    SendPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Required column; a new object holds the default DateTime until it is set.
        /// </summary>
        [Column(Storage = "_NextStart", DbType = "DateTime NOT NULL")]
        public DateTime NextStart
        {
            get { return _NextStart; }
            set
            {
                if (_NextStart != value)
                {
                    SendPropertyChanging();
                    _NextStart = value;
                    SendPropertyChanged("NextStart");
                }
            }
        }

        [Column(Storage = "_TimeSpan1", DbType = "DateTime NOT NULL")]
        public DateTime TimeSpan1
        {
            get { return _TimeSpan1; }
            set
            {
                if (_TimeSpan1 != value)
                {
                    SendPropertyChanging();
                    _TimeSpan1 = value;
                    SendPropertyChanged("TimeSpan1");
                }
            }
        }

        [Column(Storage = "_TimeSpan2", DbType = "DateTime NOT NULL")]
        public DateTime TimeSpan2
        {
            get { return _TimeSpan2; }
            set
            {
                if (_TimeSpan2 != value)
                {
                    SendPropertyChanging();
                    _TimeSpan2 = value;
                    SendPropertyChanged("TimeSpan2");
                }
            }
        }

        /// <summary>
        /// Rows of SchedulePresets whose ScheduleID equals this schedule's ID.
        /// </summary>
        [Association(Name = "Schedule_SchedulePresets", Storage = "_SchedulePresets", ThisKey = "ID", OtherKey = "ScheduleID")]
        public EntitySet<SchedulePresets> SchedulePresets
        {
            get { return _SchedulePresets; }
            // Assign replaces the items and keeps the set object with its callbacks.
            set { _SchedulePresets.Assign(value); }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigning the link's Schedule runs the SchedulePresets setter, which also copies this
        /// schedule's ID into the link's ScheduleID.
        /// </summary>
        private void attach_SchedulePresets(SchedulePresets entity)
        {
            SendPropertyChanging();
            entity.Schedule = this;
        }

        private void detach_SchedulePresets(SchedulePresets entity)
        {
            // Clearing the reference makes the link's setter reset ScheduleID to 0.
            SendPropertyChanging();
            entity.Schedule = null;
        }
    }
}
