/*
 * One monitor item of the Monitor table: properties marked DatabaseColumn come from its columns,
 * while AxisNumber, IsMonitoring, the two values and the tree links are not columns. Name,
 * IsMonitoring and Int64Value raise PropertyChanged under their own names when set; Value and the
 * other properties do not. The constructor starts both link lists empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// 监控参数. A row of the Monitor table; Name is a resource key. AxisNumber is the axis the
    /// monitor page reads it for.
    /// </summary>
    public class MonitorParameter : IAddressItem
    {
        private long? _int64Value;
        /// <summary>
        /// New items start with IsMonitoring true.
        /// </summary>
        private bool _isMonitoring = true;
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public MonitorParameter()
        {
            Neighbors = new List<IAddressItem>();
            Children = new List<IAddressItem>();
        }

        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int? SubNo { get; set; }

        [DatabaseColumn]
        public int Address { get; set; }

        [DatabaseColumn]
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public string Unit { get; set; }

        [DatabaseColumn]
        public MonitorParameterType Type { get; set; }

        [DatabaseColumn]
        public RawValueCalculateMethod CalculateMethod { get; set; }

        /// <summary>
        /// Mask applied to the raw register value; null takes the whole value.
        /// </summary>
        [DatabaseColumn]
        public int? AndBy { get; set; }

        [DatabaseColumn]
        public bool IsInterfaceDisplay { get; set; }

        public uint AxisNumber { get; set; }

        public bool IsMonitoring
        {
            get => _isMonitoring;
            set { _isMonitoring = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Setting Value raises no PropertyChanged, unlike Int64Value.
        /// </summary>
        public long? Value { get; set; }

        public long? Int64Value
        {
            get => _int64Value;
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
            var b = obj as MonitorParameter;
            // Anything that is not a MonitorParameter, null included, gives 1 and sorts before
            // this item.
            if (b == null)
                return 1;
            if (PrimaryNo != b.PrimaryNo)
                return PrimaryNo - b.PrimaryNo;
            if (SubNo == null && b.SubNo == null)
                return 0;
            if (SubNo != null && b.SubNo != null)
                return SubNo.Value - b.SubNo.Value;
            // Exactly one SubNo is null here, and that item is the parent, so (7, null) precedes
            // (7, 0).
            return SubNo == null ? -1 : 1;
        }

        public override string ToString()
        {
            // Null until Name is set.
            return Name;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the Name setter raises "Name"
        /// without passing it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
