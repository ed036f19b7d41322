namespace IXDELIA.PriraDex.Business.Toolkit.Extensions
{
    /// <summary>
    /// Level of a message box; it sets the colour of the message. Callers use several spellings of
    /// the same level, so each is kept.
    /// </summary>
    public enum WarningLevel
    {
        Normal,
        Info,
        Information,
        Progress,
        Warn,
        Warning,
        Warnning,
        Error,
        Critical
    }
}
