using Prism.Events;

namespace IXDELIA.PriraDex.Models.Connection
{
    /// <summary>
    /// Turns the alarm tips of the named servo on or off.
    /// </summary>
    public class EnableAlarmTipEvent : PubSubEvent<EnableAlarmTipEventArgs>
    {
    }

    public class EnableAlarmTipEventArgs
    {
        public EnableAlarmTipEventArgs(string servoName, bool enableAlarmTip)
        {
            ServoName = servoName;
            EnableAlarmTip = enableAlarmTip;
        }

        public string ServoName { get; }

        public bool EnableAlarmTip { get; }
    }
}
