using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Input signals to input pins.
    /// </summary>
    public partial class InputSignalAllocation : UserControl
    {
        public InputSignalAllocation()
        {
            InitializeComponent();
        }
    }
}
