using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Output signals to output pins.
    /// </summary>
    public partial class OutputSignalAllocation : UserControl
    {
        public OutputSignalAllocation()
        {
            InitializeComponent();
        }
    }
}
