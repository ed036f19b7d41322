/*
 * Defines two enumerations: one picks how a raw value is read as a number, the other picks a
 * trigger rule. Most members carry a LocalizableEnumName tag naming a key in Properties.Resources.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Enumerations
{
    /// <summary>
    /// Numbering starts at 1, so default(SpecifyDataType) is 0, which matches no named member.
    /// </summary>
    public enum SpecifyDataType
    {
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_16BitDecimal")]
        Signed16BitDecimal = 1,
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_Unsigned16BitDemical")]
        Unsigned16BitDecimal = 2,
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_32BitDecimal")]
        Signed32BitDecimal = 3,
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_Unsigned32BitDecimal")]
        Unsigned32BitDecimal = 4,
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_64BitDecimal")]
        Signed64BitDecimal = 5,
        [LocalizableEnumName(typeof(Properties.Resources), "SpecifyDataType_Unsigned64BitDecimal")]
        Unsigned64BitDecimal = 6,
        /// <summary>
        /// Float32 and Float64 carry no LocalizableEnumName tag and take the implicit values 7 and
        /// 8, following Unsigned64BitDecimal = 6.
        /// </summary>
        Float32,
        Float64
    }

    public enum TriggerMode
    {
        /// <summary>
        /// None takes the implicit value 0, so it is the default of any TriggerMode field.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_None")]
        None,
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_RisingEdge")]
        RisingEdge = 1,
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_FallingEdge")]
        FallingEdge = 2,
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_TriggerWhenUpdate")]
        TriggerWhenUpdate = 3,
        /// <summary>
        /// No member has the value 4; after TriggerWhenUpdate = 3 the numbering jumps to 5.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_LargerThanThreshold")]
        LargerThanThreshold = 5,
        [LocalizableEnumName(typeof(Properties.Resources), "TriggerMode_LessThanThreshold")]
        LessThanThreshold = 6
    }
}
