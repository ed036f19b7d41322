/*
 * Describes one monitored drive value. The DatabaseColumn properties come from its table row,
 * while AxisNumber, the address tree links and the read values are not table columns. Value,
 * Int64Value and IsMonitoring raise PropertyChanged on every set so bound views refresh. CompareTo
 * orders items by parameter number for sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A monitored value: its row in the Monitor table and, while monitoring, the axis and the
    /// value read from the drive.
    /// </summary>
    public class MonitorParameter : IAddressItem
    {
        private long? _int64Value;
        private bool _isMonitoring;
        private int? _value;

        public event PropertyChangedEventHandler PropertyChanged;

        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int? SubNo { get; set; }

        [DatabaseColumn]
        public int Address { get; set; }

        [DatabaseColumn]
        public int? AndBy { get; set; }

        [DatabaseColumn]
        public RawValueCalculateMethod CalculateMethod { get; set; }

        [DatabaseColumn]
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public MonitorParameterType Type { get; set; }

        [DatabaseColumn]
        public string Unit { get; set; }

        /// <summary>
        /// Not read from the table; whoever creates the item for an axis sets it.
        /// </summary>
        public uint AxisNumber { get; set; }

        /// <summary>
        /// Children and Neighbors start as empty lists, so callers can add to them without a null
        /// check; Parent stays null until set.
        /// </summary>
        public IList<IAddressItem> Children { get; set; } = new List<IAddressItem>();

        public IList<IAddressItem> Neighbors { get; set; } = new List<IAddressItem>();

        public IAddressItem Parent { get; set; }

        /// <summary>
        /// Value and Int64Value are separate stores; setting one leaves the other unchanged.
        /// </summary>
        public int? Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
            }
        }

        public long? Int64Value
        {
            get => _int64Value;
            set
            {
                _int64Value = value;
                OnPropertyChanged();
            }
        }

        public bool IsMonitoring
        {
            get => _isMonitoring;
            set
            {
                _isMonitoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Orders by PrimaryNo, then SubNo; an item without SubNo comes before its sub-items.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Anything that is not an IAddressItem, null included, makes this return 1, so this
            // item sorts after it.
            if (!(obj is IAddressItem other))
            {
                return 1;
            }

            // Nullable.Compare treats null as less than any value and two nulls as equal.
            // PrimaryNo 5 with no SubNo against PrimaryNo 5 with SubNo 2 gives a negative result.
            // 5/3 against 6/1 is decided by PrimaryNo alone.
            return PrimaryNo != other.PrimaryNo
                ? PrimaryNo.CompareTo(other.PrimaryNo)
                : Nullable.Compare(SubNo, other.SubNo);
        }

        public override string ToString()
        {
            return Name;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
