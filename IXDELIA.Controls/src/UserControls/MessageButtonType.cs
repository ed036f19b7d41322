namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// The buttons an EsMessageBox shows.
    /// </summary>
    public enum MessageButtonType
    {
        Ok,
        OkCancel,
        YesNoCancel
    }
}
