/*
 * Treats two doubles as equal when they differ by strictly less than tick, default 0.1.
 */
using System;

namespace IXDELIA.PriraDex.Monitor.Views
{
    public static class MathExtension
    {
        public static bool EqualValue(this double d1, double d2, double tick = 0.1)
        {
            return Math.Abs(d1 - d2) < tick;
        }
    }
}
