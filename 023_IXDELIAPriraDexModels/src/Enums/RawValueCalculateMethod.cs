namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// How register words are combined into a value. The first four keep the numbering of the
    /// earlier version; the others are the names the pages use.
    /// </summary>
    public enum RawValueCalculateMethod
    {
        Common,
        CombineByMultiplyBy10000,
        CombineByShift,
        CombineByShift64,
        Raw,
        NoCalculation,
        U16_8Bit,
        U32_16Bit,
        One,
        Two,
        Two_II,
        Four,
        CombineByGreateThan0xFFFF,
        CombineByGreateThan0xFFFFFFFF
    }
}
