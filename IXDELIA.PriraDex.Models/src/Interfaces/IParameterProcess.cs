using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Adapts a whole loaded list in place for one servo.
    /// </summary>
    public interface IParameterProcess<T>
    {
        void Process(List<T> parameter, IServo servo);
    }
}
