namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// How register words are combined into a value: one word, two words as high * 10000 + low,
    /// two words and four words low word first. The numbering is the earlier version's, stored by
    /// number; the others are the names the pages use for them.
    /// </summary>
    public enum RawValueCalculateMethod
    {
        Common,
        CombineByMultiplyBy10000,
        CombineByShift,
        CombineByShift64,
        Raw = Common,
        NoCalculation = Common,
        U16_8Bit = Common,
        One = Common,
        Two_II = CombineByMultiplyBy10000,
        U32_16Bit = CombineByShift,
        Two = CombineByShift,
        CombineByGreateThan0xFFFF = CombineByShift,
        Four = CombineByShift64,
        CombineByGreateThan0xFFFFFFFF = CombineByShift64
    }
}
