/*
 * FromParameter turns a Parameter into a flat record: numbers, authority, unit, data type name and
 * resource keys are copied across, while the limits and default become text in the base the data
 * type calls for. The localized name and description fields and NeedRestart are not filled there,
 * so they stay null or false unless a caller sets them. The class has no access modifier, so it is
 * internal to this assembly.
 */
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 对Parameter对象的辅助类，数据序列化和导出时使用
    /// </summary>
    class ParameterEntity
    {
        /// <summary>
        /// 参数号
        /// </summary>
        [Description("PnNo")]
        public int PnNumber { get; set; }
        /// <summary>
        /// 子参数号
        /// </summary>
        [Description("SubNo")]
        public int? SubNumber { get; set; }
        /// <summary>
        /// 权限等级
        /// </summary>
        [Description("权限")]
        public string Authority { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        [Description("数据类型")]
        public string DataType { get; set; }
        /// <summary>
        /// 中文名称
        /// </summary>
        [Description("中文名称")]
        public string Name_ZH { get; set; }
        /// <summary>
        /// 英文名称
        /// </summary>
        [Description("英文名称")]
        public string Name_EN { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        [Description("最小值")]
        public string MinValue { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        [Description("最大值")]
        public string MaxValue { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        [Description("默认值")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        public string Unit { get; set; }
        /// <summary>
        /// 中文描述
        /// </summary>
        [Description("中文描述")]
        public string Desc_ZH { get; set; }
        /// <summary>
        /// 英文描述
        /// </summary>
        [Description("英文描述")]
        public string Desc_EN { get; set; }
        /// <summary>
        /// Modbus地址
        /// </summary>
        [Description("地址")]
        public int Address { get; set; }
        /// <summary>
        /// 语言引用的资源文件中参数名字的Key
        /// </summary>
        public string Name_Key { get; set; }
        /// <summary>
        /// 语言引用的资源文件中参数描述的Key
        /// </summary>
        public string Desc_Key { get; set; }
        /// <summary>
        /// 是否需要重启
        /// </summary>
        public bool NeedRestart { get; set; }

        /// <summary>
        /// 根据Parameter对象构造ParameterEntity对象
        /// </summary>
        /// <param name="pa"></param>
        /// <returns>对应的ParameterEntity对象</returns>
        public static ParameterEntity FromParameter(Parameter pa)
        {
            var result = new ParameterEntity();

            // Address, PnNumber and SubNumber are copied as is; a null SubNo stays null and counts
            // as a main parameter in the pad width choice below.
            result.PnNumber = pa.PrimaryNo;
            result.Address = pa.Address;
            result.SubNumber = pa.SubNo;
            result.Authority = pa.Authority.ToString();

            result.Unit = pa.Unit;

            // Pad width for the limits is 4 for a main parameter; for a sub parameter it is 2 when
            // MaxValue is above 16, else 1. Example: a hex sub parameter with MaxValue 255 gives
            // ff, and a main one gives 00ff. PadLeft never shortens, so a longer value keeps all
            // its digits.
            int digits = 4;
            if (pa.SubNo.HasValue)
            {
                if (pa.MaxValue > 16)
                {
                    digits = 2;
                }
                else
                {
                    digits = 1;
                }
            }

            switch (pa.DataType)
            {
                case IXDELIA.PriraDex.Models.Enums.DataType.Binary:
                    // Example: a sub parameter with MaxValue 15 has pad width 1 and gives 1111,
                    // and its MinValue 0 gives 0.
                    result.MaxValue = System.Convert.ToString(pa.MaxValue, 2).PadLeft(digits, '0');
                    result.MinValue = System.Convert.ToString(pa.MinValue, 2).PadLeft(digits, '0');
                    result.DefaultValue = System.Convert.ToString(pa.DefaultValue, 2).PadLeft(4, '0');
                    break;
                case IXDELIA.PriraDex.Models.Enums.DataType.HexaDecimal:
                    // Convert.ToString with base 16 writes lowercase digits, so 171 becomes ab,
                    // padded to 00ab for a main parameter.
                    result.MaxValue = System.Convert.ToString(pa.MaxValue, 16).PadLeft(digits, '0');
                    result.MinValue = System.Convert.ToString(pa.MinValue, 16).PadLeft(digits, '0');
                    result.DefaultValue = System.Convert.ToString(pa.DefaultValue, 16).PadLeft(digits, '0');
                    break;
                case IXDELIA.PriraDex.Models.Enums.DataType.FloatPoint:
                case IXDELIA.PriraDex.Models.Enums.DataType.Unsigned:
                    // Written as decimal integers; the limits are stored as long, so a FloatPoint
                    // limit has no fraction to show.
                    result.MaxValue = System.Convert.ToString(pa.MaxValue);
                    result.MinValue = System.Convert.ToString(pa.MinValue);
                    result.DefaultValue = System.Convert.ToString(pa.DefaultValue);
                    break;
                // Any other data type leaves MaxValue, MinValue and DefaultValue null.
                default:
                    break;
            }
            // The Name and Description values go into the key fields, not into Name_ZH, Name_EN,
            // Desc_ZH or Desc_EN.
            result.Name_Key = pa.Name;
            result.Desc_Key = pa.Description;
            // DataType is stored as the enum member's name, for example HexaDecimal.
            result.DataType = pa.DataType.ToString();
            return result;
        }
    }
}
