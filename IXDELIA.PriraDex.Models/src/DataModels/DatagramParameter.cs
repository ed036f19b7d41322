/*
 * Holds one telegram word both as a Datagram table row (the properties marked as database columns)
 * and as runtime state: the decoders, the polled values and the tree links. Only Int64Value raises
 * PropertyChanged, so a bound view sees a new polled value through it and not through Value, whose
 * setter raises nothing. CompareTo sorts words the same way Parameter does.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// 报文参数. A row of the Datagram table: a word of a received or sent telegram. Groups is a
    /// bit mask of the telegrams it belongs to; Decoders show its value and bits.
    /// </summary>
    public class DatagramParameter : IAddressItem
    {
        private long? _int64Value;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every list starts empty rather than null, so the linking and decoder-loading code can
        /// add to a new item at once.
        /// </summary>
        public DatagramParameter()
        {
            Neighbors = new List<IAddressItem>();
            Children = new List<IAddressItem>();
            Decoders = new List<DatagramDecoder>();
        }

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
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public RawValueCalculateMethod CalculateMethod { get; set; }

        [DatabaseColumn]
        public DatagramType DatagramType { get; set; }

        [DatabaseColumn]
        public int Groups { get; set; }

        public IList<DatagramDecoder> Decoders { get; set; }

        public long? Value { get; set; }

        public long? Int64Value
        {
            get => _int64Value;
            // Each set raises the event, even when the new value equals the old one.
            set { _int64Value = value; OnPropertyChanged(); }
        }

        public IList<IAddressItem> Children { get; set; }

        public IList<IAddressItem> Neighbors { get; set; }

        public IAddressItem Parent { get; set; }

        /// <summary>
        /// Orders by PrimaryNo, then SubNo; an item without SubNo comes before its sub-items.
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null or any object that is not a DatagramParameter gives 1, so this item sorts
            // after it.
            var b = obj as DatagramParameter;
            if (b == null)
                return 1;
            if (PrimaryNo != b.PrimaryNo)
                return PrimaryNo - b.PrimaryNo;
            if (SubNo == null && b.SubNo == null)
                return 0;
            // Two sub-items are ordered by the difference of their SubNo: for 5.1 against 5.3 the
            // result is -2. A whole word 5 against its sub-item 5.2 falls through to the last line
            // and gives -1.
            if (SubNo != null && b.SubNo != null)
                return SubNo.Value - b.SubNo.Value;
            return SubNo == null ? -1 : 1;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
