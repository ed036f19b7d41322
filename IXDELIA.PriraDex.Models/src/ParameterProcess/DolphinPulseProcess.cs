/*
 * Renames the localisation keys of one Parameter for an ED3LM servo with SubSeries 2 and
 * multi-axis support. Keys with the "10_2" prefix are replaced by their "11_2_1" counterparts. For
 * axis 1, some keys (Pn511 description and bits 0–1, Pn528 bits 0–2) go to Pn15xx variants
 * instead. Other servos and unmatched parameters are left unchanged.
 */
using System.Linq;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Models.ParameterProcess
{
    public class DolphinPulseProcess : IParameterCopyProcess<Parameter>
    {
        /// <summary>
        /// 设置辅轴相关参数，适用于ED3L(双轴脉冲模式) 驱动器，针对Parameter类
        /// </summary>
        /// <param name="param"></param>
        /// <param name="servo"></param>
        public void Process(Parameter param, IServo servo)
        {
            // Single-axis drives return straight away, whatever their series.
            if (!servo.SupportMultiAxies)
                return;

            // Both the series and a SubSeries of 2 must match; another sub-series of ED3LM is left
            // untouched.
            if (servo.ServoNumber.Series == ServoSeries.ED3LM && servo.ServoNumber.SubSeries == 2)
            {
                // Matching uses ordinal, case-sensitive Contains on either key, and both keys are
                // overwritten together. A null Name throws NullReferenceException. When Name
                // already matches, Description is not read, because || stops there.
                if (param.Name.Contains("10_2Pn014_2_Name") || param.Description.Contains("10_2Pn014_2_Description"))
                {
                    param.Name = "11_2_1_Pn014_2_Name";
                    param.Description = "11_2_1_Pn014_2_Description";
                }

                if (param.Name.Contains("10_2Pn509_0_Name") || param.Description.Contains("10_2Pn509_0_Description"))
                {
                    param.Name = "11_2_1_Pn509_0_Name";
                    param.Description = "11_2_1_Pn509_0_Description";
                }

                if (param.Name.Contains("10_2Pn509_1_Name") || param.Description.Contains("10_2Pn509_1_Description"))
                {
                    param.Name = "11_2_1_Pn509_1_Name";
                    param.Description = "11_2_1_Pn509_1_Description";
                }

                if (param.Name.Contains("10_2Pn509_2_Name") || param.Description.Contains("10_2Pn509_2_Description"))
                {
                    param.Name = "11_2_1_Pn509_2_Name";
                    param.Description = "11_2_1_Pn509_2_Description";
                }

                if (param.Name.Contains("10_2Pn509_3_Name") || param.Description.Contains("10_2Pn509_3_Description"))
                {
                    param.Name = "11_2_1_Pn509_3_Name";
                    param.Description = "11_2_1_Pn509_3_Description";
                }

                if (param.Name.Contains("10_2Pn510_0_Name") || param.Description.Contains("10_2Pn510_0_Description"))
                {
                    param.Name = "11_2_1_Pn510_0_Name";
                    param.Description = "11_2_1_Pn510_0_Description";
                }

                if (param.Name.Contains("10_2Pn510_1_Name") || param.Description.Contains("10_2Pn510_1_Description"))
                {
                    param.Name = "11_2_1_Pn510_1_Name";
                    param.Description = "11_2_1_Pn510_1_Description";
                }

                if (param.Name.Contains("10_2Pn510_2_Name") || param.Description.Contains("10_2Pn510_2_Description"))
                {
                    param.Name = "11_2_1_Pn510_2_Name";
                    param.Description = "11_2_1_Pn510_2_Description";
                }

                if (param.Name.Contains("10_2Pn510_3_Name") || param.Description.Contains("10_2Pn510_3_Description"))
                {
                    param.Name = "11_2_1_Pn510_3_Name";
                    param.Description = "11_2_1_Pn510_3_Description";
                }

                // Only the Description changes here: axis 1's whole-parameter Pn511 description
                // moves to the Pn1511 key.
                if (param.AxisNo == 1 && param.Description.Contains("11_2_1_Pn511_Description"))
                {
                    param.Description = "11_2_1_Pn1511_Description";
                }

                // Bits 0 and 1 of Pn511 depend on the axis. With Name "10_2Pn511_0_Name", AxisNo 1
                // gives "11_2_1_Pn1511_0_Name", and any other axis gives "11_2_1_Pn511_0_Name".
                if (param.Name.Contains("10_2Pn511_0_Name") || param.Description.Contains("10_2Pn511_0_Description"))
                {
                    if (param.AxisNo == 1)
                    {
                        param.Name = "11_2_1_Pn1511_0_Name";
                        param.Description = "11_2_1_Pn1511_0_Description";
                    }
                    else
                    {
                        param.Name = "11_2_1_Pn511_0_Name";
                        param.Description = "11_2_1_Pn511_0_Description";
                    }
                }

                if (param.Name.Contains("10_2Pn511_1_Name") || param.Description.Contains("10_2Pn511_1_Description"))
                {
                    if (param.AxisNo == 1)
                    {
                        param.Name = "11_2_1_Pn1511_1_Name";
                        param.Description = "11_2_1_Pn1511_1_Description";
                    }
                    else
                    {
                        param.Name = "11_2_1_Pn511_1_Name";
                        param.Description = "11_2_1_Pn511_1_Description";
                    }
                }

                // Bit 2 of Pn511 maps to a single key for every axis, unlike bits 0 and 1.
                if (param.Name.Contains("10_2Pn511_2_Name") || param.Description.Contains("10_2Pn511_2_Description"))
                {
                    param.Name = "11_2_1_Pn511_2_Name";
                    param.Description = "11_2_1_Pn511_2_Description";
                }

                // These Pn528 checks match keys that already carry the "11_2_1" prefix and only
                // move axis 1 to the Pn1528 keys; other axes keep the Pn528 keys.
                if (param.AxisNo == 1)
                {
                    if (param.Name.Contains("11_2_1_Pn528_0_Name") ||
                        param.Description.Contains("11_2_1_Pn528_0_Description"))
                    {
                        param.Name = "11_2_1_Pn1528_0_Name";
                        param.Description = "11_2_1_Pn1528_0_Description";
                    }
                }

                if (param.AxisNo == 1)
                {
                    if (param.Name.Contains("11_2_1_Pn528_1_Name") ||
                        param.Description.Contains("11_2_1_Pn528_1_Description"))
                    {
                        param.Name = "11_2_1_Pn1528_1_Name";
                        param.Description = "11_2_1_Pn1528_1_Description";
                    }
                }
                if (param.AxisNo == 1)
                {
                    if (param.Name.Contains("11_2_1_Pn528_2_Name") ||
                        param.Description.Contains("11_2_1_Pn528_2_Description"))
                    {
                        param.Name = "11_2_1_Pn1528_2_Name";
                        param.Description = "11_2_1_Pn1528_2_Description";
                    }
                }
                // The double-underscore patterns match the whole-parameter keys, such as
                // "10_2Pn709__Name". They do not match the bit-field keys like "10_2Pn709_0_Name",
                // which are handled separately below.
                if (param.Name.Contains("10_2Pn709__Name") || param.Description.Contains("10_2Pn709__Description"))
                {
                    param.Name = "11_2_1_Pn709_Name";
                    param.Description = "11_2_1_Pn709_Description";
                }

                if (param.Name.Contains("10_2Pn709_0_Name") || param.Description.Contains("10_2Pn709_0_Description"))
                {
                    param.Name = "11_2_1_Pn709_0_Name";
                    param.Description = "11_2_1_Pn709_0_Description";
                }

                if (param.Name.Contains("10_2Pn709_1_Name") || param.Description.Contains("10_2Pn709_1_Description"))
                {
                    param.Name = "11_2_1_Pn709_1_Name";
                    param.Description = "11_2_1_Pn709_1_Description";
                }

                if (param.Name.Contains("10_2Pn709_2_Name") || param.Description.Contains("10_2Pn709_2_Description"))
                {
                    param.Name = "11_2_1_Pn709_2_Name";
                    param.Description = "11_2_1_Pn709_2_Description";
                }

                if (param.Name.Contains("10_2Pn709_3_Name") || param.Description.Contains("10_2Pn709_3_Description"))
                {
                    param.Name = "11_2_1_Pn709_3_Name";
                    param.Description = "11_2_1_Pn709_3_Description";
                }

                if (param.Name.Contains("10_2Pn710__Name") || param.Description.Contains("10_2Pn710__Description"))
                {
                    param.Name = "11_2_1_Pn710_Name";
                    param.Description = "11_2_1_Pn710_Description";
                }

                if (param.Name.Contains("10_2Pn710_0_Name") || param.Description.Contains("10_2Pn710_0_Description"))
                {
                    param.Name = "11_2_1_Pn710_0_Name";
                    param.Description = "11_2_1_Pn710_0_Description";
                }

                if (param.Name.Contains("10_2Pn710_1_Name") || param.Description.Contains("10_2Pn710_1_Description"))
                {
                    param.Name = "11_2_1_Pn710_1_Name";
                    param.Description = "11_2_1_Pn710_1_Description";
                }

                if (param.Name.Contains("10_2Pn710_2_Name") || param.Description.Contains("10_2Pn710_2_Description"))
                {
                    param.Name = "11_2_1_Pn710_2_Name";
                    param.Description = "11_2_1_Pn710_2_Description";
                }

                if (param.Name.Contains("10_2Pn710_3_Name") || param.Description.Contains("10_2Pn710_3_Description"))
                {
                    param.Name = "11_2_1_Pn710_3_Name";
                    param.Description = "11_2_1_Pn710_3_Description";
                }

                // For Pn201–Pn203 only the Name key is rewritten; Description keeps its original
                // key.
                if (param.Name.Contains("10_2Pn201__Name"))
                {
                    param.Name = "11_2_1_Pn201_Name";
                }

                if (param.Name.Contains("10_2Pn202__Name"))
                {
                    param.Name = "11_2_1_Pn202_Name";
                }

                if (param.Name.Contains("10_2Pn203__Name"))
                {
                    param.Name = "11_2_1_Pn203_Name";
                }

                // For Pn692 only the Description key is rewritten. None of the replacement keys in
                // this method contains a pattern tested later or an earlier pattern, so a second
                // pass leaves the keys unchanged.
                if (param.Description.Contains("10_2Pn692__Description"))
                {
                    param.Description = "11_2_1_Pn692_Description";
                }
            }
        }
    }
}
