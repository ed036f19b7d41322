using System;

namespace IXDELIA.PriraDex.Infrastructure.Attributes
{
    /// <summary>
    /// Marks a PnXXX parameter property of a page: the drive types it applies to and the group
    /// that writes it. The pages find these properties by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LinerParameteroAttribute : Attribute
    {
        public LineMotorServoType ServoType { get; }

        public ParameterType Type { get; }

        public LinerParameteroAttribute(LineMotorServoType servoType, ParameterType type)
        {
            ServoType = servoType;
            Type = type;
        }
    }
}
