/*
 * Runs a phase-origin search on the current servo from a popup. The servo's motors are listed for
 * selection. The Start command checks that the chosen motor can be servoed on, that the device is
 * not sampling and is not already servo on. It then writes the start command, polls until a done
 * flag appears, writes stop, and shows the combined result of two 16-bit reads in Model.Tip. Stop
 * cancels the shared token and writes zero to the start/stop address; it runs before each search,
 * on a confirmed close, and when a connect event disables the servo. Model.IsBusy and
 * Model.StartEnabled gate re-entry and closing.
 */
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Interfaces;
using NLog;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Advance.DataModels;
using IXDELIA.PriraDex.Infrastructure.ViewModels;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    class PhaseCalibrationViewModel : PopupViewModelBase, IPopupCloseAware
    {
        /// <summary>
        /// Shared by Start and Stop. Start replaces it for each run, and Stop cancels whichever
        /// source is current.
        /// </summary>
        CancellationTokenSource _cts;
        readonly IContainerProvider _containerProvider;
        readonly ILocalizationManager _localizationManager;
        readonly IEventAggregator _eventAggregator;
        IServo _servo;
        Visibility _axisVisibility;
        uint _selectedMotorNumber;
        readonly Logger _logger;

        public PhaseCalibrationViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            // The servo is resolved once, so this popup stays bound to it for its whole life.
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            _logger = containerProvider.Resolve<Logger>();
            _eventAggregator = containerProvider.Resolve<IEventAggregator>();
            AxisVisibility = (_servo.Motors.Count() > 1) ? Visibility.Visible : Visibility.Visible;

            TitleKey = "Advance_PhaseCalibration";
            Title = _localizationManager.GetString("Advance_PhaseCalibration") + "_" + _servo.Name;
            StartCommand = new RelayCommand(Start);
            Model = new PhaseCalibrationModel();
            Motors = new ObservableCollection<IMotor>();
            // Motors are copied in the servo's own order, and SelectedMotorNumber is an index into
            // that same order.
            _servo.Motors.ToList().ForEach(m =>{Motors.Add(m); });

            // This subscription is removed in OnClosing, but only when the close goes ahead.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }
        public PhaseCalibrationModel Model { get; }
        public Prism.Interactivity.InteractionRequest.IInteractionRequest InteractionRequest => _interactionRequest;

        

        public Visibility AxisVisibility
        {
            get { return _axisVisibility; }
            set { SetProperty(ref _axisVisibility, value); }
        }
        public ObservableCollection<IMotor> Motors { get; }
        /// <summary>
        /// Zero-based motor index. GetSelectedAxis uses it, and for D1/ED1 series it also picks
        /// which bit group signals completion.
        /// </summary>
        public uint SelectedMotorNumber
        {
            get { return _selectedMotorNumber; }
            set { SetProperty(ref _selectedMotorNumber, value); }
        }

        InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public ICommand StartCommand { get; }

        public string TitleKey { get; protected set; }

        /// <summary>
        /// When a search is running, the user is asked to confirm. Declining cancels the close and
        /// keeps the subscription. Accepting stops the search before unsubscribing.
        /// </summary>
        public void OnClosing(CancelEventArgs args)
        {
            if (Model.IsBusy)
            {
                var confirmation = new Confirmation
                {
                    Title = Title,
                    Content = _localizationManager.GetString("Advance_PhaseCalibration_ConfirmToClose"),
                };
                _interactionRequest.Raise(confirmation);
                if (!confirmation.Confirmed)
                {
                    args.Cancel = true;
                    return;
                }
                Stop();
            }

            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
        }
        public event EventHandler CloseRequested;


        void OnConnect(ConnectEventArgs args)
        {
            // Enabled changes only for events about this servo, but the check below runs for every
            // event.
            if (args.ConnectedServo.Equals(_servo))
            {
                Enabled = args.Successful;
            }
            // A running search shows as StartEnabled being false. It is stopped if the popup is
            // disabled while the servo reports the SearchPhaseOrigin status.
            if (!Enabled && (_servo.Status == ServoStatus.SearchPhaseOrigin) && !Model.StartEnabled)
            {
                Stop();
            }
        }

        IAxis GetSelectedAxis()
        {
            // A List indexer is used, so an index at or past the motor count throws. For example,
            // with two motors, index 1 gives the second motor's axis.
            return _servo.Motors.ToList()[(int)SelectedMotorNumber].AxisInfo;
        }

        async void Start()
        {
            // StartEnabled is cleared at once, so a second click during the awaits returns here.
            // Every early exit below sets it back to true.
            if (!Model.StartEnabled)
            {
                return;
            }
            Model.StartEnabled = false;

            var selectedAxis = GetSelectedAxis();

            // A single-axis servo is checked as a whole, while a multi-axis servo is checked for
            // the selected axis only.
            if (!_servo.SupportMultiAxies)
            {
                if (!_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    Model.StartEnabled = true;
                    return;
                }
            }
            else
            {
                if (!_servo.MultiAxisProvider.CanAxisServoOn(selectedAxis))
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    Model.StartEnabled = true;
                    return;
                }
            }

            if (_servo.IsSampling)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Advance_DeviceIsSampling")
                });
                Model.StartEnabled = true;
                return;
            }

            bool isServoOn;
            if (_servo.SupportMultiAxies)
            {
                // Bits 11 to 14 of register 0x0F01 are taken, and 3 counts as servo on. For
                // example, 0x1800 >> 11 gives 3, so the search is refused.
                isServoOn = ((await _servo.MultiAxisProvider.ReadAsync(0x0F01,selectedAxis) >> 11) & 0xF) == 3;
            }
            else
            {
                isServoOn = ((await _servo.ReadAsync(0x0F01) >> 11) & 0xF) == 3;
            }
            if (isServoOn)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Advance_DeviceIsServoOn")
                });
                Model.StartEnabled = true;
                return;
            }
            Model.IsBusy = true;

            // This Stop is not awaited. It cancels any earlier run's token and writes zero to the
            // start/stop address before the new token exists.
            Stop();

            var address = _servo.ServoConfig.OldServoCommands.SearchPhaseOrigin_StartOrStopCommand.Address;
            var isDataAvailableCommand =  _servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address ;

            var readCommandLow16Bit = _servo.ServoConfig.OldServoCommands.SearchPhaseOrigin_ReadPhaseOriginCommand.Address;
            var readCommandHigh16Bit = _servo.ServoConfig.OldServoCommands.SearchPhaseOrigin_ReadPhaseOriginCommand2.Address;


            // The token is created after Stop, so that Stop's Cancel cannot reach this run.
            _cts = new CancellationTokenSource();
            try
            {
                Predicate<int> doneValue;
                // The predicate chooses which two bits of each polled value mean done, and the
                // value 2 ends the wait. For D1/ED1, motor n owns bits n*4+1 and n*4, so motor 1
                // uses bits 5 and 4. Other series always use bits 1 and 0.
                switch (_servo.ServoNumber.Series.Value)
                {
                    case ServoSeries.ED1:
                    case ServoSeries.D1:
                        doneValue = (value => 
                        {
                           // The lambda reads the field each time it is called, so changing the
                           // selection during a run changes which bits are tested.
                           return IXDELIA.PriraDex.Models.Methods.GetTwoBinaryBits(value, 1 + (int)_selectedMotorNumber * 4, (int)_selectedMotorNumber * 4) == 2;
                        });
                        break;
                    default:
                        doneValue = value => IXDELIA.PriraDex.Models.Methods.GetTwoBinaryBits(value, 1, 0) == 2;
                        break;
                }

                if (!_servo.SupportMultiAxies)
                {
                    // The arguments are the start pair (address, 1), the data-available address,
                    // the done predicate, the stop pair (address, 0), the motor number and the
                    // token.
                    await _servo.StartCheckStopReturnAsync(_servo, Tuple.Create(address, 1), isDataAvailableCommand, doneValue, Tuple.Create(address, 0), _selectedMotorNumber, _cts.Token);
                }
                else
                {
                    await _servo.MultiAxisProvider.StartCheckStopReturnAsync(_servo, Tuple.Create(address, 1), isDataAvailableCommand, doneValue, Tuple.Create(address, 0), selectedAxis, _cts.Token);
                }
                var resultLow16Bit = _servo.SupportMultiAxies
                                  ? await _servo.MultiAxisProvider.ReadAsync(readCommandLow16Bit, selectedAxis)
                                : await _servo.ReadAsync(readCommandLow16Bit);

                var resultHigh16Bit= _servo.SupportMultiAxies
                                  ? await _servo.MultiAxisProvider.ReadAsync(readCommandHigh16Bit, selectedAxis)
                                : await _servo.ReadAsync(readCommandHigh16Bit);
                // Each read is cast to ushort, which keeps only its low 16 bits before the high
                // and low words are combined.
                var result = IXDELIA.PriraDex.Models.Methods.CombineTwo16Bits((ushort)resultHigh16Bit,(ushort)resultLow16Bit);
                Model.Tip = string.Format(_localizationManager.GetString("Advance_PhaseCalibration_SearchDone"), result);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Only failures other than cancellation are logged, shown and written to Tip. A
                // cancelled search leaves Tip as it was.
                Model.IsBusy = false;
                _logger.Error(e, "Failed to search phase origin.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Advance_PhaseCalibration_SearchErrorTip")
                });
                Model.Tip = _localizationManager.GetString("Advance_PhaseCalibration_SearchErrorTip");
            }
            finally
            {
                // This runs after success, cancellation or failure alike, so the busy state is
                // cleared and Start is enabled again.
                Model.IsBusy = false;
                Model.StartEnabled = true;
            }
        }
        /// <summary>
        /// Exceptions are swallowed, so a failed stop write gives no feedback. On multi-axis servos
        /// the stop goes to the axis that is selected now, not necessarily the axis the search
        /// started on.
        /// </summary>
        async void Stop()
        {
            try
            {
                _cts?.Cancel();
                if (!_servo.SupportMultiAxies)
                { 
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.SearchPhaseOrigin_StartOrStopCommand.Address, 0);
                }
                else
                {
                    var selectedAxis = GetSelectedAxis();
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.SearchPhaseOrigin_StartOrStopCommand.Address, 0, selectedAxis);
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
