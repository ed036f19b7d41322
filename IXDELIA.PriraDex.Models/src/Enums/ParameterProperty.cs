/*
 * Parameter flag bits: None is zero, and All (-1) sets every bit.
 */
using System;

namespace IXDELIA.PriraDex.Models.Enums
{
    [Flags]
    public enum ParameterProperty
    {
        None,
        Parameter = 1,
        Reserverd = 1 << 1,
        ManualParametersTuning = 1 << 2,
        Prefix = 1 << 3,
        EditFlash = 1 << 4,
        All = -1
    }
}
