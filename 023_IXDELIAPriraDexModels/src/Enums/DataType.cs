namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Data type of a register value. The first eight keep the numbering of the earlier version;
    /// the others are the names the pages use. Stored as text and read back with Enum.Parse.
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
        Int16,
        Int16U,
        UInt16,
        UInt16Hex,
        Int32,
        UInt32,
        Uint8,
        Uint16,
        Uint32,
        Uint64,
        UINT,
        Boolean,
        HexaDecimal,
        FloatPoint,
        Unsigned
    }
}
