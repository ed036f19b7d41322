using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Tune.ViewModels;

namespace IXDELIA.PriraDex.Tune.Views
{
    /// <summary>
    /// Tuning-less popup: vibration suppression and, in advanced mode, Pn136 to Pn140. Its name is
    /// the key MutexContainer knows it by.
    /// </summary>
    public partial class Tuningless : UserControl
    {
        public Tuningless()
        {
            InitializeComponent();
        }

        private void Tuningless_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as TuninglessViewModel)?.OnLoadedCommand.Execute(null);
        }
    }
}
