using System.Windows;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// About popup opened from the Home ribbon: the program and its version.
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            VersionText.Text = "Version " + Application.ResourceAssembly?.GetName().Version;
        }
    }
}
