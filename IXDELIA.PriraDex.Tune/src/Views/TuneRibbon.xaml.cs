using Fluent;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// The tuning tab: the tuning-less and auto-tuning popups, the three tuning pages and the
    /// load-inertia identification.
    /// </summary>
    public partial class TuneRibbon : RibbonTabItem
    {
        public TuneRibbon()
        {
            InitializeComponent();
        }
    }
}
