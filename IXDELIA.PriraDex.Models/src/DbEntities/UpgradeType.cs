using System;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// The tables an upgrade handles; each flag runs its own step.
    /// </summary>
    [Flags]
    public enum UpgradeType
    {
        PnParameter = 1,
        AlarmParameter = 1 << 1,
        MonitorParameter = 1 << 2,
        OscilloscopeParameter = 1 << 3,
        IOParameter = 1 << 4,
        PinParameter = 1 << 5
    }
}
