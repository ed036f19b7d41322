/*
 * Code-behind that hands the motor to the view model once the view has settled and a motor has
 * been supplied. Cancel raises a close-panel event describing this view.
 */
using IXDELIA.PriraDex.Business.LinearHoming.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Windows;
using System.Windows.Threading;

namespace IXDELIA.PriraDex.Business.LinearHoming.Views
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
            // Queued at Input priority, so this callback runs after construction on a later
            // dispatcher pass. It may arrive before or after SetMotor.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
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
            // Either caller may arrive last. OnLoaded runs on every call where both flags are
            // already set.
            if (_isComponentReady && _isMotorReady)
            {
                _viewModel?.OnLoaded(_motor);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Falls back to 0 when the DataContext is not a MainPanelViewModel.
            var hashCode = (DataContext as MainPanelViewModel)?.HashCode ?? 0;

            // 窗体关闭事件
            Events.ClosePanel(this, new PanelDescription
            {
                ViewType = typeof(MainPanel),
                Motor = _motor,
                HashCode = hashCode
            });
        }
    }
}
