using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Tune.ViewModels;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// Online auto tuning popup: mode, response type and rigidity of the current axis. Its name is
    /// the key MutexContainer knows it by.
    /// </summary>
    public partial class AutoPara : UserControl
    {
        public AutoPara()
        {
            InitializeComponent();
        }

        private void AutoPara_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoParaViewModel)?.OnLoadedCommand.Execute(null);
        }
    }
}
