using System.Windows.Controls;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// The more-parameters popup of the offline manual tuning page: the drive's flash parameters,
    /// written together on confirm.
    /// </summary>
    public partial class OfflineManualTuningPopup : UserControl
    {
        public OfflineManualTuningPopup()
        {
            InitializeComponent();
        }
    }
}
