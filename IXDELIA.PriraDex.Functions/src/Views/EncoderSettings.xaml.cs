using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Encoder state and settings, shown inside a guide.
    /// </summary>
    public partial class EncoderSettings : UserControl
    {
        public EncoderSettings()
        {
            InitializeComponent();
        }
    }
}
