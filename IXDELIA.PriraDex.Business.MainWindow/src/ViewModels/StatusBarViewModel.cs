/*
 * The constructor creates a StatusBarModel and exposes it through a settable Model property.
 */
using IXDELIA.PriraDex.Business.MainWindow.Models;

namespace IXDELIA.PriraDex.Business.MainWindow.ViewModels
{
    public class StatusBarViewModel
    {
        public StatusBarViewModel()
        {
            Model = new StatusBarModel();
        }

        public StatusBarModel Model { get; set; }
    }
}
