/*
 * Code-behind for a fault-analysis plot view that, only when its DataContext is the expected view
 * model, changes the plot controller's mouse handling.
 */
using System.Windows.Controls;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Monitor.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;

namespace IXDELIA.PriraDex.Monitor.Views
{
    /// <summary>
    /// TraceFaultAnalysis.xaml 的交互逻辑
    /// </summary>
    public partial class TraceFaultAnalysis : UserControl, IShowMajorWindow
    {
        private readonly TraceFaultAnalysisViewModel _viewModel;

        public TraceFaultAnalysis()
        {
            InitializeComponent();
            _viewModel = DataContext as TraceFaultAnalysisViewModel;
            if (_viewModel != null)
            {
                // Modify gets no owner here, whereas the trigger oscilloscope passes itself, and
                // right-button presses are then unbound.
                Plot.ActualController.Modify(null);
                Plot.ActualController.UnbindRightMouseDownEvent();
            }
        }
    }
}
