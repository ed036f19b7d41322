namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Data type of a register value. The first eight keep the numbering of the earlier version;
    /// FloatPoint and Uint8 are types of their own; the others are the names the pages use for
    /// them. Stored as text and read back with Enum.Parse.
    /// </summary>
    public enum DataType
    {
        UnsignedShort,
        Short,
        UnsignedInt,
        Int,
        Binary,
        Hex,
        Int64,
        UInt64,
        FloatPoint,
        Uint8,
        Int16U = UnsignedShort,
        UInt16 = UnsignedShort,
        Uint16 = UnsignedShort,
        UINT = UnsignedShort,
        Unsigned = UnsignedShort,
        Int16 = Short,
        UInt32 = UnsignedInt,
        Uint32 = UnsignedInt,
        Int32 = Int,
        Boolean = Binary,
        HexaDecimal = Hex,
        UInt16Hex = Hex,
        Uint64 = UInt64
    }
}
