/*
 * Code-behind for the homing wizard. It hands the motor to the view model once the panel is built
 * and SetMotor has run, asks for the panel to be closed when the wizard is cancelled, and shows a
 * done message when it is confirmed.
 */
using System;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Homing.ViewModels;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Homing.Views
{
    /// <summary>
    /// MainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MainPanel : IMultiAxisPanelView
    {
        private readonly IViewModel _viewModel;
        private Motor _motor;
        private bool _isComponentReady;
        private bool _isMotorReady;

        public MainPanel()
        {
            InitializeComponent();
            _viewModel = DataContext as IViewModel;
            // Queued on the dispatcher, so it runs after the constructor returns; OnLoaded then
            // waits for whichever of this step and SetMotor comes last.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _isComponentReady = true;
                SetViewModelMotor();
            }));
        }

        public void SetMotor(Motor motor)
        {
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }

        private void SetViewModelMotor()
        {
            if (_isComponentReady && _isMotorReady)
            {
                _viewModel?.OnLoaded(_motor);
            }
        }

        private void Wizard_OnOnCancel(object sender, EventArgs e)
        {
            // The panel to close is identified by its view type, its motor and the view model's
            // hash code, which is 0 if the DataContext is not this module's view model.
            Events.ClosePanel(this, new PanelDescription
            {
                ViewType = typeof(MainPanel),
                Motor = _motor,
                HashCode = (DataContext as MainPanelViewModel)?.HashCode ?? 0
            });
        }

        private void Wizard_OnOnConfirm(object sender, EventArgs e)
        {
            // Confirming only shows the message; the panel stays open.
            MessageBoxHelper.ShowMessageBox(WarningLevel.Normal, Properties.Resources.DownloadDone, Properties.Resources.Homing);
        }
    }
}
