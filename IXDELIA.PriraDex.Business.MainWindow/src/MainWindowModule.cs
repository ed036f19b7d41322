/*
 * Declares the main-window module as an IModule implementation whose constructor is empty, so
 * creating it sets up no state or event wiring of its own.
 */
using IXDELIA.PriraDex.Business.Device.Views;
using IXDELIA.PriraDex.Business.MainWindow.Models;
using IXDELIA.PriraDex.Business.MainWindow.ViewModels;
using IXDELIA.PriraDex.Business.MainWindow.Views;
using IXDELIA.PriraDex.Business.Monitor;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.MainWindow
{
    public class MainWindowModule : IModule
    {
        public MainWindowModule()
        {
        }
    }
}
