using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Input signals to input pins of a multi-axis drive, with the axis of each pin.
    /// </summary>
    public partial class MultiInputSignalAllocation : UserControl
    {
        public MultiInputSignalAllocation()
        {
            InitializeComponent();
        }
    }
}
