using IXDELIA.PriraDex.Infrastructure.Attributes;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Infrastructure.Extensions
{
    /// <summary>
    /// The motor kind a drive runs, as a LineMotorServoType flag. The drive model number tells
    /// it: the Servo_New_Linear series drives a linear motor, its sub-series naming the kind
    /// (1 lead, 2 spool, 3 direct drive); every other drive turns a rotary motor.
    /// </summary>
    public static class IServoExtension
    {
        public static bool IsLinearMotorType(this IServo servo)
        {
            return servo.GetLineMotorServoType() != (int)LineMotorServoType.RotaryMotor;
        }

        public static int GetLineMotorServoType(this IServo servo)
        {
            if (servo?.ServoNumber?.Series != ServoSeries.Servo_New_Linear)
            {
                return (int)LineMotorServoType.RotaryMotor;
            }

            switch (servo.ServoNumber.SubSeries)
            {
                case 2:
                    return (int)LineMotorServoType.LinearSpool;
                case 3:
                    return (int)LineMotorServoType.DirectDriverMotor;
                default:
                    return (int)LineMotorServoType.LinearLead;
            }
        }
    }
}
