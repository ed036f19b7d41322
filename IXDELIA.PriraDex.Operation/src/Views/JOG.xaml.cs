/*
 * Blocks clicks on the servo switch unless the view model allows toggling, and turns ServoOn off
 * whenever the key handler runs.
 */
using System.Windows.Input;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Operation.ViewModels;

namespace IXDELIA.PriraDex.Operation.Views
{
    public partial class JOG
    {
        private readonly JOGViewModel _viewModel;
        public JOG()
        {
            InitializeComponent();
            _viewModel = DataContext as JOGViewModel;
        }

        private void ToggleServoOnSwitch_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Example: CanToggleServoONStatus returning false makes Handled true and blocks the
            // click; without INeedServoON the null becomes false and the click passes.
            e.Handled = !(DataContext as INeedServoON)?.CanToggleServoONStatus() ?? false;
        }

        # region EventSetter declared
        private void EventSetter_OnHandler(object sender, KeyEventArgs e)
        {
            if (!_viewModel.ServoOn) return;
            _viewModel.ServoOn = false;
        }
        #endregion
    }
}
