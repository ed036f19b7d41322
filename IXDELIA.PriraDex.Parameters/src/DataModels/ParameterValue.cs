namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// Address is matched against Parameter.Address on import; Value is checked against MinValue
    /// and MaxValue.
    /// </summary>
    public class ParameterValue
    {       
        /// <summary>
        /// modbus地址
        /// </summary>
        public int Address;
        /// <summary>
        /// 值
        /// </summary>
        public long Value;
    }
}
