/*
 * Data types a register value can take; values are implicit from 0, so reordering members changes
 * their underlying integers.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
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
        Integer16,
        Integer32,
        Integer64,
        Unsigned16,
        Unsigned32,
        Unsigned64
    }
}
