/*
 * Maps one link row between a schedule and a preset. ScheduleID is backed by an association to
 * Schedule that keeps both sides in step and cascades deletes. PresetID is a plain int column with
 * no entity reference, so nothing at the entity level ties it to a Presets row. Setters raise
 * change notifications only when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL entity linking a schedule to one of its presets.
    /// </summary>
    [Table]
    public class SchedulePresets : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private int _ScheduleID;
        /// <summary>
        /// A plain key with no EntityRef, so the preset is found only by querying Presets with this
        /// ID.
        /// </summary>
        private int _PresetID;
        private EntityRef<Schedule> _Schedule;

        public SchedulePresets()
        {
            _Schedule = default(EntityRef<Schedule>);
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

        [Column(Storage = "_ScheduleID", DbType = "Int NOT NULL")]
        public int ScheduleID
        {
            get { return _ScheduleID; }
            set
            {
                if (_ScheduleID != value)
                {
                    // Once the Schedule reference is loaded or assigned, the key may only change
                    // through the Schedule property.
                    if (_Schedule.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    SendPropertyChanging();
                    _ScheduleID = value;
                    SendPropertyChanged("ScheduleID");
                }
            }
        }

        [Column(Storage = "_PresetID", DbType = "Int NOT NULL")]
        public int PresetID
        {
            get { return _PresetID; }
            set
            {
                // No reference check here; PresetID can be changed at any time.
                if (_PresetID != value)
                {
                    SendPropertyChanging();
                    _PresetID = value;
                    SendPropertyChanged("PresetID");
                }
            }
        }

        /// <summary>
        /// The schedule this link belongs to; the database deletes the link with its schedule.
        /// </summary>
        [Association(Name = "Schedule_SchedulePresets", Storage = "_Schedule", ThisKey = "ScheduleID", OtherKey = "ID", IsForeignKey = true, DeleteRule = "CASCADE")]
        public Schedule Schedule
        {
            get { return _Schedule.Entity; }
            set
            {
                Schedule previousValue = _Schedule.Entity;
                // Proceeds on a different schedule, or on the first assignment even when the value
                // matches.
                if ((object)previousValue != (object)value || !_Schedule.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The Remove runs Schedule.detach_SchedulePresets, which assigns null back
                        // to this property. Because the entity is already cleared, that inner call
                        // finds null equal to null on an assigned reference and does nothing.
                        _Schedule.Entity = null;
                        previousValue.SchedulePresets.Remove(this);
                    }
                    _Schedule.Entity = value;
                    if (value != null)
                    {
                        // Add runs Schedule.attach_SchedulePresets, which assigns this same
                        // schedule back. The reference already holds it, so the inner call does
                        // nothing; then the schedule's ID is copied into the key.
                        value.SchedulePresets.Add(this);
                        _ScheduleID = value.ID;
                    }
                    else
                    {
                        // The key is a non-nullable int, so a cleared schedule leaves 0.
                        _ScheduleID = default(int);
                    }
                    SendPropertyChanged("Schedule");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A single args instance is shared by every PropertyChanging raise.
        /// </summary>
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
    }
}
