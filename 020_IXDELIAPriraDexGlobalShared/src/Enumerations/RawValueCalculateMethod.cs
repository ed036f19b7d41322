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
        CombineByShift64
    }
}
