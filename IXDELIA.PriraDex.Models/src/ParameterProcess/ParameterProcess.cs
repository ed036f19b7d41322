/*
 * Renames the localisation keys of axis-1 parameters on any multi-axis servo, moving keys in the
 * "11_1_1" family from Pn5xx to their Pn15xx variants. For Pn509–Pn513 only the Description key
 * changes; for the bit entries of Pn516, Pn517 and Pn528, Name and Description are both replaced
 * together. Unlike the ED3LM processor, this one does not check the series, so every multi-axis
 * drive goes through it.
 */
using System.Linq;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Models.ParameterProcess
{
    public class ParameterProcess : IParameterCopyProcess<Parameter>
    {
        public void Process(Parameter param, IServo servo)
        {
            // Single-axis drives are returned unchanged, so nothing below runs for them.
            if (!servo.SupportMultiAxies)
                return;

            // For example, with AxisNo 1 and Description "11_1_1_Pn510_Description", the result is
            // "11_1_1_Pn1510_Description". A new Pn15xx key never contains the Pn5xx pattern, so
            // running the processor again changes nothing.
            if (param.AxisNo == 1 && param.Description.Contains("11_1_1_Pn509_Description"))
            {
                param.Description = "11_1_1_Pn1509_Description";
            }

            if (param.AxisNo == 1 && param.Description.Contains("11_1_1_Pn510_Description"))
            {
                param.Description = "11_1_1_Pn1510_Description";
            }

            if (param.AxisNo == 1 && param.Description.Contains("11_1_1_Pn511_Description"))
            {
                param.Description = "11_1_1_Pn1511_Description";
            }

            if (param.AxisNo == 1 && param.Description.Contains("11_1_1_Pn512_Description"))
            {
                param.Description = "11_1_1_Pn1512_Description";
            }

            if (param.AxisNo == 1 && param.Description.Contains("11_1_1_Pn513_Description"))
            {
                param.Description = "11_1_1_Pn1513_Description";
            }

            // Name is tested before Description and both keys are overwritten together. When Name
            // matches, Description is not read; when it does not, a null Description throws
            // NullReferenceException.
            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn516_0_Name") ||
                    param.Description.Contains("11_1_1_Pn516_0_Description"))
                {
                    param.Name = "11_1_1_Pn1516_0_Name";
                    param.Description = "11_1_1_Pn1516_0_Description";
                }
            }

            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn516_1_Name") ||
                    param.Description.Contains("11_1_1_Pn516_1_Description"))
                {
                    param.Name = "11_1_1_Pn1516_1_Name";
                    param.Description = "11_1_1_Pn1516_1_Description";
                }
            }

            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn516_2_Name") ||
                    param.Description.Contains("11_1_1_Pn516_2_Description"))
                {
                    param.Name = "11_1_1_Pn1516_2_Name";
                    param.Description = "11_1_1_Pn1516_2_Description";
                }
            }

            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn516_3_Name") ||
                    param.Description.Contains("11_1_1_Pn516_3_Description"))
                {
                    param.Name = "11_1_1_Pn1516_3_Name";
                    param.Description = "11_1_1_Pn1516_3_Description";
                }
            }

            // Only bit 0 of Pn517 has an axis-1 variant; other Pn517 bits keep their keys.
            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn517_0_Name") ||
                    param.Description.Contains("11_1_1_Pn517_0_Description"))
                {
                    param.Name = "11_1_1_Pn1517_0_Name";
                    param.Description = "11_1_1_Pn1517_0_Description";
                }
            }

            // This check matches keys that already carry the "11_1_1" prefix; for any axis other
            // than 1, the Pn528 keys stay as loaded.
            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn528_0_Name") ||
                    param.Description.Contains("11_1_1_Pn528_0_Description"))
                {
                    param.Name = "11_1_1_Pn1528_0_Name";
                    param.Description = "11_1_1_Pn1528_0_Description";
                }
            }

            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn528_1_Name") ||
                    param.Description.Contains("11_1_1_Pn528_1_Description"))
                {
                    param.Name = "11_1_1_Pn1528_1_Name";
                    param.Description = "11_1_1_Pn1528_1_Description";
                }
            }
            if (param.AxisNo == 1)
            {
                if (param.Name.Contains("11_1_1_Pn528_2_Name") ||
                    param.Description.Contains("11_1_1_Pn528_2_Description"))
                {
                    param.Name = "11_1_1_Pn1528_2_Name";
                    param.Description = "11_1_1_Pn1528_2_Description";
                }
            }
        }
    }
}
