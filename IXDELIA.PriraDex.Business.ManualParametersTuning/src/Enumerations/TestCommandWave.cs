/*
 * Lists the test command wave shapes, each tagged with a key into Resources for its displayed
 * name.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Properties;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations
{
    public enum TestCommandWave
    {
        [LocalizableEnumName(typeof(Resources), "PositionSlope")]
        PositionSlope = 1,

        [LocalizableEnumName(typeof(Resources), "PositionSine")]
        PositionSine = 2,

        /// <summary>
        /// Values jump from 2 to 10, so code must not treat these numbers as contiguous indexes.
        /// </summary>
        [LocalizableEnumName(typeof(Resources), "PositionStepwise")]
        PositionStepwise = 10,

        [LocalizableEnumName(typeof(Resources), "SpeedTrapezoid")]
        SpeedTrapezoid = 11,
    }
}
