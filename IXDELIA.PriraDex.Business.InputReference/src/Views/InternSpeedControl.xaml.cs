/*
 * Passes a Motor to the view model taken from the XAML DataContext once two things have happened:
 * the constructor's deferred dispatcher callback has run and SetMotor has been called. Whichever
 * of the two comes second triggers OnLoaded. Dispose forwards to the view model.
 */
using System;
using IXDELIA.PriraDex.Business.Toolkit;
using IXDELIA.PriraDex.Business.InputReference.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.InputReference.Views
{
    /// <summary>
    /// InternSpeedControl.xaml 的交互逻辑
    /// </summary>
    public partial class InternSpeedControl : UserControl, IMultiAxisPanelView, IDisposable
    {
        #region Field

        /// <summary>
        /// Stays null when the DataContext is not an IViewModel, and then every call made through
        /// it is skipped.
        /// </summary>
        private readonly IViewModel _viewModel;
        private Motor _motor;
        private bool _isComponentReady;
        private bool _isMotorReady;

        #endregion

        #region Constructor

        public InternSpeedControl()
        {
            InitializeComponent();

            _viewModel = DataContext as IViewModel;
            // Input priority ranks below Render and Loaded, so already queued layout work is
            // processed before OnLoaded can run.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _isComponentReady = true;
                SetViewModelMotor();
            }));
        }

        #endregion

        #region IMultiAxisPanelView

        public void Dispose()
        {
            _viewModel?.Dispose();
        }

        public void SetMotor(Motor motor)
        {
            // Once both flags are set, each further SetMotor call runs OnLoaded again with the new
            // motor.
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }

        private void SetViewModelMotor()
        {
            if (_isComponentReady && _isMotorReady)
                _viewModel?.OnLoaded(_motor);
        }

        #endregion
    }
}
