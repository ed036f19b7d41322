using Fluent;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// The functions tab: the guide for the selected drive, homing, signal allocation, overload
    /// protection, position compensation, error correction and the datagram monitor.
    /// </summary>
    public partial class FunctionsRibbon : RibbonTabItem
    {
        public FunctionsRibbon()
        {
            InitializeComponent();
        }
    }
}
