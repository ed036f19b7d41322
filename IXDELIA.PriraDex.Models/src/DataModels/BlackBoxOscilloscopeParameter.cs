/*
 * One black-box oscilloscope channel: properties marked DatabaseColumn are filled from columns of
 * its row, while AxisIndex, the two values and the Parent, Children and Neighbors links are not
 * columns. The constructor starts both link lists empty, so items can be added without a null
 * check.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// 黑匣子示波器采样参数. A row of the BlackBoxOscilloscope table, the same shape as
    /// OscilloscopeParameter; AxisIndex is the axis whose address it holds.
    /// </summary>
    public class BlackBoxOscilloscopeParameter : IAddressItem
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BlackBoxOscilloscopeParameter()
        {
            Neighbors = new List<IAddressItem>();
            Children = new List<IAddressItem>();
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
        public RawValueCalculateMethod CalculateMethod { get; set; }

        [DatabaseColumn]
        public DataType DataType { get; set; }

        [DatabaseColumn]
        public Authority Authority { get; set; }

        [DatabaseColumn]
        public string Unit { get; set; }

        [DatabaseColumn]
        public OscilloscopeParameterProperty Property { get; set; }

        public int AxisIndex { get; set; }

        /// <summary>
        /// Value and Int64Value raise no PropertyChanged when set.
        /// </summary>
        public long? Value { get; set; }

        public long? Int64Value { get; set; }

        public IList<IAddressItem> Children { get; set; }

        public IList<IAddressItem> Neighbors { get; set; }

        public IAddressItem Parent { get; set; }

        /// <summary>
        /// Orders by PrimaryNo, then SubNo; an item without SubNo comes before its sub-items.
        /// </summary>
        public int CompareTo(object obj)
        {
            var b = obj as BlackBoxOscilloscopeParameter;
            // Anything else, null included, gives 1, so it sorts before this channel.
            if (b == null)
                return 1;
            if (PrimaryNo != b.PrimaryNo)
                return PrimaryNo - b.PrimaryNo;
            if (SubNo == null && b.SubNo == null)
                return 0;
            if (SubNo != null && b.SubNo != null)
                return SubNo.Value - b.SubNo.Value;
            // Here exactly one SubNo is null; that item is the parent and sorts first, so (5,
            // null) precedes (5, 0).
            return SubNo == null ? -1 : 1;
        }

        public override string ToString()
        {
            // Null when Name is unset.
            return Name;
        }
    }
}
