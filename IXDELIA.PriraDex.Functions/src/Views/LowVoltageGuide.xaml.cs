using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Setup guide of the low-voltage drives: motor, encoder settings (a region) and encoder
    /// parameters.
    /// </summary>
    public partial class LowVoltageGuide : UserControl
    {
        public LowVoltageGuide()
        {
            InitializeComponent();
        }
    }
}
