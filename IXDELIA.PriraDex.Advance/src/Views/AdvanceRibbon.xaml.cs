using Fluent;

namespace IXDELIA.PriraDex.Advance.Views
{
    public partial class AdvanceRibbon : RibbonTabItem
    {
        /// <summary>
        /// Ribbon tab that AdvanceModule places into "RibbonRegion"; markup only.
        /// </summary>
        public AdvanceRibbon()
        {
            InitializeComponent();
        }
    }
}
