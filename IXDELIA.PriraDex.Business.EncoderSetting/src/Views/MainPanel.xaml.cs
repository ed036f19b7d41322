/*
 * Code-behind that takes the view model from the DataContext set by the XAML and calls its
 * OnLoaded with the motor only after both the deferred startup step and SetMotor have run.
 */
using System;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.EncoderSetting.Views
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
            // If the DataContext is not an IViewModel, this stays null and OnLoaded is skipped.
            _viewModel = DataContext as IViewModel;
            // Loads once the panel is up and its motor is known, whichever comes last.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _isComponentReady = true;
                SetViewModelMotor();
            }));
        }

        public void SetMotor(Motor motor)
        {
            // The flag is set even for a null motor, so a null motor still reaches OnLoaded.
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }

        private void SetViewModelMotor()
        {
            // After both flags are true, each further SetMotor call runs OnLoaded again.
            if (_isComponentReady && _isMotorReady)
            {
                _viewModel?.OnLoaded(_motor);
            }
        }
    }
}
