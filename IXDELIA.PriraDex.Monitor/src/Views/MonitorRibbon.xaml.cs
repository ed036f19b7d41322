/*
 * Fluent ribbon tab for the monitor views, loading only its XAML.
 */
using Fluent;

namespace IXDELIA.PriraDex.Monitor.Views
{
    public partial class MonitorRibbon : RibbonTabItem
    {
        public MonitorRibbon()
        {
            InitializeComponent();
        }
    }
}
