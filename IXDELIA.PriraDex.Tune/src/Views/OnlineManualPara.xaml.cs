using System.Windows.Controls;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// Online manual tuning page: tuning mode, notch and gain switch settings, and one button per
    /// parameter group. Its name is the key MutexContainer knows it by.
    /// </summary>
    public partial class OnlineManualPara : UserControl
    {
        public OnlineManualPara()
        {
            InitializeComponent();
        }
    }
}
