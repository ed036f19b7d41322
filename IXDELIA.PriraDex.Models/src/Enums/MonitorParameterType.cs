namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Data (0, a value) and Io (1, a word of switch bits) keep the numbering of the earlier
    /// version, stored by number; the others are the names the monitor pages use for them.
    /// </summary>
    public enum MonitorParameterType
    {
        Data,
        Io,
        Status = Data,
        数值型参数 = Data,
        Channel = Io,
        开关量参数 = Io
    }
}
