/*
 * Describes a servo device as a type string plus an array of per-axis data, usable by
 * XmlSerializer and by a hand-built XML-like text. ToString walks every axis and writes its
 * function flags, then every Pn parameter. The output length therefore grows with the parameter
 * count. Element names in that text are written by hand, such as ServoFunctions and ServoParas,
 * and do not all match the serialized names.
 */
using System.Text;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    [XmlRoot]
    public class ServoDevice
    {
        public ServoDevice()
        {
            ServoType = "ProNet";
            // A new device starts as ProNet with exactly one default axis, so Axis is non-null and
            // has one entry.
            Axis = new AxisData[1] { new AxisData() };
        }

        //伺服的类型
        [XmlElement]
        public string ServoType { get; set; }

        //轴的数据
        [XmlArrayItem("AxisData")]
        public AxisData[] Axis { get; set; }

        #region 方法

        public override string ToString()
        {
            // The text is built in one StringBuilder, with each element on its own line ending in
            // "\r\n" and values concatenated as they are.
            StringBuilder license = new StringBuilder();
            license.Append("<ServoDevice>\r\n");
            license.Append("<ServoType>" + ServoType + "</ServoType>\r\n");
            foreach (AxisData axis in Axis)
            {
                license.Append("<AxisData>\r\n");
                license.Append("<ServoFunctions>\r\n");
                license.Append("<ControlMode>" + axis.ServoFunc.ControlMode.ToString() + "</ControlMode>\r\n");
                license.Append("<Di>" + axis.ServoFunc.Di.ToString() + "</Di>\r\n");
                license.Append("<Do>" + axis.ServoFunc.Do.ToString() + "</Do>\r\n");
                license.Append("<EncoderSetting>" + axis.ServoFunc.EncoderSetting.ToString() + "</EncoderSetting>\r\n");
                license.Append("<FFT>" + axis.ServoFunc.Fft.ToString() + "</FFT>\r\n");
                license.Append("<JOG>" + axis.ServoFunc.Jog.ToString() + "</JOG>\r\n");
                // The ManualDiagnose element carries the ManualParametersTuning flag.
                license.Append("<ManualDiagnose>" + axis.ServoFunc.ManualParametersTuning.ToString() + "</ManualDiagnose>\r\n");
                license.Append("<MechanicalFeatures>" + axis.ServoFunc.MechanicalFeatures.ToString() + "</MechanicalFeatures>\r\n");
                license.Append("<Monitor>" + axis.ServoFunc.Monitor.ToString() + "</Monitor>\r\n");
                license.Append("<Oscilloscope>" + axis.ServoFunc.Oscilloscope.ToString() + "</Oscilloscope>\r\n");
                license.Append("<ParametersEditor>" + axis.ServoFunc.ParametersEditor.ToString() + "</ParametersEditor>\r\n");
                license.Append("</ServoFunctions>\r\n");
                license.Append("<ServoParas>\r\n");
                // Emits one Pn element per array entry in index order, so a default axis yields
                // 1000 Pn lines. A null Axis, ServoFunc, ServoParas or Pn throws
                // NullReferenceException here.
                for (int i = 0; i <= axis.ServoParas.Pn.Length - 1; i++)
                {
                    license.Append("<Pn>" + axis.ServoParas.Pn[i].ToString() + "</Pn>\r\n");
                }
                license.Append("</ServoParas>\r\n");
                license.Append("</AxisData>\r\n");
            }
            license.Append("</ServoDevice>\r\n");
            return license.ToString();
        }

        #endregion 方法
    }
}
