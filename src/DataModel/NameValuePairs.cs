/*
 * Maps one named setting value to a table row that belongs to a SettingsGroups row through
 * SettingsGroupID. Each property setter acts only when the value really changes. It raises
 * PropertyChanging before writing the field and PropertyChanged after it, which is how LINQ to SQL
 * change tracking sees the update. The foreign key and the SettingsGroups reference are kept in
 * step: assigning the group writes the key, and changing the key after the group is loaded or
 * assigned throws.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL entity for one named setting value within a settings group.
    /// </summary>
    [Table]
    public class NameValuePairs : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared args instance is raised for every PropertyChanging, so no object is allocated
        /// per change; the property name it carries is the same for every property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private string _Name;
        private string _Value;
        private int _SettingsGroupID;
        /// <summary>
        /// Holds the group entity; the default value means it is neither loaded nor assigned yet.
        /// </summary>
        private EntityRef<SettingsGroups> _SettingsGroups;

        public NameValuePairs()
        {
            _SettingsGroups = default(EntityRef<SettingsGroups>);
        }

        /// <summary>
        /// The database generates the key, and AutoSync.OnInsert copies the generated value back
        /// into the object after an insert.
        /// </summary>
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

        [Column(Storage = "_Name", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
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
        /// Unlike Name, this column has no NOT NULL, so a setting may hold null; text is limited to
        /// 4000 characters.
        /// </summary>
        [Column(Storage = "_Value", DbType = "NVarChar(4000)")]
        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    SendPropertyChanging();
                    _Value = value;
                    SendPropertyChanged("Value");
                }
            }
        }

        [Column(Storage = "_SettingsGroupID", DbType = "Int NOT NULL")]
        public int SettingsGroupID
        {
            get { return _SettingsGroupID; }
            set
            {
                if (_SettingsGroupID != value)
                {
                    // Once the group reference is loaded or assigned, the key may only change
                    // through the SettingsGroups property, so the key and the entity cannot
                    // disagree.
                    if (_SettingsGroups.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    SendPropertyChanging();
                    _SettingsGroupID = value;
                    SendPropertyChanged("SettingsGroupID");
                }
            }
        }

        /// <summary>
        /// The group of this setting; its ID is written into SettingsGroupID when both are saved.
        /// </summary>
        [Association(Name = "SettingsGroups_NameValuePairs", Storage = "_SettingsGroups", ThisKey = "SettingsGroupID", OtherKey = "ID", IsForeignKey = true)]
        public SettingsGroups SettingsGroups
        {
            get { return _SettingsGroups.Entity; }
            set
            {
                // Also proceeds on the first assignment even when the value matches, so assigning
                // null marks the reference as assigned.
                if ((object)_SettingsGroups.Entity != (object)value || !_SettingsGroups.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    _SettingsGroups.Entity = value;
                    // A null group stores 0, because the key is a non-nullable int. SettingsGroups
                    // has no collection of pairs, so no back-reference is updated here.
                    _SettingsGroupID = value != null ? value.ID : default(int);
                    SendPropertyChanged("SettingsGroups");
                }
            }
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

        /// <summary>
        /// Unlike the changing event, each call allocates new args that carry the property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
