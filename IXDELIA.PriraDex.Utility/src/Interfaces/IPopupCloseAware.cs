using System.ComponentModel;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Told when its popup window is closing; setting Cancel keeps it open.
    /// </summary>
    public interface IPopupCloseAware
    {
        void OnClosing(CancelEventArgs args);
    }
}
