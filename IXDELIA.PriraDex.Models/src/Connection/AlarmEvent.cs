using IXDELIA.PriraDex.Models.Device;
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Connection
{
    /// <summary>
    /// Published by ServoProvider when a new alarm id appears on a servo or one of its axes.
    /// </summary>
    public class AlarmEvent : PubSubEvent<AlarmEventArgs>
    {
    }

    public class AlarmEventArgs
    {
        public AlarmEventArgs(ushort alarmID, IServo servo, IAxis axis)
        {
            AlarmID = alarmID;
            Servo = servo;
            Axis = axis;
        }

        public ushort AlarmID { get; }

        public IServo Servo { get; }

        public IAxis Axis { get; }
    }
}
