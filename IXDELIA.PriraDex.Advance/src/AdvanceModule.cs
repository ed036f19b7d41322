/*
 * Prism module that adds the Advance tools to the shell. Prism calls RegisterTypes first, which
 * makes nine views reachable by navigation. OnInitialized runs afterwards and places the
 * AdvanceRibbon view in the region named "RibbonRegion".
 */
#region Using directives

using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Advance.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

#endregion

namespace IXDELIA.PriraDex.Advance
{
    [Priority(600)]
    public class AdvanceModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            //User module initialized here.
            var regionManager = containerProvider.Resolve<IRegionManager>();

            // Prism creates AdvanceRibbon and shows it whenever a region with this exact name
            // exists, so the name must match the one the shell declares.
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(AdvanceRibbon));
        }

        // Inject for navigation.
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each view is registered under its type name, so navigation requests must use names
            // such as "FrictionAnalysis" or "BlackBox".
            containerRegistry.RegisterForNavigation<FrictionAnalysis>();
            containerRegistry.RegisterForNavigation<LoadInertiaID>();
            containerRegistry.RegisterForNavigation<MechanicalFeaturesAnalyse>();
            containerRegistry.RegisterForNavigation<FFT>();
            containerRegistry.RegisterForNavigation<OffsetAdjustment>();
            containerRegistry.RegisterForNavigation<MotorParaManager>();
            containerRegistry.RegisterForNavigation<PhaseCalibration>();
            containerRegistry.RegisterForNavigation<Pcp>();
            containerRegistry.RegisterForNavigation<BlackBox>();
        }
    }
}
