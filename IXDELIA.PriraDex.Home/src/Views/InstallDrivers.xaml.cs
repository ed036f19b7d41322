using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Home.ViewModels;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Dialog that installs the USB driver as soon as it is shown.
    /// </summary>
    public partial class InstallDrivers : UserControl
    {
        public InstallDrivers()
        {
            InitializeComponent();
        }

        private void InstallDrivers_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as InstallDriversViewModel)?.OnLoadedCommand.Execute(null);
        }
    }
}
