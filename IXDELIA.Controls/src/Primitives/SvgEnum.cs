namespace IXDELIA.Controls.Primitives
{
    /// <summary>
    /// The icon an EsMessageBox shows, one per kind of message.
    /// </summary>
    public enum SvgEnum
    {
        Info,
        Warning,
        Error,
        Dangerous
    }
}
