/*
 * A wizard step view that calls the view model's OnLoaded with a Motor only once both the
 * constructor's deferred dispatcher callback has run and SetMotor has been called. Either can come
 * first; the second one performs the call through the shared check. Disposing the view disposes
 * the view model.
 */
using System;
using IXDELIA.PriraDex.Business.Toolkit;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard;
using IXDELIA.PriraDex.Business.InputReference.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.InputReference.Views
{
    /// <summary>
    ///  SpeedControlParameterInstructStep1.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedControlParameterInstructStep1 : UserControl, IMultiAxisPanelView, IDisposable
    {
        #region Field

        /// <summary>
        /// Set from the DataContext right after InitializeComponent; a context that is not an
        /// IViewModel leaves this null and every call is skipped.
        /// </summary>
        private readonly IViewModel _viewModel;
        private Motor _motor;
        private bool _isComponentReady;
        private bool _isMotorReady;

        #endregion

        #region Constructor

        public SpeedControlParameterInstructStep1()
        {
            InitializeComponent();

            _viewModel = DataContext as IViewModel;
            // Input priority is lower than Render and Loaded, so those queued items run before
            // this readiness callback.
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
            // The flag is set first, so a motor supplied after the callback has run is loaded
            // immediately, and a later motor replaces it and reloads.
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
