using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Narrows the oscilloscope trigger range of a channel; implementations for other series leave
    /// the values unchanged.
    /// </summary>
    public interface IGetTriggerThreshold
    {
        void GetTriggerThreshold(IServo servo, string parameterName, ref double maximum, ref double minimum);
    }
}
