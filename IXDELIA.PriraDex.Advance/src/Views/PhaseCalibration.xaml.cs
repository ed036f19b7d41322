using System.Windows.Controls;

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// The popup searching the motor's phase origin; opened by the Advance ribbon.
    /// </summary>
    public partial class PhaseCalibration : UserControl
    {
        public PhaseCalibration()
        {
            InitializeComponent();
        }
    }
}
