namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Data and Io keep the numbering of the earlier version; the others are the names the monitor
    /// pages use.
    /// </summary>
    public enum MonitorParameterType
    {
        Data,
        Io,
        Channel,
        Status,
        数值型参数,
        开关量参数
    }
}
