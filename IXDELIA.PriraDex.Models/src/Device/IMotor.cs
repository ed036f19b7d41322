namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// A motor of a drive, one per axis.
    /// </summary>
    public interface IMotor
    {
        IAxis AxisInfo { get; }
        uint AxisNumber { get; }
        string Name { get; }
        bool Selected { get; set; }
    }
}
