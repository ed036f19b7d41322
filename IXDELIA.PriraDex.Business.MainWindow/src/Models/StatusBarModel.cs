namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// Model of the main window's status bar.
    /// </summary>
    public class StatusBarModel
    {
    }
}
