/*
 * Wipe step that writes a fixed byte pattern. The pattern is kept in two forms that track each
 * other: a byte array, and a bit collection of SmartBool items for the UI. Setting Pattern
 * rebuilds the bits. Any change to the bits, or to a single bit's Value, rebuilds the bytes,
 * refreshes the hex text and sets HaveChanges. ToString shows the first bytes in hex.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using SettingsConfiguration.CustomMethodConfigure;
using SettingsConfiguration.Properties;

namespace SettingsConfiguration.MethodConfigure
{
    public class PatternWipeStep : WipeStep
    {
        private const int MIN_SIZE = 1, MAX_SIZE = 4096;
        private const int MAX_SHOWN = 5; //in wipe steps dump
        private const string SPACE = " ";
        private const string ELLIPSIS = "... ";
        private byte[] _pattern = new byte[0];

        public PatternWipeStep()
        {
            // Constructing a step does not count as a change.
            HaveChanges = false;
            _patternAsCollection = new ObservableCollection<SmartBool>();
            PatternAsCollection.CollectionChanged += PatternAsCollection_CollectionChanged;
        }
        /// <summary>
        /// Wipe pattern for this wipe step
        /// </summary>
        public byte[] Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                // The override of SendPropertyChanged then rebuilds the bit collection from these
                // bytes.
                _pattern = value;
                SendPropertyChanged("Pattern");
            }
        }

        //backing store
        private ObservableCollection<SmartBool> _patternAsCollection;
        /// <summary>
        /// Wipe pattern as collection of smart bools (for UI)
        /// </summary>
        public ObservableCollection<SmartBool> PatternAsCollection
        {
            get
            {
                return _patternAsCollection;
            }
            // The new collection gets the change handler, and the PatternAsCollection notification
            // recomputes the bytes from it.
            set
            {
                _patternAsCollection = value;
                PatternAsCollection.CollectionChanged += PatternAsCollection_CollectionChanged;
                SendPropertyChanged("PatternAsCollection");
            }
        }



        public override bool IsRandomStep { get { return false; } }
        private string formatPattern
        {
            get
            {
                // For bytes {0x0A, 0xFF} this gives " 0A FF ". For seven bytes, only the first
                // five are shown, followed by "... ".
                var result = SPACE;
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 0; i < Math.Min(Pattern.Length, MAX_SHOWN); i++)
                {
                    result += String.Format("{0:X02}{1}", _pattern[i], SPACE);
                }
                if (Pattern.Length > MAX_SHOWN)
                    result += ELLIPSIS;
                return result;
            }
        }

        public bool HaveChanges
        {
            get; set;
        }

        public override string ToString()
        {
            return formatPattern;
        }

        protected override void SendPropertyChanged(string propertyName)
        {
            base.SendPropertyChanged(propertyName);
            if (propertyName == "Pattern")
            {
                // BitArray lists each byte's bits from the lowest first, so the collection holds 8
                // bits per byte. A null Pattern leaves it empty, and the ToBytes call below then
                // makes the pattern an empty array.
                _patternAsCollection = new ObservableCollection<SmartBool>();
                if (Pattern != null)
                {
                    var bitArray = new BitArray(Pattern);
                    foreach (bool bit in bitArray)
                    {
                        AddBitToCollection(bit);
                    }
                }
                PatternAsCollection.CollectionChanged += PatternAsCollection_CollectionChanged;
                // Re-enters this method for "PatternAsCollection", which runs ToBytes and replaces
                // _pattern with an equal array rebuilt from the bits.
                SendPropertyChanged("PatternAsCollection");
                InvalidateHex();
                HaveChanges = true;
            }
            else if (propertyName == "PatternAsCollection")
            {
                ToBytes();
            }
        }

        /// <summary>
        /// Swaps in an empty collection without raising events, so the byte pattern stays as it was
        /// until the next add or change triggers ToBytes.
        /// </summary>
        public void ResetPatternAsCollection()
        {
            _patternAsCollection = new ObservableCollection<SmartBool>();
            PatternAsCollection.CollectionChanged += PatternAsCollection_CollectionChanged;
        }

        public void AddBitToCollection(bool bit)
        {
            var newSmartBool = new SmartBool { Value = bit };
            newSmartBool.PropertyChanged += smartBool_PropertyChanged;
            // Each add raises CollectionChanged, so the bytes are recomputed after every bit.
            PatternAsCollection.Add(newSmartBool);
        }

        void smartBool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                ToBytes();
                InvalidateHex();
                HaveChanges = true;
            }
        }

        private void ToBytes()
        {
            // Byte count is the bit count divided by 8, rounded up. For 10 bits that is 1 + 1 = 2
            // bytes. CopyTo fills the lowest bits first, and unused high bits of the last byte
            // stay zero. No bits gives an empty array.
            _pattern = new byte[(PatternAsCollection.Count % 8 == 0 ? 0 : 1) + PatternAsCollection.Count / 8];
            new BitArray(PatternAsCollection.Select(u => u.Value).
                ToArray()).CopyTo(_pattern, 0);
        }


        void PatternAsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ToBytes();
            InvalidateHex();
            HaveChanges = true;
        }

        public void InvalidateHex()
        {
            // Listeners bound to ToStringProperty re-read the hex text.
            SendPropertyChanged("ToStringProperty");
        }

        public void ReplaceBitAtIndex(bool bit, int index)
        {
            var newSmartBool = new SmartBool { Value = bit };
            newSmartBool.PropertyChanged += smartBool_PropertyChanged;
            // Replacing an item raises CollectionChanged, which recomputes the bytes. An index
            // outside the collection throws ArgumentOutOfRangeException.
            PatternAsCollection[index] = newSmartBool;
        }
    }
}
