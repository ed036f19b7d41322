namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 参数列表
    /// </summary>
    public class ParameterRecipe
    {
        /// <summary>
        /// Modbus地址
        /// </summary>
        public int Address;
        /// <summary>
        /// 子参数号
        /// </summary>
        public int? SubNo;
        /// <summary>
        /// 是否在恢复列表中
        /// </summary>
        public bool? InRecipe;
    }
}
