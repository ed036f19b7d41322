/*
 * Sets the factory defaults of parameters Pn535 and Pn536 from the size code in the connected
 * servo's model name.
 */
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.ParameterProcess
{
    public class ED3LProcess : IParameterProcess<Parameter>
    {
        public void Process(List<Parameter> parameter, IServo servo)
        {
            if (servo != null)
            {
                // The groups are checked in order and each returns, so the first matching group
                // wins. For example, a name containing "-15" (and none of the earlier codes) gets
                // 40 and 80.
                if (servo.Name.Contains("-A5") || servo.Name.Contains("-01") || servo.Name.Contains("-02") ||
                    servo.Name.Contains("-04") || servo.Name.Contains("-08") || servo.Name.Contains("-10"))
                {
                    // First throws InvalidOperationException if the list has no parameter with
                    // that PrimaryNo; a null servo Name throws NullReferenceException.
                    parameter.First(s => s.PrimaryNo == 535).DefaultValue = 50;
                    parameter.First(s => s.PrimaryNo == 536).DefaultValue = 60;
                    return;
                }

                if (servo.Name.Contains("-15"))
                {
                    parameter.First(s => s.PrimaryNo == 535).DefaultValue = 40;
                    parameter.First(s => s.PrimaryNo == 536).DefaultValue = 80;
                    return;
                }

                // A name matching none of the groups leaves both defaults as loaded.
                if (servo.Name.Contains("-20"))
                {
                    parameter.First(s => s.PrimaryNo == 535).DefaultValue = 25;
                    parameter.First(s => s.PrimaryNo == 536).DefaultValue = 150;
                    return;
                }
            }
            else
            {
                return;
            }
        }
    }
}
