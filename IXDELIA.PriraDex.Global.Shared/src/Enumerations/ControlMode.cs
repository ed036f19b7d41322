/*
 * Enumerates the drive control modes in two groups. Members 0 to 14 each carry a
 * LocalizableEnumName and a LocalizableDescription attribute, whose constructors fetch their text
 * from Resources when the attribute is instantiated, so code reading them through reflection gets
 * a localized name and description. The upper-case members from NONE on carry neither attribute
 * and, apart from NONE = 15, take implicit values counting up from it. A stored number stays tied
 * to its mode in the first group, but in the second group it depends on member order.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    using Attributes;
    using Properties;

    /// <summary>
    /// Every mode has an explicit value from 0 to 14. Members can be reordered without changing the
    /// number stored for a mode, but a new mode needs an unused value.
    /// </summary>
    public enum ControlMode
    {
        /// <summary>
        /// The resource keys are the member's own name, and that name plus Description. Renaming a
        /// member therefore needs matching resource entries.
        /// </summary>
        [LocalizableEnumName(typeof(Resources),"SpeedControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithAnalogReferenceDescription")]
        SpeedControlWithAnalogReference = 0,

        [LocalizableEnumName(typeof(Resources),"PositionControlWithPulseTrainReference")]
        [LocalizableDescription(typeof(Resources),"PositionControlWithPulseTrainReferenceDescription")]
        PositionControlWithPulseTrainReference = 1,

        /// <summary>
        /// The text comes from Resources each time the attribute is instantiated, so it follows the
        /// resources available when the attributes are read.
        /// </summary>
        [LocalizableEnumName(typeof(Resources),"TorqueControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"TorqueControlWithAnalogReferenceDescription")]
        TorqueControlWithAnalogReference = 2,

        [LocalizableEnumName(typeof(Resources),"SpeedControlWithContactReferenceToSpeedControlWithZeroReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithContactReferenceToSpeedControlWithZeroReferenceDescription")]
        SpeedControlWithContactReferenceToSpeedControlWithZeroReference = 3,

        [LocalizableEnumName(typeof(Resources),"SpeedControlWithContactReferenceToSpeedControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithContactReferenceToSpeedControlWithAnalogReferenceDescription")]
        SpeedControlWithContactReferenceToSpeedControlWithAnalogReference = 4,

        [LocalizableEnumName(typeof(Resources),"SpeedControlWithContactReferenceToPositionControlWithPulseTrainReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithContactReferenceToPositionControlWithPulseTrainReferenceDescription")]
        SpeedControlWithContactReferenceToPositionControlWithPulseTrainReference = 5,

        [LocalizableEnumName(typeof(Resources),"SpeedControlWithContactReferenceToTorqueControlAnalogReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithContactReferenceToTorqueControlAnalogReferenceDescription")]
        SpeedControlWithContactReferenceToTorqueControlAnalogReference = 6,

        [LocalizableEnumName(typeof(Resources),"PositionControlWithPulseTrainReferenceToSpeedControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"PositionControlWithPulseTrainReferenceToSpeedControlWithAnalogReferenceDescription")]
        PositionControlWithPulseTrainReferenceToSpeedControlWithAnalogReference = 7,

        /// <summary>
        /// Its resource keys use "With" between the two modes where the neighbouring members use
        /// "To", so the member name and both keys must keep that same spelling.
        /// </summary>
        [LocalizableEnumName(typeof(Resources),"PositionControlWithPulseTrainReferenceWithTorqueControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"PositionControlWithPulseTrainReferenceWithTorqueControlWithAnalogReferenceDescription")]
        PositionControlWithPulseTrainReferenceWithTorqueControlWithAnalogReference = 8,

        [LocalizableEnumName(typeof(Resources),"TorqueControlWithAnalogReferenceToSpeedControlWithAnalogReference")]
        [LocalizableDescription(typeof(Resources),"TorqueControlWithAnalogReferenceToSpeedControlWithAnalogReferenceDescription")]
        TorqueControlWithAnalogReferenceToSpeedControlWithAnalogReference = 9,

        /// <summary>
        /// Like every attributed member, its description key is the name key with "Description"
        /// appended, and the two keys are looked up independently of each other.
        /// </summary>
        [LocalizableEnumName(typeof(Resources),"SpeedControlWithAnalogReferenceToZeroClampControl")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithAnalogReferenceToZeroClampControlDescription")]
        SpeedControlWithAnalogReferenceToZeroClampControl = 10,

        [LocalizableEnumName(typeof(Resources),"PositionControlWithPulseTrainReferenceToPositionControlWithInhibit")]
        [LocalizableDescription(typeof(Resources),"PositionControlWithPulseTrainReferenceToPositionControlWithInhibitDescription")]
        PositionControlWithPulseTrainReferenceToPositionControlWithInhibit = 11,

        [LocalizableEnumName(typeof(Resources),"PositionControlWithContactReference")]
        [LocalizableDescription(typeof(Resources),"PositionControlWithContactReferenceDescription")]
        PositionControlWithContactReference = 12,

        [LocalizableEnumName(typeof(Resources),"SpeedControlWithParameterReference")]
        [LocalizableDescription(typeof(Resources),"SpeedControlWithParameterReferenceDescription")]
        SpeedControlWithParameterReference = 13,

        /// <summary>
        /// SpecialControl = 14 is the highest attributed value, and NONE follows directly at 15, so
        /// there is no gap between the two groups.
        /// </summary>
        [LocalizableEnumName(typeof(Resources),"SpecialControl")]
        [LocalizableDescription(typeof(Resources),"SpecialControlDescription")]
        SpecialControl = 14,
        /// <summary>
        /// NONE is the last explicit value, and neither it nor any later member carries a localized
        /// name or description attribute.
        /// </summary>
        NONE = 15,
        /// <summary>
        /// Takes 16 implicitly, one above NONE, and each following member adds one more.
        /// </summary>
        SPEED_CONTROL,
        SPEED_COMMAND,
        SPEED_CONTROL_PARAMETER,
        POSITION_CONTROL,
        POSITION_PULSE,
        POSITION_CONTROL_CONTACT,
        POSITION_CONTROL_SPEED_CONTROL,
        POSITION_CONTROL_TORQUE_CONTROL,
        /// <summary>
        /// Implicit value 24, which is NONE's 15 plus nine steps; inserting a member above it
        /// renumbers it and every member below it.
        /// </summary>
        TORQUE_CONTROL,
        TORQUE_CONTROL_SPEED_CONTROL,
        INTERN_SPEED_CONTROL,
        INTERN_SPEED_CONTROL_SPEED_COMMAND,
        INTERN_SPEED_CONTROL_POSITION_CONTROL,
        /// <summary>
        /// Last member, with the implicit value 29; a member appended after it would take 30.
        /// </summary>
        INTERN_SPEED_CONTROL_TORQUE_CONTROL
    }
}
