/*
 * Prism module that registers AlarmsView and AlarmKnowledgeBaseView for navigation by name and,
 * once initialized, adds the AlarmsRibbon tab to "RibbonRegion".
 */
using IXDELIA.PriraDex.Alarms.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IXDELIA.PriraDex.Alarms
{
    [Priority(700)]
    public class AlarmsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // View discovery adds the tab whenever "RibbonRegion" is created, even if that happens
            // later.
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(AlarmsRibbon));
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AlarmsView>();
            containerRegistry.RegisterForNavigation<AlarmKnowledgeBaseView>();
        }
    }
}
