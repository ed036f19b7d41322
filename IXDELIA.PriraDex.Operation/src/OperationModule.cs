/*
 * Prism module: RegisterTypes makes three JOG views navigable by their type names, and
 * OnInitialized, which Prism calls afterwards, adds the OperationRibbon tab to the RibbonRegion.
 */
using IXDELIA.PriraDex.Operation.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;

namespace IXDELIA.PriraDex.Operation
{
    [Priority(300)]
    public class OperationModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<Prism.Regions.IRegionManager>();
            // The region name must match the shell's region name exactly, or the tab never
            // appears.
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(OperationRibbon));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ProgrammingJOGView>();
            containerRegistry.RegisterForNavigation<GantryPJOGView>();
            containerRegistry.RegisterForNavigation<SinglePJOGView>();
        }
    }
}
