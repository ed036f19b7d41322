/*
 * Ribbon tab view model for the monitor module that adds only a debug visibility flag, collapsed
 * by default, to its base.
 */
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using Prism.Ioc;
using System.Windows;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    public class MonitorRibbonViewModel : RibbonTabItemViewModel
    {
        public Visibility DebugVisibility { get; set; } = Visibility.Collapsed;

        public MonitorRibbonViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
        }
    }
}
