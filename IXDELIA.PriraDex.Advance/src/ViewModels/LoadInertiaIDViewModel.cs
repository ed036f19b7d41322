/*
 * Runs a load inertia identification dialog for the servo that is current when the dialog is
 * built. The user picks a motor, switches the servo on or off, and starts a run. The run is polled
 * until a status bit sets, then the result is read into Pn106 and Save is enabled. Each device
 * step branches on SupportMultiAxies: the single-axis path reads and writes on the servo, and the
 * multi-axis path does the same through MultiAxisProvider for the selected motor's axis. Shared
 * state includes the ServoOn, ServoRun and Finished flags, _runStopCts, which stops a running
 * poll, and parameter change handlers that write edits back to the device. These handlers are
 * detached before each reload and again when the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;


using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using NLog;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public class LoadInertiaIDViewModel : PopupViewModelBase,IPopupCloseRequest, IPopupCloseAware, INeedServoON
    {
        #region Model
        private IServo _servo;

        private readonly IContainerProvider _containerProvider;
        private readonly ILocalizationManager _localizationManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly Logger _logger;
        private bool _loaded;
        #endregion

        #region Private members

        /// <summary>
        /// Replaced each time a run starts. Every RunStop call and OnClosing cancel the previous
        /// one, so an older WaitFinish loop returns at its next check instead of overwriting Pn106
        /// or Finished.
        /// </summary>
        CancellationTokenSource _runStopCts;

        /// <summary>
        /// OnConnect sets this and _isOnConnected to true together when Enabled turns on, and
        /// clears both when it turns off. ServoOnOff uses them so the first switch-on after each
        /// connection writes 3 before 1 and 2, then clears this flag.
        /// </summary>
        private bool _canSOffBeforeSOn;
        private bool _isOnConnected;

        private int _selectedMotor;

        #endregion

        #region Commands

        /// <summary>
        /// Registered with the container's OnDisconnectingCompositeCommand in the constructor and
        /// unregistered in UnSubscribeEvent. StopAsync ignores any argument that is a different
        /// servo.
        /// </summary>
        private ICommand StopCommand { get; }
        public string TitleKey { get; protected set; }

        /// <summary>
        ///  电机选择
        /// </summary>
        public IList<String> Motors { get; } = new List<string>();

        /// <summary>
        /// An index into _servo.Motors in enumeration order, read by GetSelectedAxis. Setting it
        /// clears ServoOn and starts SelectedToggleOnOff, which is async void, so the setter
        /// returns before the device writes finish.
        /// </summary>
        public int SelectedMotor
        {
            set
            {
                SetProperty(ref _selectedMotor, value);

                ServoOn = false;
                SelectedToggleOnOff();
            }

            get { return _selectedMotor; }
        }

        /// <summary>
        /// Writes 3 to 4140 on the axis of every motor, one after another, then reruns the load
        /// routine. That routine reads state and parameters for the axis now selected.
        /// </summary>
        private async void SelectedToggleOnOff()
        {
            foreach (var servoMotor in _servo.Motors)
            {
                await _servo.MultiAxisProvider.WriteAsync(4140u, 3, servoMotor.AxisInfo);
            }

            OnLoadedCommand_OnExecute();
        }

        public DelegateCommand<bool?> ServoOnOffCommand { get; }

        public DelegateCommand<bool?> RunStopCommand { get; }

        public DelegateCommand SaveCommand { get; }

        public ICommand OnLoadedCommand { get; }

        /// <summary>
        /// Notifications raised here are the dialog's only way to show errors to the user, for
        /// example when the servo cannot be switched on or a run fails.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequest => _interactionRequest;
        #endregion

        #region public property
        public IServo Servo
        {
            set { SetProperty(ref _servo, value); }
            get { return _servo; }
        }

        /// <summary>
        /// 振动模式下拉选项 8周或者4周.
        /// </summary>
        public IList<string> CircleCounts { get { return new List<String>() { "8 " + _localizationManager.GetString("Circle"), "4 " + _localizationManager.GetString("Circle") }; } }
        #endregion

        #region Params
        private Parameter _pn172;
        /// <summary>
        /// 振动模式参数
        /// </summary>
        public Parameter Pn172
        {
            get { return _pn172; }
            set { SetProperty(ref _pn172, value); }
        }

        /// <summary>
        /// Only records state. Setting it writes nothing to the device; the code sets it after the
        /// matching reads and writes.
        /// </summary>
        private bool _servoOn;
        public bool ServoOn
        {
            get { return _servoOn; }
            set { SetProperty(ref _servoOn, value); }
        }

        private bool _servoRun;
        public bool ServoRun
        {
            get { return _servoRun; }
            set { SetProperty(ref _servoRun, value); }
        }

        private Parameter _pn106;
        /// <summary>
        /// 负载惯量比
        /// </summary>
        public Parameter Pn106
        {
            get { return _pn106; }
            set { SetProperty(ref _pn106, value); }
        }

        #region for linear motor
        private Parameter _pn141;
        public Parameter Pn141
        {
            get { return _pn141; }
            set { SetProperty(ref _pn141, value); }
        }

        private Parameter _pn142;
        public Parameter Pn142
        {
            get { return _pn142; }
            set { SetProperty(ref _pn142, value); }
        }
        #endregion

        /// <summary>
        /// 装载惯量辨识是否已经完成
        /// </summary>
        private bool _finished;
        /// <summary>
        /// SaveCommand observes this property, so every change re-evaluates CanSave.
        /// </summary>
        public bool Finished
        {
            get { return _finished; }
            set { SetProperty(ref _finished, value); }
        }
        #endregion



        /// <summary>
        /// The servo is resolved once here, so the dialog stays tied to that servo. Motors is
        /// filled in _servo.Motors order so that a list index matches the index GetSelectedAxis
        /// uses. The ConnectEvent subscription and the StopCommand registration made here are
        /// undone in UnSubscribeEvent.
        /// </summary>
        public LoadInertiaIDViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;

            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            _logger = containerProvider.Resolve<Logger>();
            _eventAggregator = containerProvider.Resolve<IEventAggregator>();

            // The title key depends on the motor type. The same key is reused as the title of
            // every notification.
            TitleKey = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner" : "Advance_LoadInertiaID";
            Title = _localizationManager.GetString(TitleKey) + "_" + _servo.Name;

            ServoOnOffCommand = new DelegateCommand<bool?>(ServoOnOff);
            RunStopCommand = new DelegateCommand<bool?>(RunStop);

            StopCommand = new DelegateCommand<object>(StopAsync);
            containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopCommand);

            SaveCommand = new DelegateCommand(Save, CanSave).ObservesProperty(() => Finished);

            OnLoadedCommand = new DelegateCommand(OnLoadedCommand_OnExecute);

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            foreach (var servoMotor in _servo.Motors)
            {
                Motors.Add(servoMotor.Name);
            }
        }

        /// <summary>
        /// Only events for this servo change Enabled, but the checks below run on every event using
        /// the current Enabled. Example: a failed connect sets Enabled false, which clears both
        /// flags and ServoOn. The next successful connect sets both flags true. Repeated events
        /// with Enabled already true change nothing.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                Enabled = args.Successful;
            }

            if (!Enabled)
            {
                _isOnConnected = false;
                _canSOffBeforeSOn = false;

                if (ServoOn)
                {
                    ServoOn = false;
                }
            }

            if (Enabled && !_isOnConnected)
            {
                _isOnConnected = true;
                _canSOffBeforeSOn = true;
            }
        }

        /// <summary>
        /// A null argument stops unconditionally, and a servo argument stops only if it is this
        /// one. The write of 3 is sent only while ServoOn is true.
        /// </summary>
        private async void StopAsync(object obj)
        {
            if (obj != null && !_servo.Equals(obj as IServo)) return;

            if (ServoOn)
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(4140u, 3);
                    ServoOn = false;
                }
                else
                {
                    var axis = GetSelectedAxis();

                    await _servo.MultiAxisProvider.WriteAsync(4140u, 3, axis);
                    ServoOn = false;
                }
            }
        }

        /// <summary>
        /// Sends Pn172's value, cast to int, to the servo or the selected axis. Value must be
        /// non-null at this point.
        /// </summary>
        private async void OnSelectedCircleCountChanged()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.Download(Pn172.PrimaryNo, (int)Pn172.Value.Value);
            }
            else
            {
                var axis = GetSelectedAxis();

                await _servo.MultiAxisProvider.Download(Pn172.PrimaryNo, (int)Pn172.Value.Value, axis);
            }
        }

        /// <summary>
        /// 伺服使能
        /// </summary>
        private async void ServoOnOff(bool? param)
        {
            // A true param switches the servo on and false switches it off. The argument must not
            // be null, because param.Value is read directly.
            if (!_servo.SupportMultiAxies)
            {
                if (param.Value)
                {
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = String.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });
                        // ServoOn is set back to false so it does not stay true after a refused
                        // switch-on.
                        ServoOn = false;
                        return;
                    }
                    // After each connection, the first switch-on writes 3 and waits 20 ms before
                    // writing 1 and then 2. Later switch-ons write only 1 and 2.
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.WriteAsync(4140u, 3);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }
                    await _servo.WriteAsync(4140u, 1);
                    await _servo.WriteAsync(4140u, 2);
                }
                else
                {
                    await _servo.WriteAsync(4140u, 3);
                    // Switching off also clears ServoRun.
                    ServoRun = false;
                }
            }
            else
            {
                var axis = GetSelectedAxis();
                if (param.Value)
                {
                    // In multi-axis mode, only the selected axis's CanServoOn is checked. The
                    // message still shows the servo's name.
                    if (!axis.CanServoOn)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = String.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });
                        ServoOn = false;
                        return;
                    }
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(4140u, 3, axis);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }
                    await _servo.MultiAxisProvider.WriteAsync(4140u, 1, axis);
                    await _servo.MultiAxisProvider.WriteAsync(4140u, 2, axis);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(4140u, 3, axis);
                    ServoRun = false;
                }
            }
        }

        private async void RunStop(bool? param)
        {
            // Cancelling first means a poll from an earlier run returns at its next 10 ms check,
            // whichever branch follows.
            _runStopCts?.Cancel();

            if (!_servo.SupportMultiAxies)
            {
                if (param.Value)
                {
                    _runStopCts = new CancellationTokenSource();
                    await _servo.WriteAsync(4140u, 4);
                    // WaitFinish is async void and is not awaited, so RunStop returns while
                    // polling continues in the background.
                    WaitFinish(_runStopCts.Token);
                }
                else
                {
                    await _servo.WriteAsync(4140u, 3);
                    // Stopping writes 3 and clears ServoOn. Finished keeps its last value.
                    ServoOn = false;
                }
            }
            else
            {
                var axis = GetSelectedAxis();
                if (param.Value)
                {
                    _runStopCts = new CancellationTokenSource();
                    await _servo.MultiAxisProvider.WriteAsync(4140u, 4, axis);
                    WaitFinish(_runStopCts.Token);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(4140u, 3, axis);
                    ServoOn = false;
                }
            }
        }

        private bool CanSave()
        {
            // Returns false until a run has finished and Pn106 has been loaded with a non-null
            // Value. A null Pn106 also yields false.
            return Finished && Pn106?.Value != null;
        }

        /// <summary>
        /// Writes 5 to 4140 for the servo or the selected axis. Finished and Pn106 are left as they
        /// are.
        /// </summary>
        private void Save()
        {
            if (!_servo.SupportMultiAxies)
            {
                _servo.WriteAsync(4140u, 5);
            }
            else
            {
                var axis = GetSelectedAxis();

                _servo.MultiAxisProvider.WriteAsync(4140u, 5, axis);
            }
        }

        /// <summary>
        /// 等待马达运转过程结束
        /// </summary>
        private async void WaitFinish(CancellationToken token)
        {
            // Finished is cleared first, which disables SaveCommand while the run is being polled.
            Finished = false;

            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    // Polls bit 7 of 0x0F05 every 10 ms. Example: a reading of 0x80 gives 0x80 >>
                    // 7 = 1 and 1 % 2 = 1, so the loop ends. A reading of 0x40 gives 0, so polling
                    // continues.
                    while ((await _servo.ReadNoErrorAsync(0x0F05) >> 7) % 2 != 1)
                    {
                        // On cancellation the method returns without setting Finished, so Save
                        // stays disabled.
                        if (token.IsCancellationRequested) return;
                        await Task.Delay(10);
                    }
                    // The result replaces Pn106.Value, so Pn106 must already have been assigned by
                    // the load routine.
                    Pn106.Value = await _servo.ReadAsync(0x0F04);
                }
                else
                {
                    var axis = GetSelectedAxis();
                    while ((await _servo.MultiAxisProvider.ReadNoErrorAsync(0x0F05, axis) >> 7) % 2 != 1)
                    {
                        if (token.IsCancellationRequested) return;
                        await Task.Delay(10);
                    }
                    Pn106.Value = await _servo.MultiAxisProvider.ReadAsync(0x0F04, axis);
                }

                ServoOn = false;
                Finished = true;
            }
            catch (Exception e)
            {
                // On any failure the run is treated as ended: ServoOn clears and Finished becomes
                // true. The error is logged, and the user is notified only while the servo is not
                // offline.
                ServoOn = false;
                Finished = true;
                _logger.Error($"Failed to wait finish: {e.Message}.");
                if (_servo.Status != ServoStatus.Offline)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Advance_LoadInetiaID_RunErrorWhenWaitFinish")
                    });
                }
            }
        }

        /// <summary>
        /// Acts only on multi-axis servos. It looks up Pn172 and Pn106 for the selected axis and
        /// uploads their values. It attaches no change handlers.
        /// </summary>
        private async void OnLoadedInter()
        {
            if (_servo.SupportMultiAxies)
            {
                var axis = GetSelectedAxis();

                Pn172 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 172);
                Pn172.Value = await _servo.MultiAxisProvider.Upload(Pn172, axis);
                Pn106 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 106);
                Pn106.Value = await _servo.MultiAxisProvider.Upload(Pn106, axis);
            }
        }

        /// <summary>
        /// Runs when the view loads and again after each motor change. It reads the device state to
        /// set ServoOn, and in the second branch reloads the parameters shown by the dialog.
        /// </summary>
        private async void OnLoadedCommand_OnExecute()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {

                    if (_servo != null && _servo.Status != ServoStatus.Offline)
                    {
                        // Tests bits 11 to 14 of 0x0F01. Shift binds tighter than &, so 0x1800 >>
                        // 11 = 3 and 3 & 15 = 3, which takes this branch. In that case only bit 5
                        // of 0x0F05 is checked and no parameters are loaded.
                        if ((await _servo.ReadAsync(0x0F01) >> 11 & 15) == 3)
                        {
                            if ((await _servo.ReadAsync(0x0F05) >> 5) % 2 != 0)
                            {
                                ServoOn = true;
                            }
                        }
                        else
                        {
                            // Writes 1, then reads bit 4 of 0x0F05 into ServoOn. Example: 0x10 >>
                            // 4 = 1, and 1 % 2 = 1 gives true.
                            await _servo.WriteAsync(4140u, 1);
                            var value = await _servo.ReadAsync(0x0F05);
                            ServoOn = (value >> 4) % 2 == 1;

                            // Handlers are detached before being attached again, so a reload on
                            // the same Parameter objects does not stack duplicate handlers.
                            DetachParameterHandlers();

                            if (!_servo.IsLinearMotorType())
                            {
                                Pn172 = _servo.Parameters.First(p => p.PrimaryNo == 172);
                                // The handler is attached before the upload assigns Value, so any
                                // Value change notification from that assignment reaches it.
                                Pn172.PropertyChanged += OnParametersPropertyChanged;
                                Pn172.Value = await _servo.Upload(Pn172);
                            }
                            else
                            {
                                Pn141 = _servo.Parameters.First(p => p.PrimaryNo == 141);
                                Pn142 = _servo.Parameters.First(p => p.PrimaryNo == 142);
                                // Pn141 and Pn142 share one handler, which uses the sender to
                                // decide which parameter to download.
                                Pn141.PropertyChanged += Pn141_PropertyChanged;
                                Pn142.PropertyChanged += Pn141_PropertyChanged;
                                Pn141.Value = await _servo.Upload(Pn141);
                                Pn142.Value = await _servo.Upload(Pn142);
                            }

                            // Pn106 is loaded for both motor types because it receives the
                            // identification result.
                            Pn106 = _servo.Parameters.First(p => p.PrimaryNo == 106);
                            Pn106.Value = await _servo.Upload(Pn106);
                        }
                    }
                }
                else
                {
                    // The axis is resolved before the offline check, so an out-of-range
                    // SelectedMotor throws here and is caught below.
                    var axis = GetSelectedAxis();

                    if (_servo != null && _servo.Status != ServoStatus.Offline)
                    {
                        if ((await _servo.MultiAxisProvider.ReadAsync(0x0F01, axis) >> 11 & 15) == 3)
                        {
                            if ((await _servo.MultiAxisProvider.ReadAsync(0x0F05, axis) >> 5) % 2 != 0)
                            {
                                ServoOn = true;
                            }
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(4140u, 1, axis);
                            var value = await _servo.MultiAxisProvider.ReadAsync(0x0F05, axis);
                            ServoOn = (value >> 4) % 2 == 1;

                            DetachParameterHandlers();

                            if (!_servo.IsLinearMotorType())
                            {
                                // Filters by the axis number, then takes the first entry with the
                                // wanted number. First throws if none matches, and that exception
                                // ends the method in the catch.
                                Pn172 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 172);
                                Pn172.PropertyChanged += OnParametersPropertyChanged;
                                Pn172.Value = await _servo.MultiAxisProvider.Upload(Pn172, axis);
                            }
                            else
                            {
                                Pn141 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 141);
                                Pn142 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 142);
                                Pn141.PropertyChanged += Pn141_PropertyChanged;
                                Pn142.PropertyChanged += Pn141_PropertyChanged;
                                Pn141.Value = await _servo.MultiAxisProvider.Upload(Pn141, axis);
                                Pn142.Value = await _servo.MultiAxisProvider.Upload(Pn142, axis);
                            }

                            Pn106 = _servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).First(p => p.PrimaryNo == 106);
                            Pn106.Value = await _servo.MultiAxisProvider.Upload(Pn106, axis);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing parameter, is only logged. Values assigned
                // before the failure are kept.
                _logger.Error("LoadIntertialD has error : " + e.Message);
            }
        }

        /// <summary>
        /// Handles Value changes on Pn141 or Pn142 by downloading the new value to the servo, or to
        /// the axis selected at the moment of the change.
        /// </summary>
        private async void Pn141_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Parameter p && e.PropertyName == "Value")
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.Download(p.PrimaryNo, (int)p.Value.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(p.PrimaryNo, (int)p.Value.Value, GetSelectedAxis());
                }
            }
        }

        /// <summary>
        /// 振动模式下拉框选择项发生改变相应
        /// </summary>
        private void OnParametersPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Value change on parameter 172 triggers a download. Other property
            // notifications are ignored.
            if (sender is Parameter parameter && parameter.PrimaryNo == 172 && e.PropertyName == "Value")
            {
                OnSelectedCircleCountChanged();
            }
        }

        /// <summary>
        /// Writes 3 and then 6 in that order. Being async void, it lets OnClosing return before the
        /// writes complete.
        /// </summary>
        private async void Exit()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(4140u, 3);
                await _servo.WriteAsync(4140u, 6);
            }
            else
            {
                var axis = GetSelectedAxis();

                await _servo.MultiAxisProvider.WriteAsync(4140u, 3, axis);
                await _servo.MultiAxisProvider.WriteAsync(4140u, 6, axis);
            }
        }
        public event EventHandler CloseRequested;
        /// <summary>
        /// Cancels polling, then unsubscribes and detaches handlers even when the servo is offline.
        /// Only an online servo receives the exit writes. args is never cancelled.
        /// </summary>
        public void OnClosing(CancelEventArgs args)
        {

            _runStopCts?.Cancel();

            UnSubscribeEvent();

            if (_servo.Status == ServoStatus.Offline) return;
            Exit();
        }

        private void UnSubscribeEvent()
        {
            // The composite command is resolved from the container again; this call removes
            // StopCommand from it.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            DetachParameterHandlers();
        }

        private void DetachParameterHandlers()
        {
            if (Pn172 != null) Pn172.PropertyChanged -= OnParametersPropertyChanged;
            if (Pn141 != null) Pn141.PropertyChanged -= Pn141_PropertyChanged;
            if (Pn142 != null) Pn142.PropertyChanged -= Pn141_PropertyChanged;
        }

        /// <summary>
        /// Copies Motors into a list on each call. SelectedMotor must lie between 0 and the motor
        /// count minus 1, otherwise indexing throws. Example: with two motors and SelectedMotor =
        /// 1, the second motor's AxisInfo is returned.
        /// </summary>
        private IAxis GetSelectedAxis()
        {
            var list = _servo.Motors.ToList();
            return list[SelectedMotor].AxisInfo;
        }

        /// <summary>
        /// Only blocks switching on. If ServoOn is already true, it returns true. If the servo, or
        /// in multi-axis mode its axis, cannot be switched on, it notifies the user and returns
        /// false. The selected axis is resolved in both modes.
        /// </summary>
        public bool CanToggleServoONStatus()
        {

            var axis = GetSelectedAxis();

            if (!_servo.SupportMultiAxies)
            {
                if (!ServoOn && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = String.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return false;
                }
            }
            else
            {
                if (!ServoOn && !_servo.MultiAxisProvider.CanAxisServoOn(axis.AxisInfo))
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = String.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return false;
                }
            }


            return true;
        }
    }
}
