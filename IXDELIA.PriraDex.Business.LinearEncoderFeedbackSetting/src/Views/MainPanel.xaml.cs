using System.Windows.Controls;

namespace IXDELIA.PriraDex.Business.LinearEncoderFeedbackSetting.Views
{
    /// <summary>
    /// The panel the main window opens for this feature; it has no content of its own.
    /// </summary>
    public partial class MainPanel : UserControl
    {
        public MainPanel()
        {
            InitializeComponent();
        }
    }
}
