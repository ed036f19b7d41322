/*
 * Code-behind for a panel that passes a Motor to its view model's OnLoaded only after two flags
 * are set: one by the constructor when DataContext holds a MainPanelViewModel, and one by
 * SetMotor. Grid cell clicks go to the view model's cell command.
 */
using IXDELIA.PriraDex.Business.Do.ViewModels;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System.Windows;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Business.Do.Views
{
    /// <summary>
    /// MainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MainPanel : UserControl, IMultiAxisPanelView
    {
        private Motor _motor;
        private bool _isComponentReady;
        private bool _isMotorReady;
        private MainPanelViewModel _viewModel;

        public MainPanel()
        {
            InitializeComponent();
            // If DataContext is not a MainPanelViewModel, no flag is set here and OnLoaded is
            // never called, whatever SetMotor does.
            _viewModel = DataContext as MainPanelViewModel;

            if (_viewModel != null)
            {
                _viewModel.Model.MainPanelViewInstance = this;
                _isComponentReady = true;
                SetViewModelMotor();

                OutputDataGrid.CellClicked += OutputDataGrid_CellClicked;
            }
        }

        /// <summary>
        /// Reads DataContext anew on each click rather than using _viewModel.
        /// </summary>
        void OutputDataGrid_CellClicked(object sender, CellPosition e)
        {
            (DataContext as MainPanelViewModel)?.DataGridCellSelectedCommand.Execute(e);
        }

        private void SetViewModelMotor()
        {
            if (_isComponentReady && _isMotorReady)
            {
                _viewModel?.OnLoaded(_motor);
            }
        }

        public void SetMotor(Motor motor)
        {
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }
    }
}
