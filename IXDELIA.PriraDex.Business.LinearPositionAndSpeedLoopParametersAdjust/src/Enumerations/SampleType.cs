/*
 * Kinds of measured samples, each mapped by an attribute to a localized display name in the
 * resources.
 */
using System.Windows;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations
{
    public enum SampleType
    {
        /// <summary>
        /// Explicit values 0 to 3 keep each member's number fixed even if members are reordered.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "Velocity")]
        Velocity = 0,
        [LocalizableEnumName(typeof(Properties.Resources), "Position")]
        Position = 1,
        [LocalizableEnumName(typeof(Properties.Resources), "PositionOffset")]
        PositionOffset = 2,
        [LocalizableEnumName(typeof(Properties.Resources), "Current")]
        Current = 3,
    }
}
