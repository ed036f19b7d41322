/*
 * Sets the trigger-threshold bounds for an oscilloscope parameter when the servo's name contains
 * ED5E. The caller passes its current bounds by reference. A null servo or a name without ED5E
 * returns early and keeps them unchanged. For a match, the Oscilloscope_5 parameter name selects a
 * fixed symmetric range, and all unlisted names fall back to the int range, so both bounds are
 * always overwritten once the name matches.
 */
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using System;

namespace IXDELIA.PriraDex.InjectionModels.GetTriggerThreshold
{
    public class Ed5EGetTriggerThreshold:IGetTriggerThreshold
    {
        public void GetTriggerThreshold(IServo servo, string parameterName, ref double maximum, ref double minimum)
        {
            if (servo == null)
            {
                return;
            }
            // The test is case-sensitive, so ED5E must appear in upper case somewhere in the name.
            if (!servo.Name.Contains("ED5E"))
            {
                return;
            }
            switch (parameterName)
            {
                // The raw encoder signal channels get the narrowest range, -500 to 500.
                case "Oscilloscope_5_ID_4_Name":                  //光电编码器UVW原始角度                   
                case "Oscilloscope_5_ID_14_Name":                 //光电编码器U相原始信号 
                case "Oscilloscope_5_ID_15_Name":                 //光电编码器V相原始信号 
                case "Oscilloscope_5_ID_16_Name":                 //光电编码器W相原始信号 
                case "Oscilloscope_5_ID_17_Name":                 //光电编码器DA/Analog1 
                case "Oscilloscope_5_ID_18_Name":                 //光电编码器DB/Analog2 
                case "Oscilloscope_5_ID_19_Name":                 //光电编码器R相原始信号  
                    minimum = -500;
                    maximum = 500;
                    break;
                case "Oscilloscope_5_ID_1_Name":                  //光电编码器单圈绝对位置值 
                case "Oscilloscope_5_ID_2_Name":                  //光电编码器多圈绝对位置值         
                case "Oscilloscope_5_ID_20_Name":                 //光电编码器角度码值 
                case "Oscilloscope_5_ID_21_Name":                 //光电编码器位置码值 
                case "Oscilloscope_5_ID_43_Name":                 //光电编码器信号强度值 
                case "Oscilloscope_5_ID_46_Name":                 //光电编码器正余弦信号相差角度 
                case "Oscilloscope_5_ID_44_Name":                 //光电编码器主信号强度 
                case "Oscilloscope_5_ID_45_Name":                 //光电编码器辅信号强度 

                    minimum = -6000;
                    maximum = 6000;
                    break;
                case "Oscilloscope_5_ID_36_Name":                 //光电编码器校正状态 
                case "Oscilloscope_5_ID_22_Name":                 //光电编码器信号干扰等级 
                case "Oscilloscope_5_ID_23_Name":                 //光电编码器CRC8结果 
                case "Oscilloscope_5_ID_40_Name":                   //反馈脉冲计数无反馈故障代码
                    minimum = -6000;
                    maximum = 6000;
                    break;
                case "Oscilloscope_5_ID_5_Name":                //伺服电机运行时间 
                case "Oscilloscope_5_ID_8_Name":                //光电编码器计数器清零时的绝对位置           
                case "Oscilloscope_5_ID_11_Name":               //反馈侧完整位置值  
                    // The long limits lose precision as doubles, so these bounds end up near plus
                    // or minus 9.22e18.
                    minimum = long.MinValue;
                    maximum = long.MaxValue;
                    break;
                case "Oscilloscope_5_ID_3_Name":                   //光电编码器错误代码
                    // The error-code channel is limited to -350 to 350.
                    minimum = -350;
                    maximum = 350;
                    break;
                default:
                    // Every other name gets -2147483648 to 2147483647, including names with a
                    // different number after Oscilloscope_, such as Oscilloscope_10_ID_4_Name.
                    minimum = int.MinValue;
                    maximum = int.MaxValue;
                    break;

            }
        }
    }
}
