/*
 * Prism module that registers the monitor views for navigation and, once initialized, places the
 * ribbon tab and the status monitor into their named regions.
 */
using IXDELIA.PriraDex.Infrastructure.ToolKit;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Monitor.Views;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace IXDELIA.PriraDex.Monitor
{
    [Priority(400)]
    public class MonitorModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // RegisterViewWithRegion defers creating the view until the named region appears, so
            // the shell need not have built those regions yet.
            regionManager.RegisterViewWithRegion("RibbonRegion",
                typeof(MonitorRibbon));
            regionManager.RegisterViewWithRegion("MonitorRegion",
                typeof(StatusMonitor));
        }

        // ReSharper disable once InheritdocConsiderUsage
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Without an explicit name, each view is navigable under its class name.
            containerRegistry.RegisterForNavigation<StatusMonitor>();
            containerRegistry.RegisterForNavigation<TriggerOscilloscope>();
            containerRegistry.RegisterForNavigation<TraceOscilloscope>();
            containerRegistry.RegisterForNavigation<SavedLinesViewerPanel>();
            containerRegistry.RegisterForNavigation<SavedLinesViewerPanel>();
            containerRegistry.RegisterForNavigation<CommunicateMonitor>();
        }
    }
}
