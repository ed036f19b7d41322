using IXDELIA.PriraDex.Models.Communicate;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Creates a servo and its link for a key: Serial, USB, EC or Offline.
    /// </summary>
    public interface IServoFactory
    {
        IServo Create(string key, CommunicateConfig communicateConfig);
    }
}
