/*
 * Names the ways a raw value is calculated; numbering is implicit from 0, so
 * Combine4x16BitsIn64Bits is 11, and inserting a member renumbers all later ones.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    /// <summary>
    /// Common is the default value (0).
    /// </summary>
    public enum RawValueCalculateMethod
    {
        Common,
        CombineByMultiplyBy10000,
        CombineByShift,
        CombineByShift64,
        None,
        SingleValue,
        TenThousandPlus,
        TwoAddresesNormal,
        FourAddressNoraml,
        Combine8BitsInOne16Bits,
        Combine2x16BitsIn32Bits,
        Combine4x16BitsIn64Bits
    }
}
