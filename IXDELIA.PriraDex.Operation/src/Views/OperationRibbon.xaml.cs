using Fluent;

namespace IXDELIA.PriraDex.Operation.Views
{
    /// <summary>
    /// Interaction logic for OperationRibbon.xaml
    /// </summary>
    public partial class OperationRibbon:RibbonTabItem
    {
        /// <summary>
        /// Ribbon tab hosting the operation commands, added to "RibbonRegion" by OperationModule.
        /// </summary>
        public OperationRibbon()
        {
            InitializeComponent();
        }
    }
}
