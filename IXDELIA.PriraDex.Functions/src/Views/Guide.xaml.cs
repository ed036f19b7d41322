using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Setup guide: one step shown at a time; the encoder, jog and oscilloscope steps are regions
    /// the guide navigates into.
    /// </summary>
    public partial class Guide : UserControl
    {
        public Guide()
        {
            InitializeComponent();
        }
    }
}
