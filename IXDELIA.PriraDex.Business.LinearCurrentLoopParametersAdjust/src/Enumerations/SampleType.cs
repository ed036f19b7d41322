/*
 * Lists the sample types offered as a choice; an attribute ties each member to a Resources entry,
 * and the numeric values are set explicitly.
 */
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Properties;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Enumerations
{
    public enum SampleType
    {
        [LocalizableEnumName(typeof(Resources), nameof(Resources.Current))]
        Current = 0,

        [LocalizableEnumName(typeof(Resources), nameof(Resources.None))]
        None = 1
    }
}
