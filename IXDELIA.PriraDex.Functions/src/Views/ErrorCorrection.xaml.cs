using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Error correction table from a laser measurement file and the drive's ten correction
    /// points.
    /// </summary>
    public partial class ErrorCorrection : UserControl
    {
        public ErrorCorrection()
        {
            InitializeComponent();
        }
    }
}
