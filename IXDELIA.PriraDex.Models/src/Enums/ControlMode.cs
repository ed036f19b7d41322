/*
 * Maps each control-mode number to a name, with every value written out, so the numbers stay fixed
 * if members are reordered or renamed.
 */
namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Control mode selected by Pn005.1, values 0 to 14 as in the earlier version.
    /// </summary>
    public enum ControlMode
    {
        SpeedControlWithAnalogReference = 0,
        PositionControlWithPulseTrainReference = 1,
        TorqueControlWithAnalogReference = 2,
        SpeedControlWithContactReferenceToSpeedControlWithZeroReference = 3,
        SpeedControlWithContactReferenceToSpeedControlWithAnalogReference = 4,
        SpeedControlWithContactReferenceToPositionControlWithPulseTrainReference = 5,
        SpeedControlWithContactReferenceToTorqueControlAnalogReference = 6,
        PositionControlWithPulseTrainReferenceToSpeedControlWithAnalogReference = 7,
        PositionControlWithPulseTrainReferenceWithTorqueControlWithAnalogReference = 8,
        TorqueControlWithAnalogReferenceToSpeedControlWithAnalogReference = 9,
        SpeedControlWithAnalogReferenceToZeroClampControl = 10,
        PositionControlWithPulseTrainReferenceToPositionControlWithInhibit = 11,
        PositionControlWithContactReference = 12,
        SpeedControlWithParameterReference = 13,
        /// <summary>
        /// SpecialControl is the highest named value; casting any other number gives an enum value
        /// with no name here, which ToString prints as the bare number.
        /// </summary>
        SpecialControl = 14
    }
}
