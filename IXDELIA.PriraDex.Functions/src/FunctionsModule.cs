using IXDELIA.PriraDex.Functions.Common;
using IXDELIA.PriraDex.Functions.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IXDELIA.PriraDex.Functions
{
    /// <summary>
    /// The Functions tab and its pages. The guide's jog and oscilloscope steps show Operation's
    /// and Monitor's pages, which those modules register.
    /// </summary>
    [Priority(550)]
    public class FunctionsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("RibbonRegion", typeof(FunctionsRibbon));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<Guide>();
            containerRegistry.RegisterForNavigation<LowVoltageGuide>();
            // Shown inside the guides' own encoder region.
            containerRegistry.RegisterForNavigation<EncoderSettings>();
            containerRegistry.RegisterForNavigation<Homing>();
            containerRegistry.RegisterForNavigation<InputSignalAllocation>();
            containerRegistry.RegisterForNavigation<OutputSignalAllocation>();
            containerRegistry.RegisterForNavigation<MultiInputSignalAllocation>();
            containerRegistry.RegisterForNavigation<OverloadProtection>();
            containerRegistry.RegisterForNavigation<PositionCompensation>();
            containerRegistry.RegisterForNavigation<ErrorCorrection>();
            containerRegistry.RegisterForNavigation<DatagramMonitor>();
            // The compensation pages pick the parser by the file's extension, in lower case.
            containerRegistry.Register<IFileParser, RenishawFileParser>(".rtl");
            containerRegistry.Register<IFileParser, RenishawFileParser>(".ren");
        }
    }
}
