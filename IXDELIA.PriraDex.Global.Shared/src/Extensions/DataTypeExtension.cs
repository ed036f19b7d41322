/*
 * Converts a DataType to a radix and reports whether it is signed. ToBase gives 10 for
 * UnsignedShort, Short and Int, 2 for Binary and 16 for Hex.
 */
using System;

using IXDELIA.PriraDex.Global.Shared.Enumerations;

using NLog;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class DataTypeExtension
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static int ToBase(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.UnsignedShort:
                case DataType.Short:
                case DataType.Int:
                    return 10;
                case DataType.Binary:
                    return 2;
                case DataType.Hex:
                    return 16;
                // Only the listed types have a base; any other value is logged
                // and throws.
                default:
                    Logger.Error("DataType {0} is out of range.", dataType);
                    throw new ArgumentOutOfRangeException("DataType");
            }
        }

        /// <summary>
        /// True only for Short and Int. UnsignedShort, Binary, Hex and any other value count as
        /// unsigned, and unlike ToBase nothing is logged or thrown for unknown values.
        /// </summary>
        public static bool IsSigned(this DataType dataType)
        {
            return dataType == DataType.Short || dataType == DataType.Int;
        }
    }
}
