using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Source of the items of one servo number, already adapted to the given servo.
    /// </summary>
    public interface IDataSource<T>
    {
        Task<List<T>> GetHelper(string servoNumber, IServo servo);
    }
}
