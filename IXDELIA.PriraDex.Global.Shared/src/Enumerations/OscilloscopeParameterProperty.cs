/*
 * Oscilloscope parameter flags; CurrentIntensity (1) and Percentage (2) combine bitwise, so both
 * together give 3.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    using System;

    [Flags]
    public enum OscilloscopeParameterProperty
    {
        None = 0,

        /// <summary>
        /// 电流值键
        /// </summary>
        CurrentIntensity = 1,
        Percentage = 1 << 1
    }
}
