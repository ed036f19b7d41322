using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Adapts one item, typically an axis copy of a parameter, in place for one servo.
    /// </summary>
    public interface IParameterCopyProcess<T>
    {
        void Process(T param, IServo servo);
    }
}
