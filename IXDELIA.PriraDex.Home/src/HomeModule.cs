using IXDELIA.PriraDex.Home.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IXDELIA.PriraDex.Home
{
    /// <summary>
    /// The Home tab comes first, so this module loads before the other ribbon modules. Its ribbon
    /// view model subscribes to StartupEvent when the tab is made, which opens the connect dialog
    /// once the shell is shown.
    /// </summary>
    [Priority(100)]
    public class HomeModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(HomeRibbon));
            // The list of connected drives, in the shell's left pane.
            regionManager.RegisterViewWithRegion("DeviceRegion", typeof(Device));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Target of the ribbons' ReleasNotesNavigateCommand. The popups (ConnectWindow,
            // AuthorizeWindow, InstallDrivers, About) are built by type and need no registration.
            containerRegistry.RegisterForNavigation<ReleaseNotesWindow>();
        }
    }
}
