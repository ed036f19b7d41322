using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Decides whether the element named ElementName is shown for a servo.
    /// </summary>
    public interface IShowUIElementFilter
    {
        bool ShowElement(IServo servo);
        string ElementName { get; }
    }
}
