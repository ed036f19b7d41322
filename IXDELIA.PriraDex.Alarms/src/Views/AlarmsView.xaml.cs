using System.Windows.Controls;

namespace IXDELIA.PriraDex.Alarms.Views
{
    /// <summary>
    /// Interaction logic for AlarmsView.xaml
    /// </summary>
    public partial class AlarmsView : UserControl
    {
        /// <summary>
        /// Content page opened after an alarm notice is confirmed.
        /// </summary>
        public AlarmsView()
        {
            InitializeComponent();
        }
    }
}
