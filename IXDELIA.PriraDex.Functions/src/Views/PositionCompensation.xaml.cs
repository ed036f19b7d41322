using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Position compensation table from a laser measurement file, downloaded to the drive.
    /// </summary>
    public partial class PositionCompensation : UserControl
    {
        public PositionCompensation()
        {
            InitializeComponent();
        }
    }
}
