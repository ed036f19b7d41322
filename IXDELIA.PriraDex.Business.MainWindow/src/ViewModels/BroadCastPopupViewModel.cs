using IXDELIA.PriraDex.Global.Shared;

namespace IXDELIA.PriraDex.Business.MainWindow.ViewModels
{
    /// <summary>
    /// View model of the popup shown before the firmware loader, an outside program that needs
    /// the serial port, is started.
    /// </summary>
    public class BroadCastPopupViewModel
    {
        /// <summary>
        /// Hands the serial port over: the program's link to the drive is closed through the
        /// device panel's disconnect, which asks the user first and does nothing when detached.
        /// </summary>
        public void DisposePort()
        {
            Events.DisConnectToServo(this);
        }
    }
}
