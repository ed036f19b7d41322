using System;
using IXDELIA.PriraDex.DataSource.Enums;

namespace IXDELIA.PriraDex.DataSource.Ex
{
    public static class DataTypeExtensions
    {
        /// <summary>
        /// Numeric base used to show a value; Float32, Int64 and UInt64 show in decimal.
        /// </summary>
        public static int ToBase(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.UnsignedShort:
                case DataType.Short:
                case DataType.Int:
                case DataType.UnsignedInt:
                case DataType.Float32:
                case DataType.Int64:
                case DataType.UInt64: return 10;
                case DataType.Binary: return 2;
                case DataType.Hex: return 16;
                default: throw new ArgumentOutOfRangeException("DataType");
            }
        }
    }
}
