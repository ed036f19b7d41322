/*
 * Holds one oscilloscope parameter record: its parameter number and sub-number, register address,
 * data type, calculation method, authority, unit and a nullable bound value. The properties marked
 * DatabaseColumn are the ones tagged for mapping to stored columns. Parent, Children and Neighbors
 * link records into a graph of IAddressItem objects. CompareTo orders records by PrimaryNo, then
 * SubNo. The Value setter reads DataType, so DataType should be assigned before Value.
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
    /// 示波器参数的参数数据单元对象
    /// </summary>
    public sealed class OscilloscopeParameter : IAddressItem, IComparable, INotifyPropertyChanged
    {
        private long? _value;
        public event PropertyChangedEventHandler PropertyChanged;

        #region 构造函数

        /// <summary>
        /// Neighbors and Children start as empty lists, so callers can add to them without a null
        /// check, though the public setters still allow replacing them with null.
        /// </summary>
        public OscilloscopeParameter()
        {
            Neighbors = new List<IAddressItem>();
            Children = new List<IAddressItem>();
        }

        #endregion

        #region 字段

        public int AxisIndex
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置隶属寄存器地址
        /// </summary>
        [DatabaseColumn]
        public int Address
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置地址数据计算方式
        /// </summary>
        [DatabaseColumn]
        public RawValueCalculateMethod CalculateMethod
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置地址子项的IAddressItem列表
        /// </summary>
        public IList<IAddressItem> Children
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置地址数据类型
        /// </summary>
        [DatabaseColumn]
        public DataType DataType
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置标识Id
        /// </summary>
        [DatabaseColumn]
        public int Id
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置权限
        /// </summary>
        [DatabaseColumn]
        public Authority Authority
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置参数名称
        /// </summary>
        [DatabaseColumn]
        public string Name
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置地址相邻项的IAddressItem列表
        /// </summary>
        public IList<IAddressItem> Neighbors
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置地址父项对象
        /// </summary>
        public IAddressItem Parent
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置参数号
        /// </summary>
        [DatabaseColumn]
        public int PrimaryNo
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置参数号子号
        /// </summary>
        [DatabaseColumn]
        public int? SubNo
        {
            get;

            set;
        }

        /// <summary>
        /// 获取或设置参数单位
        /// </summary>
        [DatabaseColumn]
        public string Unit
        {
            get;

            set;
        }

        [DatabaseColumn]
        public OscilloscopeParameterProperty Property { get; set; }

        /// <summary>
        /// 获取或设置地址的绑定值
        /// </summary>
        public long? Value
        {
            set
            {
                // When DataType is Short, a non-null value is narrowed to 16 bits. In an unchecked
                // context, 70000 is stored as 4464 and 65535 as -1. The check runs only while
                // setting Value, so changing DataType afterwards leaves the stored value as it
                // was.
                if (value != null && DataType == DataType.Short)
                    value = (short)value;
                _value = value;
            }
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Gets or sets the int64 value.
        /// </summary>
        public Int64? Int64Value { get; set; }

        [DatabaseColumn]
        public int? AndBy { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// Sorts by PrimaryNo first and then by SubNo. For example, (3, 1) against (5, 0) returns
        /// -2, and (5, 4) against (5, 2) returns 2.
        /// </summary>
        public int CompareTo(object obj)
        {
            var a = this;
            var b = obj as OscilloscopeParameter;
            // A null argument, or any object that is not an OscilloscopeParameter, compares as
            // smaller, so this instance sorts after it.
            if (b == null)
                return 1;
            if (a.PrimaryNo != b.PrimaryNo)
                return a.PrimaryNo - b.PrimaryNo;
            // Two records with the same PrimaryNo and no SubNo compare as equal.
            if (a.SubNo == null && b.SubNo == null)
                return 0;
            if (a.SubNo != null && b.SubNo != null)
                return a.SubNo.Value - b.SubNo.Value;
            // With one SubNo missing, the record without a SubNo sorts first, so (5, null) against
            // (5, 2) returns -1.
            if (a.SubNo == null)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Shows the parameter by its Name, which can be null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
