/*
 * Code-behind for a wizard page that starts its view model only once the page has rendered and a
 * motor has been supplied. The constructor takes the view model from the DataContext after
 * InitializeComponent and queues a Dispatcher callback at Input priority that marks the component
 * ready. SetMotor marks the motor ready, and whichever of the two comes second calls OnLoaded with
 * the motor.
 */
namespace IXDELIA.PriraDex.Business.InputReference.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Global.Shared.Interfaces;
    using Global.Shared.Models;

    /// <summary>
    /// SpeedControlStep2.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedControlStep2 : IMultiAxisPanelView
    {
        private readonly IViewModel _viewModel;
        private bool _isComponentReady;
        private bool _isMotorReady;
        private Motor _motor;

        public SpeedControlStep2()
        {
            InitializeComponent();

            // ReSharper disable once SuspiciousTypeConversion.Global
            _viewModel = DataContext as IViewModel;

            // NOTE: 确保先执行呈现。因此XxxChangedCommandParameter参数也已经初始化。
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() =>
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
                // After both flags are set, each further SetMotor call runs OnLoaded again; if the
                // DataContext is not an IViewModel, nothing loads.
                _viewModel?.OnLoaded(_motor);
            }
        }
    }
}
