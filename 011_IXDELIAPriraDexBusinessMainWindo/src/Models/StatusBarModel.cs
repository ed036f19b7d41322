namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// Model of the main window's status bar. Nothing in the tree reads a member of it: the status
    /// bar view is part of the earlier version's main window, which is not in the tree.
    /// </summary>
    public class StatusBarModel
    {
    }
}
