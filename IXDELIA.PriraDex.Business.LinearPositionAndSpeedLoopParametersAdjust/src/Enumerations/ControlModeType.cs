/*
 * Control modes on offer; only position control exists, and its display name comes from a
 * localized resource.
 */
using System.Windows;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations
{
    public enum ControlModeType
    {
        [LocalizableEnumName(typeof(Properties.Resources), "PositionControlMode")]
        PositionControlMode = 0
    }
}
