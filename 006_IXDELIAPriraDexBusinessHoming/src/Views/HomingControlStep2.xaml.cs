using System;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Homing.Views
{
    /// <summary>
    /// HomingControlStep2.xaml 的交互逻辑
    /// </summary>
    public partial class HomingControlStep2 : IMultiAxisPanelView, IDisposable
    {
        private readonly IViewModel _viewModel;
        private bool _isComponentReady;
        private bool _isMotorReady;
        private Motor _motor;

        public HomingControlStep2()
        {
            InitializeComponent();
            _viewModel = DataContext as IViewModel;
            // Loads once the page is up and its motor is known, whichever comes last.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _isComponentReady = true;
                SetViewModelMotor();
            }));
        }

        public void Dispose()
        {
            _viewModel?.Dispose();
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
    }
}
