using System.Windows.Controls;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Device pane: the connected drives and their axes; the selected one is the current servo.
    /// </summary>
    public partial class Device : UserControl
    {
        public Device()
        {
            InitializeComponent();
        }
    }
}
