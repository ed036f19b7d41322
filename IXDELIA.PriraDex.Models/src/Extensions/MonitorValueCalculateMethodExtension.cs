/*
 * Reports whether a raw-value calculation method builds its result by combining several raw
 * values: multiply by 10000, shift, or 64-bit shift.
 */
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Extensions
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
