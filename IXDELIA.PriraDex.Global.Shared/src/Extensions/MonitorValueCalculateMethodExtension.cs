/*
 * Tells whether a RawValueCalculateMethod is one of the three combine methods:
 * CombineByMultiplyBy10000, CombineByShift or CombineByShift64. Every other value, including
 * undefined ones, gives false.
 */
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class MonitorValueCalculateMethodExtension
    {
        public static bool IsCombineMethod(this RawValueCalculateMethod calculateMethod)
        {
            return calculateMethod == RawValueCalculateMethod.CombineByMultiplyBy10000 ||
                   calculateMethod == RawValueCalculateMethod.CombineByShift ||
                   calculateMethod == RawValueCalculateMethod.CombineByShift64;
        }
    }
}
