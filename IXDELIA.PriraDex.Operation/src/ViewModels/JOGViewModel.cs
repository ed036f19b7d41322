/*
 * Drives a jog popup for the current servo: it lists the servo's motors, reads parameters 305, 306
 * and 307 for the selected motor, switches servo-on, starts and stops forward or backward jogging,
 * and polls speed feedback into a localized string. Every device call branches on
 * SupportMultiAxies, going straight to the servo when false and through MultiAxisProvider with the
 * selected motor's axis when true. OnLoaded must run before servo-on, since ToggleOnOff downloads
 * the Pn305 to Pn307 values it fills in. OnLoaded also restarts the feedback loop, whose
 * CancellationTokenSource is shared with OnClosing. Connection events set Enabled and HasAlarm,
 * and arm a flag that makes the first servo-on after a connect send an off command first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Operation.ViewModels
{
    /// <summary>
    /// The servo is resolved once in the constructor, so a later change of the current servo
    /// elsewhere does not retarget this instance.
    /// </summary>
    public class JOGViewModel : PopupViewModelBase, IPopupCloseAware, IPopupShowAware, IPopupCloseRequest, INeedServoON
    {
        private readonly IContainerProvider _containerProvider;
        private readonly ILocalizationManager _localizationManager;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Raised to show the CannotServoOn notification when a servo-on request is refused.
        /// </summary>
        private readonly InteractionRequest<INotification> _interactionRequest =
            new InteractionRequest<INotification>();

        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        private readonly IServo _servo;
        /// <summary>
        /// Controls the running feedback loop; it is replaced each time OnLoaded runs and is
        /// cancelled and disposed in OnClosing.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// True from the first enabled connect event until the next ToggleOnOff; while true,
        /// ToggleOnOff writes servo-off and waits 20 ms before applying the requested state.
        /// </summary>
        private bool _canSOffBeforeSOn;
        /// <summary>
        /// Marks that connect handling has already run, so _canSOffBeforeSOn is armed once per
        /// connection rather than on every ConnectEvent.
        /// </summary>
        private bool _isOnConnected;
        private string _cultureName;

        public string CultureName
        {
            get { return _cultureName; }
            set { SetProperty(ref _cultureName, value); }
        }

        private int _selectedMotor;

        /// <summary>
        /// Index into both Motors and _servo.Motors; GetSelectedAxis uses it without a range check.
        /// </summary>
        public int SelectedMotor
        {
            get { return _selectedMotor; }
            // A motor change writes servo-off (to every axis on a multi-axis servo), clears
            // ServoOn, and reloads parameters and feedback for the new axis. SelectedToggleOnOff
            // and OnLoaded are async void, so the setter returns before their device calls finish.
            set
            {
                SetProperty(ref _selectedMotor, value);
                SelectedToggleOnOff(false.ToString());
                ServoOn = false;
                OnLoaded();
            }
        }

        /// <summary>
        /// Holds the object found in _servo.Parameters (a reference type), so setting its Value
        /// changes that same instance.
        /// </summary>
        private Parameter _pn305;

        public Parameter Pn305
        {
            get { return _pn305; }
            set { SetProperty(ref _pn305, value); }
        }

        private Parameter _pn306;

        public Parameter Pn306
        {
            get { return _pn306; }
            set { SetProperty(ref _pn306, value); }
        }

        private Parameter _pn307;

        public Parameter Pn307
        {
            get { return _pn307; }
            set { SetProperty(ref _pn307, value); }
        }

        /// <summary>
        /// Already localized text, set from the polling loop on a thread-pool thread.
        /// </summary>
        private string _speedFeedback;

        public string SpeedFeedback
        {
            get { return _speedFeedback; }
            set { SetProperty(ref _speedFeedback, value); }
        }

        /// <summary>
        /// IsForward and IsBackward record which jog direction is running; each one disables the
        /// opposite direction's command.
        /// </summary>
        private bool _isForward;

        public bool IsForward
        {
            get { return _isForward; }
            set { SetProperty(ref _isForward, value); }
        }

        private bool _isBackward;

        public bool IsBackward
        {
            get { return _isBackward; }
            set { SetProperty(ref _isBackward, value); }
        }

        public event EventHandler CloseRequested;

        /// <summary>
        /// Names are added in _servo.Motors order, so one SelectedMotor index matches both lists.
        /// </summary>
        public IList<string> Motors { get; } = new List<string>();

        private bool _servoOn;

        public bool ServoOn
        {
            get { return _servoOn; }
            set { SetProperty(ref _servoOn, value); }
        }

        private bool _hasAlarm;

        private ICommand OffServoCommand { get; } 

        public ICommand OnOffCommand { get; }

        public ICommand ForwardCommand { get; }

        public ICommand BackwardCommand { get; }

        public string TitleKey { get; }

        /// <summary>
        /// Serializes Forward and Backward so that issuing a jog write and updating IsForward or
        /// IsBackward happen as one step.
        /// </summary>
        private object _jogLock = new object();

        public JOGViewModel(IContainerProvider containerProvider)
        {
            TitleKey = "Run_JOG";
            _containerProvider = containerProvider;
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            // Title is the localized Run_JOG text, an underscore and the servo name.
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _eventAggregator = containerProvider.Resolve<IEventAggregator>();
            Title = _localizationManager.GetString(TitleKey)+"_"+_servo.Name;

            foreach (var item in _servo.Motors)
            {
                Motors.Add(item.Name);
            }

            OnOffCommand = new DelegateCommand<string>(ToggleOnOff);
            OffServoCommand = new DelegateCommand<object>(OffServoOn);
            // Registering with the disconnecting composite command lets a disconnect switch
            // servo-on off through OffServoOn; UnSubscribeEvent unregisters it again.
            containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(OffServoCommand);

            // Forward is allowed only while the servo is on and not jogging backward;
            // ObservesProperty re-queries CanExecute when either property changes. Backward
            // mirrors this.
            ForwardCommand = new DelegateCommand<string>(Forward, CanForward)
                .ObservesProperty(() => IsBackward)
                .ObservesProperty(() => ServoOn);

            BackwardCommand = new DelegateCommand<string>(Backward, CanBackward)
                .ObservesProperty(() => IsForward)
                .ObservesProperty(() => ServoOn);

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(OnLocalized);
        }

        private void OnLocalized(LocalizedEventArgs args)
        {
            CultureName = args.CultureName;
        }

        public bool HasAlarm
        {
            get { return _hasAlarm; }
            // An alarm clears ServoOn in the view model only; no command is written to the device
            // here.
            set
            {
                SetProperty(ref _hasAlarm, value);
                if (_hasAlarm && ServoOn)
                {
                    ServoOn = false;
                }
            }
        }

        /// <summary>
        /// On a multi-axis servo the alarm comes from the selected axis of _servo, not from the
        /// event's servo. Enabled and ServoOn react only to events for this servo, but HasAlarm and
        /// the connect flags update on any servo's event.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (!_servo.SupportMultiAxies)
            {
                HasAlarm = args.ConnectedServo.CurrentAlarmID != 0;
            }
            else
            {
                var axis = GetSelectedAxis();
                HasAlarm = axis.CurrentAlarmID != 0;
            }

            if (args.ConnectedServo.Equals(_servo))
            {
                Enabled = args.Successful;
                if (!args.Successful)
                {
                    ServoOn = false;
                }
            }

            // The first enabled event after a connect arms the one-time servo-off in ToggleOnOff.
            if (Enabled && !_isOnConnected)
            {
                _isOnConnected = true;
                _canSOffBeforeSOn = true;
            }

            // The flags reset only when disabled and not Ready, so the next successful connect
            // arms them again.
            if (!Enabled && _servo.Status != ServoStatus.Ready)
            {
                _isOnConnected = false;
                _canSOffBeforeSOn = false;
            }
        }

        /// <summary>
        /// Handler for the disconnecting composite command. A null argument applies to this servo,
        /// and a non-null argument that is not this servo is ignored. Writes 0 to OnServo only
        /// while ServoOn is true, on every axis of a multi-axis servo, and leaves ServoOn
        /// unchanged.
        /// </summary>
        private async void OffServoOn(object obj)
        {
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }

            if (ServoOn)
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(CommandKey.OnServo, 0);
                }
                else
                {
                    foreach (var motor in _servo.Motors)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(CommandKey.OnServo, 0,
                            motor.AxisInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Writes servo-off unconditionally, to every motor axis on a multi-axis servo; the
        /// argument is not read.
        /// </summary>
        private async void SelectedToggleOnOff(string param)
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(CommandKey.OnServo, 0);
            }
            else
            {
                foreach (var motor in _servo.Motors)
                {
                    await _servo.MultiAxisProvider.WriteAsync(CommandKey.OnServo, 0,
                        motor.AxisInfo);
                }
            }
        }

        /// <summary>
        /// param is compared with bool.TrueString, so "True" turns the servo on and any other value
        /// turns it off. Order: refuse with a notification if the device cannot servo on, send the
        /// one-time servo-off after a connect, set ServoOn, download Pn305 to Pn307 when turning
        /// on, write the OnServo value, and when turning off stop both jog directions.
        /// </summary>
        private async void ToggleOnOff(string param)
        {
            bool tryToSON = param == bool.TrueString;

            var selectedAxis = GetSelectedAxis();

            if (tryToSON)
            {
                if (!_servo.SupportMultiAxies)
                {
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });
                        ServoOn = false;
                        return;
                    }
                }
                else
                {
                    if (!selectedAxis.CanServoOn)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });
                        ServoOn = false;
                        return;
                    }
                }
            }

            // Example: after a connect, a first call with "True" writes OnServo 0, waits 20 ms,
            // downloads the three parameters, then writes OnServo 1; later calls skip the 0 and
            // the delay.
            if (_isOnConnected && _canSOffBeforeSOn)
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(CommandKey.OnServo, 0);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(CommandKey.OnServo, 0, selectedAxis.AxisInfo);
                }

                _canSOffBeforeSOn = false;
                await Task.Delay(20);
            }

            ServoOn = tryToSON;
            if (ServoOn)
            {
                if (!_servo.SupportMultiAxies)
                {
                    // Values are cast to int and come from OnLoaded; Pn305 to Pn307 stay null
                    // until it has run.
                    await _servo.Download(Pn305.PrimaryNo, (int) Pn305.Value);
                    await _servo.Download(Pn306.PrimaryNo, (int) Pn306.Value);
                    await _servo.Download(Pn307.PrimaryNo, (int) Pn307.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(Pn305.PrimaryNo, (int) Pn305.Value, selectedAxis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn306.PrimaryNo, (int) Pn306.Value, selectedAxis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn307.PrimaryNo, (int) Pn307.Value, selectedAxis.AxisInfo);
                }
            }

            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(CommandKey.OnServo, param == bool.TrueString ? 1 : 0);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(CommandKey.OnServo, param == bool.TrueString ? 1 : 0,
                    selectedAxis.AxisInfo);
            }
            
            // Forward and Backward treat "true" as stop, so this writes 0 to both jog commands and
            // clears IsForward and IsBackward.
            if (!ServoOn)
            {
                Forward("true");
                Backward("true");
            }
        }

        /// <summary>
        /// Maps SelectedMotor to that motor's axis by position in _servo.Motors; an index outside
        /// the list throws ArgumentOutOfRangeException.
        /// </summary>
        private IAxis GetSelectedAxis()
        {
            return _servo.Motors.ToList()[SelectedMotor].AxisInfo;
        }

        private bool CanForward(string param)
        {
            return !IsBackward & ServoOn;
        }

        /// <summary>
        /// "true" stops the forward jog by writing 0 and clears IsForward; any other argument
        /// writes 1 and sets IsForward. The writes are not awaited, so the lock orders only the
        /// start of each write and the flag update, not the device's completion.
        /// </summary>
        private void Forward(string param)
        {
            lock (_jogLock)
            {
                var selectedAxis = GetSelectedAxis();
                if (param == "true")
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        _servo.WriteAsync(CommandKey.OnJOGForward, 0);
                    }
                    else
                    {
                        _servo.MultiAxisProvider.WriteAsync(CommandKey.OnJOGForward, 0, selectedAxis.AxisInfo);
                    }
                    IsForward = false;
                    return;
                }

                if (!_servo.SupportMultiAxies)
                {
                    _servo.WriteAsync(CommandKey.OnJOGForward, 1);
                }
                else
                {
                    _servo.MultiAxisProvider.WriteAsync(CommandKey.OnJOGForward, 1, selectedAxis.AxisInfo);
                }
                IsForward = true;
            }
        }

        private bool CanBackward(string param)
        {
            return !IsForward & ServoOn;
        }

        /// <summary>
        /// Same pattern as Forward, using OnJOGBackward and IsBackward.
        /// </summary>
        private void Backward(string param)
        {
            lock (_jogLock)
            {
                var selectedAxis = GetSelectedAxis();
                if (param == "true")
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        _servo.WriteAsync(CommandKey.OnJOGBackward, 0);
                    }
                    else
                    {
                        _servo.MultiAxisProvider.WriteAsync(CommandKey.OnJOGBackward, 0, selectedAxis.AxisInfo);
                    }
                    IsBackward = false;
                    return;
                }

                if (!_servo.SupportMultiAxies)
                {
                    _servo.WriteAsync(CommandKey.OnJOGBackward, 1);
                }
                else
                {
                    _servo.MultiAxisProvider.WriteAsync(CommandKey.OnJOGBackward, 1, selectedAxis.AxisInfo);
                }
                IsBackward = true;
            }
        }

        private async void ReadFeedBackAsync()
        {
            // The current source is captured so that, when OnLoaded replaces _tokenSource, this
            // loop keeps watching the source it started with and ends once that one is cancelled.
            var tokenSource = _tokenSource;
            await Task.Run(async () =>
            {
                while (!tokenSource.IsCancellationRequested)
                {
                    try
                    {
                        // Each pass waits 20 ms and then reads once, looking up the axis again, so
                        // a motor change takes effect on the next read.
                        await Task.Delay(TimeSpan.FromMilliseconds(20));
                        var axis = GetSelectedAxis();
                        int value;
                        if (_servo.SupportMultiAxies)
                        {
                            value = await _servo.MultiAxisProvider.ReadAsync(CommandKey.SpeedFeedback, axis.AxisInfo);
                        }
                        else
                        {
                            value = await _servo.ReadAsync(CommandKey.SpeedFeedback);
                        }

                        // The value is narrowed to short, which keeps its low 16 bits as a signed
                        // number: 65535 shows as -1, and so does 0x1FFFF. Linear motors use a
                        // separate format string.
                        SpeedFeedback = _servo.IsLinearMotorType()
                            ? string.Format(_localizationManager.GetString("Run_JOG_SpeedFeedback_Linear"),
                                (short) value)
                            : string.Format(_localizationManager.GetString("Run_JOG_SpeedFeedback"), (short) value);
                    }
                    catch
                    {
                        // Any exception, including a failed read, ends this loop; polling starts
                        // again only on the next OnLoaded.
                        tokenSource.Cancel();
                    }
                }
            });
        }

        /// <summary>
        /// Cancels polling, starts servo-off and unsubscribes. ToggleOnOff is async void, so only
        /// its part before the first await runs before UnSubscribeEvent. If anything throws, the
        /// catch repeats the cleanup without the servo-off.
        /// </summary>
        public void OnClosing(CancelEventArgs args)
        {
            try
            {
                _tokenSource?.Cancel();
                _tokenSource?.Dispose();
                ToggleOnOff(bool.FalseString);
                UnSubscribeEvent();
            }
            catch
            {
                _tokenSource?.Cancel();
                _tokenSource?.Dispose();
                UnSubscribeEvent();
            }
        }

        /// <summary>
        /// Undoes the constructor's command registration and both event subscriptions.
        /// </summary>
        private void UnSubscribeEvent()
        {
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(OffServoCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
        }

        /// <summary>
        /// Finds parameters 305, 306 and 307 by PrimaryNo, and First throws
        /// InvalidOperationException if one is missing. It reads their current values from the
        /// servo or the selected axis, then replaces the feedback loop. Because it is async void,
        /// callers such as the SelectedMotor setter continue before the uploads finish.
        /// </summary>
        public async void OnLoaded()
        {
            Pn305 = _servo.Parameters.First(p => p.PrimaryNo == 305);
            Pn306 = _servo.Parameters.First(p => p.PrimaryNo == 306);
            Pn307 = _servo.Parameters.First(p => p.PrimaryNo == 307);

            if (!_servo.SupportMultiAxies)
            {
                Pn305.Value = await _servo.Upload(Pn305);
                Pn306.Value = await _servo.Upload(Pn306);
                Pn307.Value = await _servo.Upload(Pn307);
            }
            else
            {
                var selectedAxis = GetSelectedAxis();
                Pn305.Value = await _servo.MultiAxisProvider.Upload(Pn305, selectedAxis);
                Pn306.Value = await _servo.MultiAxisProvider.Upload(Pn306, selectedAxis);
                Pn307.Value = await _servo.MultiAxisProvider.Upload(Pn307, selectedAxis);
            }

            // Cancelling before replacing makes the old loop, which holds its own source, stop at
            // its next check.
            _tokenSource?.Cancel();
            _tokenSource = new CancellationTokenSource();
            ReadFeedBackAsync();
        }

        /// <summary>
        /// Clears _completedSetParamter while a changed Value is downloaded by PrimaryNo and sets
        /// it again afterwards; other property names only toggle the flag.
        /// </summary>
        private async void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _completedSetParamter = false;

            if (sender is Parameter && e.PropertyName == "Value")
            {
                var parameter = sender as Parameter;
                await _servo.Download(parameter.PrimaryNo, (int) parameter.Value);
            }

            _completedSetParamter = true;
        }

        private bool _completedSetParamter = true;
        private int _runCount;

        /// <summary>
        /// Chooses the single- or multi-axis check by Motors.Count rather than SupportMultiAxies.
        /// It blocks only while ServoOn is false, that is, on a request to turn on, showing
        /// CannotServoOn and returning false; turning off always returns true.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (Motors.Count == 1)
            {
                if (!ServoOn && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return false;
                }
            }
            else
            {
                var motor = _servo.Motors.ToList()[SelectedMotor];
                if (!ServoOn && !_servo.MultiAxisProvider.CanAxisServoOn(motor.AxisInfo))
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return false;
                }
            }

            return true;
        }
    }
}
