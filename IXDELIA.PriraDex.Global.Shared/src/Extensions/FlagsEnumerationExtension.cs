/*
 * Sets or clears flag bits on an enum value. Both operands are widened to Int64, the bits are
 * combined, and Enum.ToObject converts the result back to T.
 */
using System;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class FlagsEnumerationExtension
    {
        public static T SetFlag<T>(this T obj, T flag)
            where T : struct, IConvertible
        {
            // The struct, IConvertible constraint also accepts primitives such as int, so the enum
            // check has to happen at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be a eumerated type.");
            }

            return (T) Enum.ToObject(typeof(T), Convert.ToInt64(obj) | Convert.ToInt64(flag));
        }

        public static T ClearFlag<T>(this T obj, T flag)
            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be a eumerated type.");
            }

            // Example: value 0b0111 with flag 0b0010 gives 0b0101.
            return (T) Enum.ToObject(typeof(T), Convert.ToInt64(obj) & ~Convert.ToInt64(flag));
        }
    }
}
