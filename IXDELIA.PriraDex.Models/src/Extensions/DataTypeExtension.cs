/*
 * Describes how each DataType is shown and interpreted. ToBase gives the number base used to
 * display a value, and IsSigned marks the signed integer types.
 */
using IXDELIA.PriraDex.Models.Enums;
using NLog;
using System;

namespace IXDELIA.PriraDex.Models.Extensions
{
    public static class DataTypeExtension
    {
        /// <summary>
        /// 数据类型转换为进制数
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <returns>进制数</returns>
        public static int ToBase(this DataType dataType)
        {
            // All four integer types display in decimal, Binary in base 2 and Hex in base 16; for
            // example, DataType.Short.ToBase() returns 10.
            switch (dataType)
            {
                case DataType.UnsignedShort:
                case DataType.Short:
                case DataType.UnsignedInt:
                case DataType.Int:
                    return 10;
                case DataType.Binary:
                    return 2;
                case DataType.Hex:
                    return 16;
                default:
                    // Any other value is logged before the exception is thrown, so unexpected
                    // types leave a trace in the log.
                    Logger.Error("DataType {0} is out of range.", dataType);
                    throw new ArgumentOutOfRangeException("DataType");
            }
        }

        /// <summary>
        /// 判断是否为有符号数据
        /// </summary>
        /// <param name="dataType">数据特征</param>
        /// <returns>true为有符号数，false为无符号数</returns>
        public static bool IsSigned(this DataType dataType)
        {
            // Only Short and Int count as signed; Binary and Hex are treated as unsigned.
            return dataType == DataType.Short || dataType == DataType.Int;
        }

        readonly static Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
