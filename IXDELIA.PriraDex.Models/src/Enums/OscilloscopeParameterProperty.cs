using System;

namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// A flags type: each member has its own bit and callers test them with HasFlag.
    /// </summary>
    [Flags]
    public enum OscilloscopeParameterProperty
    {
        None = 0,
        CurrentIntensity = 1,
        Velocity = 1 << 1,
        Sampling = 1 << 2,
        Ten = 1 << 3,
        Decimal = 1 << 4,
        PulseToCentiDegree = 1 << 5,
        RelativedToCurrentIntensity = 1 << 6,
        Related2RateCurrent = 1 << 7
    }
}
