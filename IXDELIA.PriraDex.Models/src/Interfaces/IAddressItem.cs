using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// A register item. Items form a tree through Parent and Children, linked by PrimaryNo and
    /// SubNo (see LinkParentAndChildren). A null Value or Int64Value means not yet read.
    /// </summary>
    public interface IAddressItem : IComparable, INotifyPropertyChanged
    {
        int Address { get; set; }
        IList<IAddressItem> Children { get; set; }
        int Id { get; set; }
        string Name { get; set; }
        IList<IAddressItem> Neighbors { get; set; }
        IAddressItem Parent { get; set; }
        int PrimaryNo { get; set; }
        int? SubNo { get; set; }
        long? Value { get; set; }
        long? Int64Value { get; set; }
        DataType DataType { get; set; }
    }
}
