namespace IXDELIA.PriraDex.DataSource.Enums
{
    /// <summary>
    /// 参数数据类型
    /// </summary>
    public enum DataType { UnsignedShort, Short, UnsignedInt, Int, Float32, Binary, Hex, Int64,UInt64 };
}
