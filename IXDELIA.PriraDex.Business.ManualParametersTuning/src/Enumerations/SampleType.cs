/*
 * Lists the sample kinds, each member tagged with a key into Resources for its displayed name.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Properties;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations
{
    public enum SampleType
    {
        [LocalizableEnumName(typeof(Resources), "None")]
        None = 0,

        [LocalizableEnumName(typeof(Resources), "Velocity")]
        Velocity = 1,

        [LocalizableEnumName(typeof(Resources), "Position")]
        Position = 2,

        [LocalizableEnumName(typeof(Resources), "Offset")]
        Offset = 3,
    }
}
