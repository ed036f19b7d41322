/*
 * Sets the trigger-threshold bounds for an oscilloscope parameter when the servo's name contains
 * ED3S. The bounds arrive by reference, and a null servo or any other name leaves them as they
 * were. A matching servo gets a fixed symmetric range chosen by its Oscilloscope_2 parameter name,
 * and every other name gets the full int range, so both bounds are always written after a match.
 */
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using System;

namespace IXDELIA.PriraDex.InjectionModels.GetTriggerThreshold
{
    public class Ed3SGetTriggerThreshold : IGetTriggerThreshold
    {
        public void GetTriggerThreshold(IServo servo, string parameterName, ref double maximum, ref double minimum)
        {
            if (servo == null)
            {
                return;
            }
            // This is a case-sensitive substring test, so ED3S anywhere in the name matches.
            if (!(servo.Name.Contains("ED3S")))
            {
                return;
            }
            switch (parameterName)
            {
                // The raw encoder signal channels get -500 to 500.
                case "Oscilloscope_2_ID_4_Name":                  //光电编码器UVW原始角度                   
                case "Oscilloscope_2_ID_14_Name":                 //光电编码器U相原始信号 
                case "Oscilloscope_2_ID_15_Name":                 //光电编码器V相原始信号 
                case "Oscilloscope_2_ID_16_Name":                 //光电编码器W相原始信号 
                case "Oscilloscope_2_ID_17_Name":                 //光电编码器DA/Analog1 
                case "Oscilloscope_2_ID_18_Name":                 //光电编码器DB/Analog2 
                case "Oscilloscope_2_ID_19_Name":                 //光电编码器R相原始信号  
                    minimum = -500;
                    maximum = 500;
                    break;
                case "Oscilloscope_2_ID_1_Name":                  //光电编码器单圈绝对位置值 
                case "Oscilloscope_2_ID_2_Name":                  //光电编码器多圈绝对位置值         
                case "Oscilloscope_2_ID_20_Name":                 //光电编码器角度码值 
                case "Oscilloscope_2_ID_21_Name":                 //光电编码器位置码值 
                case "Oscilloscope_2_ID_43_Name":                 //光电编码器信号强度值 
                case "Oscilloscope_2_ID_46_Name":                 //光电编码器正余弦信号相差角度 
                case "Oscilloscope_2_ID_44_Name":                 //光电编码器主信号强度 
                case "Oscilloscope_2_ID_45_Name":                 //光电编码器辅信号强度 

                    minimum = -6000;
                    maximum = 6000;
                    break;
                case "Oscilloscope_2_ID_36_Name":                 //光电编码器校正状态 
                case "Oscilloscope_2_ID_22_Name":                 //光电编码器信号干扰等级 
                case "Oscilloscope_2_ID_23_Name":                 //光电编码器CRC8结果 
                case "Oscilloscope_2_ID_40_Name":                   //反馈脉冲计数无反馈故障代码
                    minimum = -6000;
                    maximum = 6000;
                    break;
                case "Oscilloscope_2_ID_5_Name":                //伺服电机运行时间 
                case "Oscilloscope_2_ID_8_Name":                //光电编码器计数器清零时的绝对位置           
                case "Oscilloscope_2_ID_11_Name":               //反馈侧完整位置值  
                    // Converting the long limits to double rounds them, so these bounds are about
                    // plus or minus 9.22e18.
                    minimum = long.MinValue;
                    maximum = long.MaxValue;
                    break;
                default:
                    // Unlisted names land here. For example, Oscilloscope_2_ID_3_Name has no case
                    // of its own in this class, so it gets -2147483648 to 2147483647 rather than a
                    // narrower range.
                    minimum = int.MinValue;
                    maximum = int.MaxValue;
                    break;

            }
        }
    }
}
