using Fluent;

namespace IXDELIA.PriraDex.Alarms.Views
{
    /// <summary>
    /// Interaction logic for AlarmsRibbon.xaml
    /// </summary>
    public partial class AlarmsRibbon : RibbonTabItem
    {
        /// <summary>
        /// Ribbon tab for the alarm pages; layout and commands come from its XAML.
        /// </summary>
        public AlarmsRibbon()
        {
            InitializeComponent();
        }
    }
}
