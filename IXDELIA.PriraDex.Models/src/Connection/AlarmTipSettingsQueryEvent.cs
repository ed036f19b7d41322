using IXDELIA.PriraDex.Models.Device;
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Connection
{
    /// <summary>
    /// Asks whether alarm tips are shown for a servo; the subscriber writes the answer into
    /// ShowAlarmTip of the payload.
    /// </summary>
    public class AlarmTipSettingsQueryEvent : PubSubEvent<AlarmTipSettingsQueryEventArgs>
    {
    }

    public class AlarmTipSettingsQueryEventArgs
    {
        public AlarmTipSettingsQueryEventArgs(IServo servo)
        {
            Servo = servo;
        }

        public IServo Servo { get; }

        public bool ShowAlarmTip { get; set; }
    }
}
