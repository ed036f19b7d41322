/*
 * Parameter-list processor that returns without changing the list or reading the servo.
 */
using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Models.ParameterProcess
{
    public class SummitProcess : IParameterProcess<Parameter>
    {
        public void Process(List<Parameter> parameter, IServo servo)
        {
            
        }
    }
}
