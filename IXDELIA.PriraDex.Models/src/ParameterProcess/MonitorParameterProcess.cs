/*
 * Renames the localisation key of axis-1 monitor parameters on multi-axis servos, so axis 1 shows
 * its own labels. SubSeries 1 and 2 each have their own key set; other sub-series and every axis
 * other than 1 are left unchanged.
 */
using System.Linq;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.ParameterProcess
{
    public class MonitorParameterProcess : IParameterCopyProcess<MonitorParameter>
    {
        public void Process(MonitorParameter param, IServo servo)
        {
            if (!servo.SupportMultiAxies)
                return;

            if (servo.ServoNumber.SubSeries == 1)
            {
                // The test only looks for the two digits anywhere in the Name. Any name containing
                // "24" becomes "Monitor_11_1_1_ID_124_Name", even if the digits belong to a longer
                // number.
                if (param.AxisNumber == 1 && param.Name.Contains("24"))
                {
                    param.Name = "Monitor_11_1_1_ID_124_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("25"))
                {
                    param.Name = "Monitor_11_1_1_ID_125_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("26"))
                {
                    param.Name = "Monitor_11_1_1_ID_126_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("27"))
                {
                    param.Name = "Monitor_11_1_1_ID_127_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("28"))
                {
                    param.Name = "Monitor_11_1_1_ID_128_Name";
                }

                // None of the new names contains a pattern tested after it, so each parameter is
                // renamed at most once per call.
                if (param.AxisNumber == 1 && param.Name.Contains("68"))
                {
                    param.Name = "Monitor_11_1_1_ID_168_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("34"))
                {
                    param.Name = "Monitor_11_1_1_ID_134_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("37"))
                {
                    param.Name = "Monitor_11_1_1_ID_137_Name";
                    return;
                }

            }
            else if (servo.ServoNumber.SubSeries == 2)
            {
                if (param.AxisNumber == 1 && param.Name.Contains("68"))
                {
                    param.Name = "Monitor_11_2_1_ID_168_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("34"))
                {
                    param.Name = "Monitor_11_2_1_ID_134_Name";
                }

                if (param.AxisNumber == 1 && param.Name.Contains("37"))
                {
                    param.Name = "Monitor_11_2_1_ID_137_Name";
                }
            }
        }
    }
}
