using System.Windows.Controls;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// Offline auto tuning page: the program JOG moves drawn forward and backward, the run, and the
    /// tuned gains beside the drive's current ones. Its name is the key MutexContainer knows it by.
    /// </summary>
    public partial class OfflineAutoPara : UserControl
    {
        public OfflineAutoPara()
        {
            InitializeComponent();
        }
    }
}
