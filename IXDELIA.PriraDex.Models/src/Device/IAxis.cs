using System.ComponentModel;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// State of one axis of a drive; Motor implements it and returns itself as AxisInfo.
    /// </summary>
    public interface IAxis : INotifyPropertyChanged
    {
        IAxis AxisInfo { get; }
        uint AxisNumber { get; }
        bool CanServoOn { get; }
        bool ConnectedMainPower { get; set; }
        int CurrentAlarmID { get; set; }
        string Name { get; }
        OverrunSignal OverrunSignal { get; set; }
        ServoStatus Status { get; set; }
        ServoStatusMachine StatusMachine { get; set; }
    }
}
