using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using Enumerations;

    /// <summary>
    /// Items form a tree through Parent, Children and Neighbors. All three are settable, so whoever
    /// sets them keeps the links consistent. Because null Value or Int64Value means not yet read,
    /// zero is a real reading.
    /// </summary>
    public interface IAddressItem : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// 地址
        /// </summary>
        int Address { get; set; }

        /// <summary>
        /// 子节点项，如果不知道确切的类型可用IEnumerable<T>
        /// </summary>
        IList<IAddressItem> Children { get; set; }

        /// <summary>
        /// 数据库中的PrimaryKey
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// 数字意义
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 兄弟节点项
        /// </summary>
        IList<IAddressItem> Neighbors { get; set; }

        /// <summary>
        /// 父节点项
        /// </summary>
        IAddressItem Parent { get; set; }

        /// <summary>
        /// 主操作码
        /// </summary>
        int PrimaryNo { get; set; }

        /// <summary>
        /// 子操作码，空值表示没有子操作码
        /// </summary>
        int? SubNo { get; set; }

        /// <summary>
        /// 值，空值表示还没读取
        /// </summary>
        int? Value { get; set; }

        /// <summary>
        /// 64位int类型的值，空值表示还没读取
        /// </summary>
        long? Int64Value { get; set; }

        /// <summary>
        /// 当前操作码对应的值的数据类型
        /// </summary>
        DataType DataType { get; set; }
    }
}
