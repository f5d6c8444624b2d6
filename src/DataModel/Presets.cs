/*
 * Maps one preset: a name, a folders string and an optional wipe method linked through the
 * nullable MethodID. The Methods setter keeps both sides of the link consistent. It takes the
 * preset out of the old method's Presets collection, adds it to the new one's, and copies the new
 * method's ID into MethodID. Setters raise change notifications only when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL entity for one preset: a name, the folders it covers and its wipe method.
    /// </summary>
    [Table]
    public class Presets : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// A single args instance is shared by every PropertyChanging raise.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private string _Name;
        /// <summary>
        /// A single string column of up to 4000 characters; the example caller passes several paths
        /// separated by semicolons.
        /// </summary>
        private string _Folders;
        /// <summary>
        /// Nullable, so a preset can exist without a method.
        /// </summary>
        private Nullable<int> _MethodID;
        private EntityRef<Methods> _Methods;

        public Presets()
        {
            _Methods = default(EntityRef<Methods>);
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

        [Column(Storage = "_Folders", DbType = "NVarChar(4000)")]
        public string Folders
        {
            get { return _Folders; }
            set
            {
                if (_Folders != value)
                {
                    SendPropertyChanging();
                    _Folders = value;
                    SendPropertyChanged("Folders");
                }
            }
        }

        [Column(Storage = "_MethodID", DbType = "Int")]
        public Nullable<int> MethodID
        {
            get { return _MethodID; }
            set
            {
                if (_MethodID != value)
                {
                    // Once the Methods reference is loaded or assigned, MethodID may only change
                    // through the Methods property.
                    if (_Methods.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    SendPropertyChanging();
                    _MethodID = value;
                    SendPropertyChanged("MethodID");
                }
            }
        }

        /// <summary>
        /// The preset's wipe method; null when it has none.
        /// </summary>
        [Association(Name = "Methods_Presets", Storage = "_Methods", ThisKey = "MethodID", OtherKey = "ID", IsForeignKey = true)]
        public Methods Methods
        {
            get { return _Methods.Entity; }
            set
            {
                Methods previousValue = _Methods.Entity;
                // Proceeds on a different method, or on the first assignment even when the value
                // matches.
                if ((object)previousValue != (object)value || !_Methods.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The reference is cleared before the removal. If the removal leads back
                        // into this setter with null, the check above sees null equal to null on
                        // an assigned reference and returns, so it does not loop.
                        _Methods.Entity = null;
                        previousValue.Presets.Remove(this);
                    }
                    _Methods.Entity = value;
                    if (value != null)
                    {
                        // If the Add leads back into this setter with the same method, the
                        // reference is already set and the check returns; after that the method's
                        // ID is copied into the key.
                        value.Presets.Add(this);
                        _MethodID = value.ID;
                    }
                    else
                    {
                        // A null method clears the key to null, which the nullable column allows.
                        _MethodID = default(Nullable<int>);
                    }
                    SendPropertyChanged("Methods");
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
        /// Allocates new args that name the changed property on each call.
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
