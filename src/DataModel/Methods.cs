/*
 * LINQ to SQL entity for one wipe method row: name, description, flags, repeat count, its presets,
 * and a link to the first row of a chain of Nodes rows. Each node holds either a random flag or a
 * byte pattern and points to the next node. WipeSteps turns that chain into an observable list of
 * step objects on first read. HaveChanges reports edits to that list or to its pattern steps.
 * AssignWipeStep rewrites the chain through a given data context and drops the cached list, so the
 * next read rebuilds it. Mapped setters raise changing, then changed events for change tracking.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Threading;
using SettingsConfiguration.CustomMethodConfigure;
using SettingsConfiguration.MethodConfigure;

namespace SettingsConfiguration.DataModel
{
    [Table]
    public class Methods : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Wipe step managment
        /// <summary>
        /// Guards the lazy load of _wipeSteps. Only one thread can hold the upgradeable lock at a
        /// time, so the chain is read into a list once.
        /// </summary>
        private readonly ReaderWriterLockSlim _wipeStepsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Set by list edits and AddWipeStep; cleared only by AssignWipeStep.
        /// </summary>
        private bool _haveChanges;
        private ObservableCollection<WipeStep> _wipeSteps;
        public ObservableCollection<WipeStep> WipeSteps
        {
            get
            {
                _wipeStepsLock.EnterUpgradeableReadLock();
                try
                {
                    // The null check runs under the upgradeable lock, so a second caller waits and
                    // then sees the list already built.
                    if (_wipeSteps == null)
                    {
                        _wipeStepsLock.EnterReadLock();
                        try
                        {
                            //get steps from db
                            _wipeSteps = GetWipeStepsByNodes(Nodes);
                        }
                        finally
                        {
                            _wipeStepsLock.ExitReadLock();
                        }
                    }
                    return _wipeSteps;
                }
                finally
                {
                    _wipeStepsLock.ExitUpgradeableReadLock();
                }
            }
            set
            {
                SendPropertyChanged("WipeSteps");
            }
        }
        /// <summary>
        /// True if the list itself was edited or any PatternWipeStep in it reports changed bits.
        /// Reading this loads the steps if they are not cached yet.
        /// </summary>
        public bool HaveChanges
        {
            get
            {
                return _haveChanges ||
                       WipeSteps.OfType<PatternWipeStep>().Any(u => u.HaveChanges);
            }
        }

        public void AddWipeStep(WipeStep step)
        {
            WipeSteps.Add(step);
            _haveChanges = true;
        }

        /// <summary>
        /// Deletes the whole existing chain, then builds a new one from wipeSteps and points this
        /// method at its head. The chain is walked by reassigning Nodes to each NextNode, which
        /// leaves Nodes null when the walk ends.
        /// </summary>
        public void AssignWipeStep(ObservableCollection<WipeStep> wipeSteps, SettingsDB dataContext)
        {
            //delete all old nodes
            Nodes = Nodes;
            while (Nodes != null)
            {
                dataContext.Nodes.DeleteOnSubmit(Nodes);
                Nodes = Nodes.NextNode;
            }
            dataContext.SubmitChanges();

            //create new nodes
            Nodes result = null;
            // The list is walked backwards so each new node can point at the one built before it.
            // For steps [A, B, C], C is made with NextNode null, then B pointing to C, then A
            // pointing to B. A becomes the head, keeping the original order.
            foreach (var wipeStep in wipeSteps.Reverse())
            {
                var node = new Nodes
                               {
                                   NextNode = result, 
                                   IsRandom = wipeStep.IsRandomStep,
                                   Pattern = wipeStep.IsRandomStep ? null : new Binary((wipeStep as PatternWipeStep).Pattern)
                               };
                
                dataContext.Nodes.InsertOnSubmit(node);
                // Each node is inserted and submitted on its own before the next node references
                // it.
                dataContext.SubmitChanges();

                result = node;
            }
            Nodes = result;
            dataContext.SubmitChanges();
            // Clearing the cache makes the next WipeSteps read rebuild the list from the new
            // chain, and clears the change flag.
            _wipeSteps = null;
            _haveChanges = false;
        }

        /// <summary>
        /// Follows NextNode from the given head and converts each node to a step; a null head
        /// yields an empty list.
        /// </summary>
        private ObservableCollection<WipeStep> GetWipeStepsByNodes(Nodes node)
        {
            var result = new ObservableCollection<WipeStep>();
            for (var item = node; item != null; item = item.NextNode)
                result.Add(WipeFromNode(item));
            // The handler is attached only after the list is filled, so loading does not mark the
            // method changed, but any later add, remove or replace does.
            result.CollectionChanged +=
                delegate
                    {
                        _haveChanges = true;
                    };
            return result;
        }
        private static WipeStep WipeFromNode(Nodes node)
        {
            if (node.IsRandom)
            {
                return new RandomSequenceWipeStep();
            }

            // Assigning Pattern marks the step as changed, so the mark is cleared after it: loading
            // is no change.
            return new PatternWipeStep {Pattern = node.Pattern == null ? null : node.Pattern.ToArray(), HaveChanges = false};
        }
        #endregion

        /// <summary>
        /// Shared for every changing event; it names no property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ID;
        private bool _IsCustom;
        private Nullable<int> _NodeID;
        private string _Name;
        private string _Desciption;
        private bool _IsSetZeroAfterWipe;
        private int _RepeatCount;
        private EntitySet<Presets> _Presets;
        private EntityRef<Nodes> _Nodes;

        public Methods()
        {
            _Presets = new EntitySet<Presets>(new Action<Presets>(attach_Presets), new Action<Presets>(detach_Presets));
            _Nodes = default(EntityRef<Nodes>);
        }

        /// <summary>
        /// The database generates the identity on insert and syncs it back into this field.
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

        [Column(Storage = "_IsCustom", DbType = "Bit NOT NULL")]
        public bool IsCustom
        {
            get { return _IsCustom; }
            set
            {
                if (_IsCustom != value)
                {
                    SendPropertyChanging();
                    _IsCustom = value;
                    SendPropertyChanged("IsCustom");
                }
            }
        }

        [Column(Storage = "_NodeID", DbType = "Int")]
        public Nullable<int> NodeID
        {
            get { return _NodeID; }
            set
            {
                if (_NodeID != value)
                {
                    // Once the Nodes reference is loaded or assigned, the key cannot be set
                    // directly; it must change through Nodes so the key and the entity stay in
                    // step.
                    if (_Nodes.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    SendPropertyChanging();
                    _NodeID = value;
                    SendPropertyChanged("NodeID");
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

        [Column(Storage = "_Desciption", DbType = "NVarChar(500) NOT NULL", CanBeNull = false)]
        public string Desciption
        {
            get { return _Desciption; }
            set
            {
                if (_Desciption != value)
                {
                    SendPropertyChanging();
                    _Desciption = value;
                    SendPropertyChanged("Desciption");
                }
            }
        }

        [Column(Storage = "_IsSetZeroAfterWipe", DbType = "Bit NOT NULL")]
        public bool IsSetZeroAfterWipe
        {
            get { return _IsSetZeroAfterWipe; }
            set
            {
                if (_IsSetZeroAfterWipe != value)
                {
                    SendPropertyChanging();
                    _IsSetZeroAfterWipe = value;
                    SendPropertyChanged("IsSetZeroAfterWipe");
                }
            }
        }

        [Column(Storage = "_RepeatCount", DbType = "Int NOT NULL")]
        public int RepeatCount
        {
            get { return _RepeatCount; }
            set
            {
                if (_RepeatCount != value)
                {
                    SendPropertyChanging();
                    _RepeatCount = value;
                    SendPropertyChanged("RepeatCount");
                }
            }
        }

        /// <summary>
        /// One method owns many presets, joined by Presets.MethodID to this ID.
        /// </summary>
        [Association(Name = "Methods_Presets", Storage = "_Presets", ThisKey = "ID", OtherKey = "MethodID")]
        public EntitySet<Presets> Presets
        {
            get { return _Presets; }
            set { _Presets.Assign(value); }
        }

        [Association(Name = "Nodes_Methods", Storage = "_Nodes", ThisKey = "NodeID", OtherKey = "ID", IsForeignKey = true)]
        public Nodes Nodes
        {
            get { return _Nodes.Entity; }
            set
            {
                Nodes previousValue = _Nodes.Entity;
                // Runs when the reference differs, or when nothing has been loaded or assigned
                // yet, even if the same object is passed.
                if ((object)previousValue != (object)value || !_Nodes.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The old link is cleared before the old node's Methods set is told, which
                        // keeps both sides of the association consistent.
                        _Nodes.Entity = null;
                        previousValue.Methods.Remove(this);
                    }
                    _Nodes.Entity = value;
                    if (value != null)
                    {
                        value.Methods.Add(this);
                        // Copies the node's ID into the foreign key; with a null node the key
                        // becomes null.
                        _NodeID = value.ID;
                    }
                    else
                    {
                        _NodeID = default(Nullable<int>);
                    }
                    SendPropertyChanged("Nodes");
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

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called by the EntitySet when a preset is added; it sets the preset's back reference to
        /// this method.
        /// </summary>
        private void attach_Presets(Presets entity)
        {
            SendPropertyChanging();
            entity.Methods = this;
        }

        private void detach_Presets(Presets entity)
        {
            // Called when a preset is removed from the set; it clears the back reference.
            SendPropertyChanging();
            entity.Methods = null;
        }
    }
}
