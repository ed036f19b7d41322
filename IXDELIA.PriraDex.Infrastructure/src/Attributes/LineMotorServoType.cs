using System;

namespace IXDELIA.PriraDex.Infrastructure.Attributes
{
    /// <summary>
    /// Drive types as bit flags, so an attribute can name several (All &amp; ~LinearSpool) and a
    /// drive's type is tested with &amp;.
    /// </summary>
    [Flags]
    public enum LineMotorServoType
    {
        ESP10L = 1,
        LinearLead = 2,
        LinearSpool = 4,
        DirectDriverMotor = 8,
        RotaryMotor = 16,
        All = ESP10L | LinearLead | LinearSpool | DirectDriverMotor | RotaryMotor
    }
}
