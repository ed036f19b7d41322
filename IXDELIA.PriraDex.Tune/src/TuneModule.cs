using IXDELIA.PriraDex.Tune.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IXDELIA.PriraDex.Tune
{
    /// <summary>
    /// The tuning tab, between the Monitor and Advance tabs. OfflineManualTuning opens saved curves
    /// in SavedLinesViewerPanel, which the Monitor module registers for navigation.
    /// </summary>
    [Priority(500)]
    public class TuneModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(TuneRibbon));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The tuning pages, opened by the ribbon's NavigateCommand. AutoPara, Tuningless and
            // OfflineManualTuningPopup are popups, built by type and needing no registration.
            containerRegistry.RegisterForNavigation<OnlineManualPara>();
            containerRegistry.RegisterForNavigation<OfflineAutoPara>();
            containerRegistry.RegisterForNavigation<OfflineManualTuning>();
        }
    }
}
