/*
 * Code-behind for a multi-axis panel that takes its view model from DataContext and forwards grid
 * cell clicks to it. The view model's OnLoaded receives the motor only after construction has
 * found the view model and SetMotor has been called, in either order.
 */
using IXDELIA.PriraDex.Business.Di.ViewModels;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Business.Di.Views
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : UserControl, IMultiAxisPanelView
    {
        private Motor _motor;

        // True after Ctor is finish
        private bool _isComponentReady;
        // True after Motor has been set.
        private bool _isMotorReady;
        private readonly MainPanelViewModel _mainPanelViewModel;

        public MainPanel()
        {
            InitializeComponent();

            _mainPanelViewModel = DataContext as MainPanelViewModel;

            // When DataContext is not a MainPanelViewModel, the ready flag stays false and
            // OnLoaded is never called.
            if (_mainPanelViewModel != null)
            {
                _mainPanelViewModel.Model.MainPanelViewInstance = this;

                // DataContext should not be null
                _isComponentReady = true;
                SetViewModelMotor();
            }

            InputDataGrid.CellClicked += InputDataGrid_OnCellSelected;
        }

        private void SetViewModelMotor()
        {
            // OnLoaded runs on whichever call completes the pair, and each later SetMotor call
            // runs it again.
            if (_isComponentReady && _isMotorReady)
            {
                _mainPanelViewModel?.OnLoaded(_motor);
            }
        }

        /// <summary>
        /// DataContext is read at click time rather than taken from the cached field.
        /// </summary>
        private void InputDataGrid_OnCellSelected(object sender, CellPosition e)
        {
            (DataContext as MainPanelViewModel)?.DataGridSelectedCellsChangedCommand.Execute(e);
        }

        public void SetMotor(Motor motor)
        {
            _isMotorReady = true;
            _motor = motor;

            SetViewModelMotor();
        }
    }
}
