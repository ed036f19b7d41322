/*
 * Backs the Tuning_Tuningless popup for the servo returned by ServoProvider. It reads and writes
 * the auto vibration suppression flag at address 0x1411. Once advance mode is switched on, it
 * loads parameters 136 to 140 and writes them back on Confirm. Every device access branches on
 * SupportMultiAxies: it goes either to the servo directly or through MultiAxisProvider with an
 * axis picked by GetCurAxis. AdvanceModeChecked must become true before Confirm, because that is
 * what fills Pn136 to Pn140 and records the axis they came from. Failures are logged and shown as
 * InteractionRequest notifications, and OnClosing removes the ConnectEvent subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Mutex;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Tune.ViewModels
{
    public class TuninglessViewModel : PopupViewModelBase, IPopupCloseRequest, IPopupCloseAware
    {
        /// <summary>
        /// Set once in the constructor; every read, write and upload in this view model targets
        /// this servo.
        /// </summary>
        private IServo _servo = null;
        private bool _onAutoSuppressionVibrationStatus;
        private bool _advanceModeChecked;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards OnLoadedCommand_OnExecute so the device flag is read only on the first load, even
        /// if the view raises the loaded command again.
        /// </summary>
        private bool _loaded;
        private readonly IContainerProvider _containerProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationManager _localizationManager;
        private Parameter _pn136;
        private Parameter _pn137;
        private Parameter _pn138;
        private Parameter _pn139;
        private Parameter _pn140;
        /// <summary>
        /// Error notifications from Confirm and InitialParameters are raised through this request,
        /// which the view reaches via the InteractionRequest property.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private int _selectedMotor;
        private bool _supportMultiAxies;
        /// <summary>
        /// Axis that Pn136 to Pn140 were looked up for, set by InitialParameters; Confirm prefers
        /// it over the current selection so values go back to the axis they came from.
        /// </summary>
        private IAxis _parametersAxis;
        public IList<string> Motors { get; } = new List<string>();

        public TuninglessViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _eventAggregator = containerProvider.Resolve<IEventAggregator>();
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();

            // The servo is taken from ServoProvider at construction, so a popup keeps working on
            // the same servo even if the current servo changes later.
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            TitleKey = "Tuning_Tuningless";
            // The title joins the localized text and the servo name with an underscore, e.g. a
            // localized "Tuningless" and a servo named "S1" give "Tuningless_S1".
            Title = $"{_localizationManager.GetString(TitleKey)}_{_servo.Name}";

            ConfirmCommand = new DelegateCommand(Confirm);
            NavigateToValidateAdvanceCommand = new DelegateCommand(NavigateToValidateAdvance);
            OnLoadedCommand = new DelegateCommand(OnLoadedCommand_OnExecute);

            // Unsubscribed in OnClosing; without that, the aggregator would keep calling OnConnect
            // on a closed popup.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            //判断是否支持多轴
            _supportMultiAxies = _servo.SupportMultiAxies;
            // The motor list holds at most one entry, the current axis.
            CurAxis = GetCurAxis();
            if (CurAxis != null)
                Motors.Add(CurAxis.Name);
        }

        public string TitleKey { get; protected set; }

        public ICommand ConfirmCommand { get; }
        public ICommand NavigateToValidateAdvanceCommand { get; }
        public ICommand OnLoadedCommand { get; }

        /// <summary>
        /// Raised when the viewmodel  requests a popup to close.
        /// </summary>
        public event EventHandler CloseRequested;

        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public Parameter Pn136
        {
            get => _pn136;
            set => SetProperty(ref _pn136, value);
        }

        public Parameter Pn137
        {
            get => _pn137;
            set => SetProperty(ref _pn137, value);
        }

        public Parameter Pn138
        {
            get => _pn138;
            set => SetProperty(ref _pn138, value);
        }

        public Parameter Pn139
        {
            get => _pn139;
            set => SetProperty(ref _pn139, value);
        }

        public Parameter Pn140
        {
            get => _pn140;
            set => SetProperty(ref _pn140, value);
        }

        public bool OnAutoSuppressionVibrationStatus
        {
            get => _onAutoSuppressionVibrationStatus;
            set
            {
                // SetProperty returns false when the value is unchanged, so the device is written
                // only on a real change, not on every binding update.
                if (SetProperty(ref _onAutoSuppressionVibrationStatus, value))
                {
                    WriteAutoRes();
                }
            }
        }

        public bool AdvanceModeChecked
        {
            get => _advanceModeChecked;
            set
            {
                // A guest triggers an authorization request, and authority is read again
                // afterwards; the change is accepted only if it is no longer Guest at that second
                // check, otherwise the property keeps its old value.
                if (_servo.CurrentAuthority == Authority.Guest)
                {
                    _eventAggregator.GetEvent<RequestAuthorizeEvent>().Publish();
                }

                if (_servo.CurrentAuthority == Authority.Guest)
                    return;

                SetProperty(ref _advanceModeChecked, value);

                // The SetProperty result is not checked, so every assignment of true reloads the
                // parameters from the device, even when the box was already checked.
                if (value)
                {
                    InitialParameters();
                }
            }
        }

        public int SelectedMotor
        {
            get => _selectedMotor;
            set => SetProperty(ref _selectedMotor, value);
        }

        public bool SupportMultiAxies
        {
            get => _supportMultiAxies;
            set => SetProperty(ref _supportMultiAxies, value);
        }

        public IAxis CurAxis { get; set; }

        /// <summary>
        /// With more than one motor, uses the first one marked Selected; with exactly one, uses it.
        /// With no selected motor, no motors or no servo, CurAxis is left as it was, and that value
        /// is returned.
        /// </summary>
        private IAxis GetCurAxis()
        {
            if (_servo != null && _servo.Motors.Count() > 1)
            {
                var motor = _servo.Motors?.FirstOrDefault(s => s.Selected == true);
                if (motor != null)
                {
                    CurAxis = motor.AxisInfo;
                }
            }
            else if (_servo != null && _servo.Motors.Count() == 1)
            {
                CurAxis = _servo.Motors?.First().AxisInfo;
            }

            return CurAxis;
        }

        private void OnConnect(ConnectEventArgs args)
        {
            // ConnectEvent is published for any servo, so only events for this popup's servo
            // change Enabled.
            if (args.ConnectedServo.Equals(_servo))
            {
                Enabled = args.Successful;
            }
        }

        private void NavigateToValidateAdvance()
        {
        }

        /// <summary>
        /// 确认调整上选定参数
        /// </summary>
        private async void Confirm()
        {
            try
            {
                // Users with any other authority get no write and no message; the method simply
                // ends.
                if(_servo.CurrentAuthority == Authority.Operator || _servo.CurrentAuthority == Authority.Technician)
                {
                    try
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            if (Pn136.Value != null)
                            {
                                // Each parameter is sent as two writes, GetLow16Bit to Address and
                                // GetHigh16Bit to Address + 1. A parameter whose Value is null is
                                // skipped. If InitialParameters never ran, Pn136 itself is null,
                                // and the resulting exception leads to the DownloadFailed
                                // notification.
                                await _servo.WriteAsync((uint)Pn136.Address, (int)Pn136.Value.Value.GetLow16Bit());
                                await _servo.WriteAsync((uint)(Pn136.Address + 1), (int)Pn136.Value.Value.GetHigh16Bit());
                            }

                            if (Pn137.Value != null)
                            {
                                await _servo.WriteAsync((uint)Pn137.Address, (int)Pn137.Value.Value.GetLow16Bit());
                                await _servo.WriteAsync((uint)(Pn137.Address + 1), (int)Pn137.Value.Value.GetHigh16Bit());
                            }

                            if (Pn138.Value != null)
                            {
                                await _servo.WriteAsync((uint)Pn138.Address, (int)Pn138.Value.Value.GetLow16Bit());
                                await _servo.WriteAsync((uint)(Pn138.Address + 1), (int)Pn138.Value.Value.GetHigh16Bit());
                            }

                            if (Pn139.Value != null)
                            {
                                await _servo.WriteAsync((uint)Pn139.Address, (int)Pn139.Value.Value.GetLow16Bit());
                                await _servo.WriteAsync((uint)(Pn139.Address + 1), (int)Pn139.Value.Value.GetHigh16Bit());
                            }

                            if (Pn140.Value != null)
                            {
                                await _servo.WriteAsync((uint)Pn140.Address, (int)Pn140.Value.Value.GetLow16Bit());
                                await _servo.WriteAsync((uint)(Pn140.Address + 1), (int)Pn140.Value.Value.GetHigh16Bit());
                            }
                        }
                        else //多轴
                        {
                            // The writes go to the axis the parameters were loaded from.
                            CurAxis = _parametersAxis ?? GetCurAxis();
                            // Same two-write layout as the single-axis branch, sent through
                            // MultiAxisProvider to the recorded axis. Writes awaited before a
                            // failure are not undone here.
                            if (Pn136.Value != null)
                            {
                                await _servo.MultiAxisProvider.WriteAsync((uint)Pn136.Address, (int)Pn136.Value.Value.GetLow16Bit(), CurAxis);
                                await _servo.MultiAxisProvider.WriteAsync((uint)(Pn136.Address + 1), (int)Pn136.Value.Value.GetHigh16Bit(), CurAxis);
                            }

                            if (Pn137.Value != null)
                            {
                                await _servo.MultiAxisProvider.WriteAsync((uint)Pn137.Address, (int)Pn137.Value.Value.GetLow16Bit(), CurAxis);
                                await _servo.MultiAxisProvider.WriteAsync((uint)(Pn137.Address + 1), (int)Pn137.Value.Value.GetHigh16Bit(), CurAxis);
                            }

                            if (Pn138.Value != null)
                            {
                                await _servo.MultiAxisProvider.WriteAsync((uint)Pn138.Address, (int)Pn138.Value.Value.GetLow16Bit(), CurAxis);
                                await _servo.MultiAxisProvider.WriteAsync((uint)(Pn138.Address + 1), (int)Pn138.Value.Value.GetHigh16Bit(), CurAxis);
                            }

                            if (Pn139.Value != null)
                            {
                                await _servo.MultiAxisProvider.WriteAsync((uint)Pn139.Address, (int)Pn139.Value.Value.GetLow16Bit(), CurAxis);
                                await _servo.MultiAxisProvider.WriteAsync((uint)(Pn139.Address + 1), (int)Pn139.Value.Value.GetHigh16Bit(), CurAxis);
                            }

                            if (Pn140.Value != null)
                            {
                                await _servo.MultiAxisProvider.WriteAsync((uint)Pn140.Address, (int)Pn140.Value.Value.GetLow16Bit(), CurAxis);
                                await _servo.MultiAxisProvider.WriteAsync((uint)(Pn140.Address + 1), (int)Pn140.Value.Value.GetHigh16Bit(), CurAxis);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Write Pn136、Pn137、Pn138、Pn139、Pn140 failed.");
                        // Rethrown so the outer catch shows the DownloadFailed notification after
                        // the failure has been logged here.
                        throw e;
                    }
                }
            }
            catch
            {
                // Catches any failure from the write sequence above; because the method is async
                // void, an escaping exception would otherwise reach no caller.
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DownloadFailed")
                });
            }
        }

        /// <summary>
        /// 振动抑制功能状态
        /// </summary>
        private async void WriteAutoRes()
        {
            // The flag is stored on the device as 1 for on and 0 for off;
            // GetAutoSuppressionVibrationStatus reads it back from the same address.
            var value = OnAutoSuppressionVibrationStatus ? 1 : 0;
            try
            {
                if(!_servo.SupportMultiAxies)
                    await _servo.WriteAsync(0x1411u, value);
                else
                {
                    // The axis is looked up again on every write, so it follows the motor selected
                    // at that moment rather than _parametersAxis.
                    CurAxis = GetCurAxis();
                    await _servo.MultiAxisProvider.WriteAsync(0x1411u, value, CurAxis);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Write {value} to 0x1411 failed.");
            }
        }

        /// <summary>
        /// read 振动抑制功能状态
        /// </summary>
        private async Task<bool> GetAutoSuppressionVibrationStatus()
        {
            int value;
            if (!_servo.SupportMultiAxies)
                value = await _servo.ReadAsync(0x1411u);
            else
            {
                CurAxis = GetCurAxis();
                value = await _servo.MultiAxisProvider.ReadAsync(0x1411u, CurAxis);
            }
            // Only exactly 1 counts as on; a read of 0, or of any other value such as 2, gives
            // false.
            return value == 1;
        }

        private async void InitialParameters()
        {
            try
            {
                CurAxis = GetCurAxis();
                // In multi-axis mode the parameter list is first filtered to CurAxis.AxisNumber
                // and then searched by PrimaryNo. First throws InvalidOperationException when no
                // entry matches, which ends in the DatabaseError message. A null CurAxis here goes
                // to the general catch instead.
                Pn136 = _servo.SupportMultiAxies == true ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 136) : _servo.Parameters.First(p => p.PrimaryNo == 136);
                Pn137 = _servo.SupportMultiAxies == true ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 137) : _servo.Parameters.First(p => p.PrimaryNo == 137);
                Pn138 = _servo.SupportMultiAxies == true ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 138) : _servo.Parameters.First(p => p.PrimaryNo == 138);
                Pn139 = _servo.SupportMultiAxies == true ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 139) : _servo.Parameters.First(p => p.PrimaryNo == 139);
                Pn140 = _servo.SupportMultiAxies == true ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 140) : _servo.Parameters.First(p => p.PrimaryNo == 140);
                // Recorded only after all five lookups succeed and before any upload, so Confirm
                // uses this axis even if an upload below fails.
                _parametersAxis = CurAxis;

                // Each parameter's Value is replaced with what Upload returns from the device. The
                // uploads run one after another, so a failure leaves the later parameters with
                // their previous values.
                var pn136 = _servo.SupportMultiAxies == true ? await _servo.MultiAxisProvider.Upload(Pn136, CurAxis) : await _servo.Upload(Pn136);
                Pn136.Value = pn136;
                var pn137 = _servo.SupportMultiAxies == true ? await _servo.MultiAxisProvider.Upload(Pn137, CurAxis) : await _servo.Upload(Pn137);
                Pn137.Value = pn137;
                var pn138 = _servo.SupportMultiAxies == true ? await _servo.MultiAxisProvider.Upload(Pn138, CurAxis) : await _servo.Upload(Pn138);
                Pn138.Value = pn138;
                var pn139 = _servo.SupportMultiAxies == true ? await _servo.MultiAxisProvider.Upload(Pn139, CurAxis) : await _servo.Upload(Pn139);
                Pn139.Value = pn139;
                var pn140 = _servo.SupportMultiAxies == true ? await _servo.MultiAxisProvider.Upload(Pn140, CurAxis) : await _servo.Upload(Pn140);
                Pn140.Value = pn140;
            }
            catch (InvalidOperationException e)
            {
                // Any InvalidOperationException lands here, whether it comes from a failed First
                // lookup or from an upload.
                _logger.Error(e, "Database error.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DatabaseError")
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, "Initialize Pn136、Pn137、Pn138、Pn139、Pn140 failed.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("InitializeParametersFailed")
                });
            }
        }

        private async void OnLoadedCommand_OnExecute()
        {
            // Set before the await, so a second load raised while the read is still pending also
            // returns here.
            if (_loaded)
                return;
            _loaded = true;

            try
            {
                // A read of 1 changes the property from false to true, which makes the setter
                // write 1 back through WriteAutoRes. A read of 0 leaves it unchanged with no
                // write. If the read fails, the flag stays false and nothing is reported.
                OnAutoSuppressionVibrationStatus = await GetAutoSuppressionVibrationStatus();
            }
            catch
            {
            }
        }

        public void OnClosing(CancelEventArgs args)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            // Uses the same key as TitleKey when calling MutexContainer.Close for this popup.
            MutexContainer.Close("Tuning_Tuningless");
        }
    }
}
