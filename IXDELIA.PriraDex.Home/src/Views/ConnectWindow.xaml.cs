using System.Windows.Controls;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Connect dialog: protocol and its settings, search, and the drives to connect.
    /// </summary>
    public partial class ConnectWindow : UserControl
    {
        public ConnectWindow()
        {
            InitializeComponent();
        }
    }
}
