using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models
{
    /// <summary>
    /// The parameters of a servo number from the Parameters table of the database, each time a
    /// new list, adapted to the servo by every registered IParameterProcess in turn.
    /// </summary>
    public class ParameterDataSource : IDataSource<Parameter>
    {
        private readonly List<IParameterProcess<Parameter>> _processes;

        public ParameterDataSource(List<IParameterProcess<Parameter>> processes)
        {
            _processes = processes;
        }

        public Task<List<Parameter>> GetHelper(string servoNumber, IServo servo)
        {
            Action<List<Parameter>> process = parameters =>
            {
                foreach (var c in _processes)
                {
                    c.Process(parameters, servo);
                }
            };

            return DataService.GetItemsAsync(servoNumber, process);
        }
    }
}
