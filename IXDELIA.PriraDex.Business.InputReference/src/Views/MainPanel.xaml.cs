/*
 * Hosts a wizard panel. It passes a Motor to the view model once both the deferred constructor
 * callback and SetMotor have happened. On cancel it closes itself by sending a PanelDescription to
 * ClosePanel. On confirm it shows a completion message and blocks re-entry while that message is
 * up.
 */
using System;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Toolkit;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.InputReference.ViewModels;
using static IXDELIA.PriraDex.Global.Shared.Events;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Business.InputReference.Properties;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.InputReference.Views
{
    /// <summary>
    /// MainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MainPanel : UserControl, IMultiAxisPanelView
    {
        #region Field

        private readonly IViewModel _viewModel;
        private Motor _motor;
        private bool _isComponentReady;
        private bool _isMotorReady;
        /// <summary>
        /// Starts true and is cleared only for the duration of the confirm message box call.
        /// </summary>
        private bool _confimEnabled = true;

        #endregion

        #region Constructor

        public MainPanel()
        {
            InitializeComponent();

            // Resolved once; a DataContext that is not an IViewModel leaves this null, so OnLoaded
            // is never reached.
            _viewModel = DataContext as IViewModel;
            // Deferred at Input priority so pending Render and Loaded work runs first. If SetMotor
            // already arrived, the view model is loaded here; otherwise SetMotor does it later.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _isComponentReady = true;
                SetViewModelMotor();
            }));
        }

        #endregion

        #region Event process

        private void Wizard_OnOnCancel(object sender, EventArgs e)
        {
            // Falls back to 0 when the DataContext is not a MainPanelViewModel, so the description
            // always carries a hash code.
            var hashCode = (DataContext as MainPanelViewModel)?.HashCode ?? 0;
            // The description identifies the panel by view type, motor and hash code, so the close
            // request can refer to this particular instance.
            ClosePanel(this,new PanelDescription
            {
                ViewType = typeof(MainPanel),
                Motor = _motor,
                HashCode = hashCode
            });
        }

        private void Wizard_OnOnConfirm(object sender, EventArgs e)
        {
            // A confirm raised while the message box call is still running, for example through a
            // nested dispatcher loop, is ignored.
            if (!_confimEnabled)
            {
                return;
            }
            _confimEnabled = false;
            MessageBoxHelper.ShowMessageBox(WarningLevel.Normal, Properties.Resources.DownloadDone, Properties.Resources.InputReference);
            _confimEnabled = true;
        }

        #endregion

        #region IMultiAxisPanel

        public void SetMotor(Motor motor)
        {
            _isMotorReady = true;
            _motor = motor;
            SetViewModelMotor();
        }

        private void SetViewModelMotor()
        {
            // Both flags are needed because the deferred callback and SetMotor can arrive in
            // either order.
            if (_isComponentReady && _isMotorReady)
                _viewModel?.OnLoaded(_motor);
        }

        #endregion
    }
}
