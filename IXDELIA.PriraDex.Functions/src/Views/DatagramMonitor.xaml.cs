using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Words of the drive's current telegram and their decoded values.
    /// </summary>
    public partial class DatagramMonitor : UserControl
    {
        public DatagramMonitor()
        {
            InitializeComponent();
        }
    }
}
