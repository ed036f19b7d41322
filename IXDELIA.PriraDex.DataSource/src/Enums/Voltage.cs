namespace IXDELIA.PriraDex.DataSource.Enums
{
    /// <summary>
    /// Supply phase type; order defines stored values.
    /// </summary>
    public enum Voltage
    {
        /// <summary>
        /// 单相
        /// </summary>
        Shine,
        /// <summary>
        /// 三相
        /// </summary>
        Summit
    }
}
