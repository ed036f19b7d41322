/*
 * Hosts the page that zeroes a servo's velocity and torque reference offsets, either by running
 * the drive's automatic adjustment or by writing a value the user typed. Each of the four command
 * handlers first passes through JudgeIfCanAdjust, which refuses while the servo is sampling or
 * servo-on and also acts as a one-at-a-time gate through _adjustEnable; the handler must set that
 * flag back to true when it ends. The automatic paths hand start, check and stop register writes
 * to StartCheckStopReturnAsync, then read the resulting offset back into Model. Connection events
 * keep _servo and Enabled current until the view closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using IXDELIA.PriraDex.Advance.DataModels;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Localization;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using DelegateCommand = Prism.Commands.DelegateCommand;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    /// <summary>
    /// Offset adjustment ViewModel.
    /// </summary>
    class OffsetAdjustmentViewModel : DocumentViewModel, INavigationAware
    {
        /// <summary>
        /// Resolved once in the constructor and replaced only by OnConnect with an equal servo, so
        /// every register access on this page targets the same device.
        /// </summary>
        private IServo _servo;
        private readonly InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// Gate shared by all four adjust commands: JudgeIfCanAdjust clears it when it lets a run
        /// start, and whichever handler started the run sets it back, so a second click while a run
        /// is active returns false at once.
        /// </summary>
        private bool _adjustEnable = true;
        /// <summary>
        /// Set per automatic torque run; cancelled by the next torque run and by Dispose, which
        /// makes the awaited call end in TaskCanceledException.
        /// </summary>
        private CancellationTokenSource _autoAdjustTorqueReferenceOffsetCts;
        private CancellationTokenSource _autoAdjustVelocityReferenceOffsetCts;

        /// <summary>
        /// View model initialization.
        /// </summary>
        /// <param name="containerProvider">Ioc container.</param>
        public OffsetAdjustmentViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is taken once at construction; IsNavigationTarget compares against it to
            // decide whether this instance still belongs to the current device.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            TitleKey = "Advance_OffsetAdjustment";
            AutoAdjustTorqueCommand = new RelayCommand(AutoAdjustTorqueReferenceOffset);
            AutoAdjustVelocityCommand = new RelayCommand(AutoAdjustVelocityReferenceOffset);
            ManualAdjustTorqueCommand = new RelayCommand(ManualAdjustTorqueReferenceOffset);
            ManualAdjustVelocityCommand = new RelayCommand(ManualAdjustVelocityReferenceOffset);
            OnLoadedCommand = new RelayCommand(OnLoadedCommand_OnExecute);

            // The model starts empty; OnLoadedCommand_OnExecute fills both offsets from the device
            // on first load.
            Model = new OffsetAdjustmentModel();
            // SubscribeEvent.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        /// <summary>
        /// Start auto adjust torque reference offset command.
        /// </summary>
        public ICommand AutoAdjustTorqueCommand { get; }

        /// <summary>
        /// Start auto adjust velocity reference offset command.
        /// </summary>
        public ICommand AutoAdjustVelocityCommand { get; }

        /// <summary>
        /// Manual adjust torque reference offset command.
        /// </summary>
        public ICommand ManualAdjustTorqueCommand { get; }

        /// <summary>
        /// Manual adjust velocity reference offset command.
        /// </summary>
        public ICommand ManualAdjustVelocityCommand { get; }

        /// <summary>
        /// Command when control is loaded.
        /// </summary>
        public ICommand OnLoadedCommand { get; }

        /// <summary>
        /// Model.
        /// </summary>
        public OffsetAdjustmentModel Model { get; }

        /// <summary>
        /// Interaction request.
        /// </summary>
        public IInteractionRequest InteractionRequest => _interactionRequest;

        /// <summary>
        /// Closing view.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            // Undoes the ConnectEvent subscription made in the constructor so a closed view stops
            // reacting to connections; it returns true unconditionally.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }

        /// <summary>
        /// Clear resources.
        /// </summary>
        public void Dispose()
        {
            // Cancelling both sources ends any automatic run still awaiting the device; the run's
            // catch for TaskCanceledException swallows this quietly.
            StopAutoAdjustVelocityReferenceOffset();
            StopAutoAdjustTorqueReferenceOffset();
        }

        /// <summary>
        /// Handle the event when connection status changed.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            // Only events for the servo this page was opened for are handled; events for other
            // servos are ignored.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                // A failed connection disables the view, and a later successful one for the same
                // servo enables it again.
                Enabled = args.Successful;
            }
        }
        /// <summary>
        /// Judge the device states to determine whether the device is allowed to adjust its velocity and torque reference Zero Offset.<br/>
        /// The device states include sampling state and servo state. <br/>
        /// </summary>
        private async Task<bool> JudgeIfCanAdjust()
        {
            // A false flag means another adjustment is still running, so this returns without
            // raising any message.
            if (!_adjustEnable) return false;
            _adjustEnable = false;

            // Sampling is checked before any register read, and the gate is reopened on each early
            // return so the user can try again later.
            if (_servo.IsSampling)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Advance_DeviceIsSampling")
                });
                _adjustEnable = true;
                return false;
            }

            bool servoOn;
            try
            {
                // Reads the register at 3841, shifts right 11 bits and keeps four bits; for
                // example a read of 6144 (0x1800) gives 6144 >> 11 = 3, and 3 & 15 = 3, which
                // counts as servo-on and blocks the adjustment.
                servoOn = (await _servo.ReadAsync(3841u) >> 11 & 15) == 3;
            }
            catch (Exception e)
            {
                // A failed status read is logged without a dialog, and the adjustment does not
                // start.
                _logger.Error(e, "Failed to read device status before adjusting reference offset.");
                _adjustEnable = true;
                return false;
            }
            if (servoOn)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Advance_DeviceIsServoOn")
                });
                _adjustEnable = true;
                return false;
            }

            // On success the gate stays closed; the calling handler is responsible for reopening
            // it.
            return true;
        }

        /// <summary>
        /// Automatically adjust torque reference offset and displays on view.
        /// </summary>
        private async void AutoAdjustTorqueReferenceOffset()
        {
            // IsBusy is set only after the state checks pass, so a refused request leaves the busy
            // indicator untouched.
            if (!await JudgeIfCanAdjust()) return;
            Model.IsBusy = true;
            // Cancels any earlier torque run before a new token source is created for this run.
            StopAutoAdjustTorqueReferenceOffset();

            var commandAddress =
                _servo.ServoConfig.OldServoCommands
                    .ReferenceOffsetAdjustment_StartOrStopTorqueReferenceOffsetAdjustmentCommand
                    .Address;
            var readAddress = _servo.ServoConfig.OldServoCommands
                .ReferenceOffsetAdjustment_CheckIfDataAvailableCommand.Address;
            // Completion test handed to the polling call: it holds when Methods.GetNumberBit
            // returns 0 for arguments (6, 2) and 1 for (7, 2) on the value read from readAddress.
            Predicate<int> judgeFunc = (value) => (Methods.GetNumberBit((uint)value, 6, 2) == 0u && (Methods.GetNumberBit((uint)value, 7, 2) == 1u));
            var readCommand = _servo.ServoConfig.OldServoCommands
                .ReferenceOffsetAdjustment_ReadTorqueReferenceOffsetCommand.Address;
            _autoAdjustTorqueReferenceOffsetCts = new CancellationTokenSource();
            try
            {
                // Given a start pair writing 1 to commandAddress, readAddress with judgeFunc as
                // the check, a stop pair writing 0 to the same address, 0u, and the token;
                // ConfigureAwait(true) keeps the Model updates that follow on the captured
                // context.
                await _servo.StartCheckStopReturnAsync(_servo, Tuple.Create(commandAddress, 1), readAddress, judgeFunc,
                    Tuple.Create(commandAddress, 0), 0u, _autoAdjustTorqueReferenceOffsetCts.Token).ConfigureAwait(true);
                // The raw register value is cast to short, so a read of 65535 is shown as -1, and
                // the tip text is formatted with that signed value.
                Model.TorqueReferenceZeroOffset = (short)await _servo.ReadAsync(readCommand).ConfigureAwait(true);
                Model.TorqueReferenceOffsetAdjustmentTip =
                    string.Format(
                        _localizationManager.GetString("Advance_OffsetAdjustment_TorqueReferenceOffsetAdjustmentDone"),
                        Model.TorqueReferenceZeroOffset);
            }
            catch(TaskCanceledException) { }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to auto adjust torque reference offset.");
                // Any failure other than cancellation leaves the previous offset in Model and
                // shows the error tip.
                Model.TorqueReferenceOffsetAdjustmentTip = _localizationManager.GetString("Advance_OffsetAdjustment_AdjustErrorTip");
            }
            finally
            {
                Model.IsBusy = false;
            }

            // Reached after success, cancellation or error alike, so the gate always reopens once
            // an automatic run has started.
            _adjustEnable = true;
        }

        /// <summary>
        /// Automatically adjust velocity reference offset and displays on view.
        /// </summary>
        private async void AutoAdjustVelocityReferenceOffset()
        {
            if (!await JudgeIfCanAdjust()) return;
            Model.IsBusy = true;
            StopAutoAdjustVelocityReferenceOffset();

            uint commandAddress = _servo.ServoConfig.OldServoCommands
                .ReferenceOffsetAdjustment_StartOrStopVelocityReferenceOffsetAdjustmentCommand.Address;
            var readAddress = _servo.ServoConfig.OldServoCommands
                .ReferenceOffsetAdjustment_CheckIfDataAvailableCommand.Address;
            // Same as the torque test but uses GetNumberBit arguments (4, 2) and (5, 2) on the
            // value read from the shared check address.
            Predicate<int> judgeFunc = (value) => (Methods.GetNumberBit((uint)value, 4, 2) == 0u && (Methods.GetNumberBit((uint)value, 5, 2) == 1u));
            var readCommand = _servo.ServoConfig.OldServoCommands
                .ReferenceOffsetAdjustment_ReadVelocityReferenceOffsetCommand.Address;

            _autoAdjustVelocityReferenceOffsetCts = new CancellationTokenSource();
            try
            {
                await _servo.StartCheckStopReturnAsync(_servo, Tuple.Create(commandAddress, 1), readAddress, judgeFunc,
                    Tuple.Create(commandAddress, 0), 0u, _autoAdjustVelocityReferenceOffsetCts.Token).ConfigureAwait(true);
                // Reads back the result as a signed 16-bit value, as on the torque path.
                Model.VelocityReferenceZeroOffset = (short)await _servo.ReadAsync(readCommand).ConfigureAwait(true);
                Model.VelocityReferenceOffsetAdjustmentTip =
                    string.Format(_localizationManager.GetString("Advance_OffsetAdjustment_VelocityReferenceOffsetAdjustmentDone"),
                        Model.VelocityReferenceZeroOffset);
            }
            catch(TaskCanceledException) { }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to auto adjust velocity reference offset.");
                Model.VelocityReferenceOffsetAdjustmentTip = _localizationManager.GetString("Advance_OffsetAdjustment_AdjustErrorTip");
            }
            finally
            {
                Model.IsBusy = false;
            }

            // Reopens the gate for every outcome, including a cancelled run.
            _adjustEnable = true;
        }

        /// <summary>
        /// Manually adjusts the torque reference offset and displays on the view.
        /// </summary>
        private async void ManualAdjustTorqueReferenceOffset()
        {
            if (!await JudgeIfCanAdjust()) return;
            try
            {
                // Writes the value currently bound in Model to the same address that the loader
                // and the automatic path read the torque offset from; unlike the automatic path,
                // this does not set IsBusy.
                await _servo.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.ReferenceOffsetAdjustment_ReadTorqueReferenceOffsetCommand
                        .Address, Model.TorqueReferenceZeroOffset).ConfigureAwait(true);
                Model.TorqueReferenceOffsetAdjustmentTip =
                    string.Format(
                        _localizationManager.GetString("Advance_OffsetAdjustment_TorqueReferenceOffsetAdjustmentDone"),
                        Model.TorqueReferenceZeroOffset);
            }
            catch (Exception e)
            {
                // On failure the Model value stays as the user typed it, and only the tip shows
                // that the write did not take effect.
                Model.TorqueReferenceOffsetAdjustmentTip =
                    _localizationManager.GetString("Advance_OffsetAdjustment_AdjustFailed");
                _logger.Error(e, "Failed to manual adjust torque reference offset.");
            }

            // The gate is reopened whether the write succeeded or failed.
            _adjustEnable = true;
        }

        /// <summary>
        /// Manually adjusts the velocity reference offset and displays on the view.
        /// </summary>
        private async void ManualAdjustVelocityReferenceOffset()
        {
            if (!await JudgeIfCanAdjust()) return;
            try
            {
                // Writes the user's velocity offset to the address that the loader reads back
                // from.
                await _servo.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.ReferenceOffsetAdjustment_ReadVelocityReferenceOffsetCommand
                        .Address, Model.VelocityReferenceZeroOffset).ConfigureAwait(true);
                Model.VelocityReferenceOffsetAdjustmentTip =
                    string.Format(_localizationManager.GetString("Advance_OffsetAdjustment_VelocityReferenceOffsetAdjustmentDone"),
                        Model.VelocityReferenceZeroOffset);
            }
            catch (Exception e)
            {
                Model.VelocityReferenceOffsetAdjustmentTip =
                    _localizationManager.GetString("Advance_OffsetAdjustment_AdjustFailed");
                // The log entry includes the value that was being written.
                _logger.Error(e, "Failed to manual adjust velocity reference offset to {0}", Model.VelocityReferenceZeroOffset);
            }

            _adjustEnable = true;
        }

        /// <summary>
        /// StopAutoAdjustTorqueReferenceOffset.
        /// </summary>
        private void StopAutoAdjustTorqueReferenceOffset()
        {
            // The null-conditional allows this call before any torque run has created a token
            // source.
            _autoAdjustTorqueReferenceOffsetCts?.Cancel();
        }

        /// <summary>
        /// StopAutoAdjustVelocityReferenceOffset.
        /// </summary>
        private void StopAutoAdjustVelocityReferenceOffset()
        {
            _autoAdjustVelocityReferenceOffsetCts?.Cancel();
        }

        /// <summary>
        /// Initially read velocity and torque reference zero offsets.
        /// </summary>
        private async void OnLoadedCommand_OnExecute()
        {
            // _loaded limits the initial read to the first load of this instance, so later loads
            // keep any values the user has edited.
            if(_loaded) return;
            _loaded = true;
            try
            {
                // Velocity is read before torque; if the first read fails, the torque read is
                // skipped too, because both are inside one try.
                Model.VelocityReferenceZeroOffset = (short)await _servo
                    .ReadAsync(_servo.ServoConfig.OldServoCommands.ReferenceOffsetAdjustment_ReadVelocityReferenceOffsetCommand.Address)
                    .ConfigureAwait(true);
                Model.TorqueReferenceZeroOffset = (short)await _servo
                    .ReadAsync(_servo.ServoConfig.OldServoCommands.ReferenceOffsetAdjustment_ReadTorqueReferenceOffsetCommand.Address)
                    .ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // A failed read leaves the model's default offsets in place and shows nothing to
                // the user.
                _logger.Error(e, "Cannot read velocity and torque reference zero offset on render.");
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance when the current servo equals the one captured at
            // construction, or when no current servo exists (null falls back to true); otherwise a
            // new view is created for the other device.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
