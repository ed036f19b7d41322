/*
 * Contract for processing a loaded list of items for a given servo.
 */
using IXDELIA.PriraDex.DataSource.Enums;
using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.DataSource.Interfaces
{
    public interface IDataProcess<T>
    {
        void ProcessData(List<T> parameters, IServo servo);
    }
}
