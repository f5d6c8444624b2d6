/*
 * Maps one pass of a wipe method to a row. Passes form a singly linked chain through the
 * self-referencing NextNodeID/NextNode pair, so following NextNode until it is null visits them in
 * order. The Methods collection holds the Methods rows whose NodeID refers to this node. Setters
 * raise change notifications only on real changes. A foreign key cannot be changed directly once
 * its reference is loaded or assigned.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SettingsConfiguration.DataModel
{
    /// <summary>
    /// LINQ to SQL entity for one pass of a method: a random pass, or a pattern pass with its
    /// bytes. NextNode links the passes of a method into a chain.
    /// </summary>
    [Table]
    public class Nodes : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private bool _IsRandom;
        /// <summary>
        /// LINQ to SQL's byte wrapper; the column caps a pattern at 4096 bytes.
        /// </summary>
        private Binary _Pattern;
        private Nullable<int> _NextNodeID;
        private EntityRef<Nodes> _NextNode;
        /// <summary>
        /// Built in the constructor with attach/detach callbacks, so adding a method to this set
        /// points that method's Nodes at this node, and removing it clears that reference.
        /// </summary>
        private EntitySet<Methods> _Methods;

        public Nodes()
        {
            _NextNode = default(EntityRef<Nodes>);
            _Methods = new EntitySet<Methods>(new Action<Methods>(attach_Methods), new Action<Methods>(detach_Methods));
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

        [Column(Storage = "_IsRandom", DbType = "Bit NOT NULL")]
        public bool IsRandom
        {
            get { return _IsRandom; }
            set
            {
                if (_IsRandom != value)
                {
                    SendPropertyChanging();
                    _IsRandom = value;
                    SendPropertyChanged("IsRandom");
                }
            }
        }

        /// <summary>
        /// The pattern bytes; null for a random pass.
        /// </summary>
        [Column(Storage = "_Pattern", DbType = "VarBinary(4096)")]
        public Binary Pattern
        {
            get { return _Pattern; }
            set
            {
                if (_Pattern != value)
                {
                    SendPropertyChanging();
                    _Pattern = value;
                    SendPropertyChanged("Pattern");
                }
            }
        }

        /// <summary>
        /// Nullable, so the last pass of a chain stores null.
        /// </summary>
        [Column(Storage = "_NextNodeID", DbType = "Int")]
        public Nullable<int> NextNodeID
        {
            get { return _NextNodeID; }
            set
            {
                if (_NextNodeID != value)
                {
                    // Once NextNode is loaded or assigned, the link may only change through
                    // NextNode.
                    if (_NextNode.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    SendPropertyChanging();
                    _NextNodeID = value;
                    SendPropertyChanged("NextNodeID");
                }
            }
        }

        /// <summary>
        /// The next pass of the chain; null for the last one.
        /// </summary>
        [Association(Name = "Nodes_Nodes", Storage = "_NextNode", ThisKey = "NextNodeID", OtherKey = "ID", IsForeignKey = true)]
        public Nodes NextNode
        {
            get { return _NextNode.Entity; }
            set
            {
                // Also proceeds on the first assignment even when the value matches, which marks
                // the reference as assigned.
                if ((object)_NextNode.Entity != (object)value || !_NextNode.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    _NextNode.Entity = value;
                    // Unlike the int keys elsewhere, a null next node clears the key to null
                    // rather than 0.
                    _NextNodeID = value != null ? value.ID : default(Nullable<int>);
                    SendPropertyChanged("NextNode");
                }
            }
        }

        /// <summary>
        /// Rows of Methods whose NodeID equals this node's ID.
        /// </summary>
        [Association(Name = "Nodes_Methods", Storage = "_Methods", ThisKey = "ID", OtherKey = "NodeID")]
        public EntitySet<Methods> Methods
        {
            get { return _Methods; }
            // Assign replaces the items, not the set object, so the callbacks registered in the
            // constructor stay in place.
            set { _Methods.Assign(value); }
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
        /// Runs when a method enters the set and points that method back at this node.
        /// </summary>
        private void attach_Methods(Methods entity)
        {
            SendPropertyChanging();
            entity.Nodes = this;
        }

        private void detach_Methods(Methods entity)
        {
            // Runs when a method leaves the set and clears its reference to this node.
            SendPropertyChanging();
            entity.Nodes = null;
        }
    }
}
