/*
 * Drives a jog dialog for one or more servo axes: it builds a selectable list of motors from the
 * current device, toggles servo enable on the selected axes, and starts or stops forward and
 * reverse runs by writing 1 or 0 to run-command addresses through the shared adapter. Monitoring
 * is started with a CancellationTokenSource that is cancelled and replaced whenever the servo
 * reconnects or the selection changes, so each restart gets a fresh token. OnLoaded must run
 * first: it loads parameter definitions, fills the motor list and starts monitoring. Dispose
 * removes event subscriptions, turns the servo off and cancels the token. Device events feed alarm
 * and run-button state, and a fresh alarm while running stops both run directions on the selected
 * axes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Jog.Annotations;
using IXDELIA.PriraDex.Business.Jog.Models;
using IXDELIA.PriraDex.Business.Jog.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Jog.ViewModels
{
    public class MainDialogViewModel : IWindowViewModel
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance shares one source; it is cancelled and swapped on servo
        /// reconnect and on selection change, and cancelled in Dispose.
        /// </summary>
        private static CancellationTokenSource _cts;
        /// <summary>
        /// Re-entry guard for ToggleServoStatus, held for the whole stop-then-toggle sequence.
        /// </summary>
        private bool _isSwitchingServoStatus;
        /// <summary>
        /// Last seen alarm state per axis, keyed by the string form of the device's axis key;
        /// compared against the device's current state to find alarms that have just appeared.
        /// </summary>
        private Dictionary<string, bool> _axisesAlarmRecord;

        #endregion

        #region CTOR

        public MainDialogViewModel()
        {
            Model = new JogModel();
            MultiAxisModel = new MultiAxisModel();
            ToggleServoStatusCommand = new RelayCommand(ToggleServoStatus);
            MotorSelectChangedCommand = new RelayCommand(MotorSelectChanged);
            _cts = new CancellationTokenSource();
            _axisesAlarmRecord = new Dictionary<string, bool>();

            // Reconnection restarts monitoring with a new token; disconnection only clears
            // ServoEnabled.
            Events.ServoConnectedEvent += Events_ServoConnectedEvent;
            Events.ServoDisConnectedEvent += Events_ServoDisConnectedEvent;

            #region servo IO

            // Alarm handling depends on the run-button flag, which the second handler keeps
            // current.
            Events.AlarmStatusChangedEvent += EventsOnAlarmStatusChangedEvent;
            Events.JogRunButtonClickStatusChangedEvent += EventsOnJogRunButtonClickStatusChangedEvent;

            #endregion

            // Any change in selection moves monitoring and parameter reads to the first selected
            // axis.
            MotorExtend.MotorSelectedChangedEvent += MotorExtend_MotorSelectedChangedEvent;
        }

        /// <summary>
        /// Latest run-button state reported by the device; alarms are acted on only while it is
        /// true.
        /// </summary>
        private bool _isPressedRunButton;

        private void EventsOnJogRunButtonClickStatusChangedEvent(object sender, bool isPressedRunButton)
        {
            _isPressedRunButton = isPressedRunButton;
        }

        /// <summary>
        /// Reacts only when an alarm is reported, the servo is on and the run button is held; in
        /// any other case it returns before the alarm record is touched.
        /// </summary>
        private async void EventsOnAlarmStatusChangedEvent(object sender, bool hasAlarm)
        {
            if(!hasAlarm)
            {
                return;
            }
            if(!Model.IsServoOn)
            {
                return;
            }
            if(!_isPressedRunButton)
            {
                return;
            }
            // An alarm counts as new only for an axis recorded as not alarmed that is alarmed now.
            // Example: record {1:false, 2:false} and current {1:false, 2:true} gives a new alarm
            // on axis 2; if axis 2 was already true in the record, nothing is stopped. Axes absent
            // from the record are never counted, so the first call on an empty record only fills
            // it.
            var isNewAlarm = false;
            foreach(var eachRecord in _axisesAlarmRecord)
            {
                var recordedAxis = eachRecord.Key;
                var wasAlarmed = eachRecord.Value;
                foreach(var a in CurrentDevice.AxisesAlarmStatus)
                {
                    var axis = a.Key.ToString();
                    var isAlarmed = a.Value;
                    if(!recordedAxis.Equals(axis))
                    {
                        continue;
                    }
                    // Either the alarm was already known or this axis is clear, so the search for
                    // this recorded axis ends here.
                    if(wasAlarmed || !isAlarmed)
                    {
                        break;
                    }
                    isNewAlarm = true;
                    Logger.Log(LogLevel.Info, $"{axis} generate a new alarm, will stop forward/reverse run soon.");
                    break;
                }
                if(isNewAlarm)
                {
                    break;
                }
            }
            // The record is replaced by the current snapshot on each qualifying event, so an alarm
            // that stays on does not trigger the stops again.
            _axisesAlarmRecord.Clear();
            CurrentDevice.AxisesAlarmStatus.ForEach(a =>
            {
                _axisesAlarmRecord.Add(a.Key.ToString(), a.Value);
            });
            if(isNewAlarm)
            {
                // Listeners are told before the stop writes go out.
                IoExceptionComeUpEvent?.Invoke(this, EventArgs.Empty);
                // Reverse and forward stops have separate try blocks, so a failure in one still
                // lets the other run.
                try
                {
                    await StopReverseRunAsync(MultiAxisModel.MotorExtends.Where(motor  => motor.IsSelected));
                }
                catch(Exception e)
                {
                    Logger.Error(e, "Stop reverse run failed.");
                }
                try
                {
                    await StopForwardRunAsync(MultiAxisModel.MotorExtends.Where(motor => motor.IsSelected));
                }
                catch(Exception e)
                {
                    Logger.Error(e, "Stop forward run failed.");
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler RequestToCloseWindowEvent;

        public event EventHandler IoExceptionComeUpEvent;

        #endregion

        #region Properties

        public JogModel Model { get; }

        public MultiAxisModel MultiAxisModel { get; }

        #endregion

        #region Commands

        public ICommand ToggleServoStatusCommand { get; }

        public ICommand MotorSelectChangedCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// For each selected axis, Pn305 to Pn307 are sent before run command 1, so the
        /// parameters go out before the axis moves. The writes are all sent before any is awaited,
        /// so a stop sent on release follows them; a failed run command shows an error.
        /// </summary>
        public async void StartForwardRun()
        {
            try
            {
                // Two selected axes give four tasks: one parameter write task and one run command
                // per axis; with none selected the list is empty and WhenAll completes at once.
                var writes = new List<Task>();
                foreach(var motor in MultiAxisModel.MotorExtends)
                {
                    if(!motor.IsSelected)
                    {
                        continue;
                    }
                    writes.Add(WriteParametersAsync(motor.AxisNumber));
                    writes.Add(Instances.Adapter.WriteAsync(
                        CurrentDevice.ServoConfiguration.ServoAddresses.Jog_RunCommand, 1, motor.AxisNumber));
                }
                // WhenAll waits for every task and then throws if any failed; WriteParametersAsync
                // logs its own errors, so only a failed run command reaches the catch.
                await Task.WhenAll(writes);
            }
            catch(Exception e)
            {
                IoExceptionComeUpEvent?.Invoke(this, EventArgs.Empty);
                Logger.Error(e, "Failed to start forward run.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStartForwardRun, Resources.Jog);
            }
        }

        /// <summary>
        /// Same sequence as StartForwardRun, but writes 1 to the reverse-run command address.
        /// </summary>
        public async void StartReverseRun()
        {
            try
            {
                var writes = new List<Task>();
                foreach(var motor in MultiAxisModel.MotorExtends)
                {
                    if(!motor.IsSelected)
                    {
                        continue;
                    }
                    writes.Add(WriteParametersAsync(motor.AxisNumber));
                    writes.Add(Instances.Adapter.WriteAsync(
                        CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ReverseRunCommand, 1, motor.AxisNumber));
                }
                await Task.WhenAll(writes);
            }
            catch(Exception e)
            {
                IoExceptionComeUpEvent?.Invoke(this, EventArgs.Empty);
                Logger.Error(e, "Failed to start reverse run.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStartReverseRun, Resources.Jog);
            }
        }

        /// <summary>
        /// Any failure logs the device's servo status before showing the error.
        /// </summary>
        public async void StopForwardRun()
        {
            try
            {
                await StopForwardRunAsync(MultiAxisModel.MotorExtends.Where(motor => motor.IsSelected));
            }
            catch(Exception e)
            {
                IoExceptionComeUpEvent?.Invoke(this, EventArgs.Empty);
                Logger.Error(e, $"Failed to stop forward run. Device current status is {CurrentDevice.ServoStatus}");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStopForwardRun, Resources.Jog);
            }
        }

        public async void StopReverseRun()
        {
            try
            {
                await StopReverseRunAsync(MultiAxisModel.MotorExtends.Where(motor => motor.IsSelected));
            }
            catch(Exception e)
            {
                IoExceptionComeUpEvent?.Invoke(this, EventArgs.Empty);
                Logger.Error(e, $"Failed to stop reverse run. Device current status is {CurrentDevice.ServoStatus}");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStopReverseRun, Resources.Jog);
            }
        }

        #region IWindowViewModel

        /// <summary>
        /// Servo off is awaited before the token is cancelled, so monitoring keeps its token until
        /// the disable writes finish; ServoOffAsync catches its own errors, so the cancel still
        /// happens.
        /// </summary>
        public async void Dispose()
        {
            // InitialMotorExtends was subscribed in OnLoaded; removing it stops the list from
            // being rebuilt after the dialog closes.
            Events.ServoConnectedEvent -= InitialMotorExtends;
            Events.ServoConnectedEvent -= Events_ServoConnectedEvent;
            Events.ServoDisConnectedEvent -= Events_ServoDisConnectedEvent;
            MotorExtend.MotorSelectedChangedEvent -= MotorExtend_MotorSelectedChangedEvent;
            if(Model.IsServoOn)
            {
                await ServoOffAsync();
            }
            _cts.Cancel();
        }

        /// <summary>
        /// Order matters: parameter definitions load before the motor list is built and before
        /// parameters are read for an axis.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            try
            {
                // Any failure in this block shows a database error and returns before monitoring
                // starts.
                await Model.InitializeParametersAsync();
                InitialMotorExtends(null, null);
                // Later reconnections rebuild the list, which resets selection to the first motor.
                Events.ServoConnectedEvent += InitialMotorExtends;
            }
            catch(Exception)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError, Resources.Jog);
                return;
            }
            try
            {
                // With no motor given, axis 0 is read; only IOException and DataException are
                // handled here, and other exception types are not caught.
                await Model.ReadParametersAsync(motor?.AxisNumber ?? 0);
            }
            catch(IOException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters, Resources.Jog);
            }
            catch(DataException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError, Resources.Jog);
            }
            // Monitoring on axis 0 starts even when reading parameters failed.
            Model.StartMonitoring(_cts.Token, 0);
        }

        #endregion

        #region Others

        /// <summary>
        /// When every motor is selected, monitoring is left as is; an empty list also matches,
        /// since 0 equals 0.
        /// </summary>
        private async void MotorExtend_MotorSelectedChangedEvent(object sender, EventArgs e)
        {
            var selectedCount = MultiAxisModel.MotorExtends.Count(motor => motor.IsSelected);
            if(selectedCount == MultiAxisModel.MotorExtends.Count)
            {
                return;
            }
            _cts.Cancel();
            foreach(var motor in MultiAxisModel.MotorExtends)
            {
                if(!motor.IsSelected)
                {
                    Model.StartMonitoring(_cts.Token, 0);
                }
            }

            // The fresh token serves only the first selected motor: monitoring moves to its axis,
            // it becomes SelectedMotor and its parameters are read, then the method returns.
            // Example: axes 1, 2 and 3 with 2 and 3 selected move everything to axis 2.
            _cts = new CancellationTokenSource();
            foreach(var motor in MultiAxisModel.MotorExtends)
            {
                if(!motor.IsSelected)
                {
                    continue;
                }
                Model.StartMonitoring(_cts.Token, motor.AxisNumber);
                Model.SelectedMotor = motor;
                await Model.ReadParametersAsync(Model.SelectedMotor.AxisNumber);
                return;
            }
        }

        private void Events_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            Model.ServoEnabled = false;
        }

        /// <summary>
        /// Cancel before replacing, so the previous token is cancelled before monitoring restarts
        /// on axis 0.
        /// </summary>
        private void Events_ServoConnectedEvent(object sender, EventArgs e)
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            Model.StartMonitoring(_cts.Token, 0);
        }

        /// <summary>
        /// Writes run one axis after another; the first failure propagates and the remaining axes
        /// get no stop write.
        /// </summary>
        private async Task StopForwardRunAsync(IEnumerable<MotorExtend> motors)
        {
            foreach(var motor in motors)
            {
                await Instances.Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Jog_RunCommand, 0, motor.AxisNumber);
            }
        }

        /// <summary>
        /// Each parameter is written only when it has a value; all three are sent before any is
        /// awaited. Errors are logged and not rethrown, so the caller still sends the run command
        /// after a failed write.
        /// </summary>
        private async Task WriteParametersAsync(uint axisNumber)
        {
            try
            {
                var writes = new List<Task>();
                if(Model.Pn305.Value.HasValue)
                {
                    // The address is cast to uint for the adapter; the same value goes to
                    // whichever axis the caller passes.
                    writes.Add(Instances.Adapter.WriteAsync((uint)Model.Pn305.Address, Model.Pn305.Value.Value,
                        axisNumber));
                }
                if(Model.Pn306.Value.HasValue)
                {
                    writes.Add(Instances.Adapter.WriteAsync((uint)Model.Pn306.Address, Model.Pn306.Value.Value,
                        axisNumber));
                }
                if(Model.Pn307.Value.HasValue)
                {
                    writes.Add(Instances.Adapter.WriteAsync((uint)Model.Pn307.Address, Model.Pn307.Value.Value,
                        axisNumber));
                }
                await Task.WhenAll(writes);
            }
            catch(Exception e)
            {
                Logger.Error(e, "Write Pn305、Pn306 or  Pn307 failed.");
            }
        }

        /// <summary>
        /// Same pattern as StopForwardRunAsync, for the reverse-run command.
        /// </summary>
        private async Task StopReverseRunAsync(IEnumerable<MotorExtend> motors)
        {
            foreach(var motor in motors)
            {
                await Instances.Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ReverseRunCommand, 0, motor.AxisNumber);
            }
        }

        /// <summary>
        /// Has an event handler signature so it serves both as a direct call and as a
        /// ServoConnectedEvent subscriber. It rebuilds the list with every motor unselected, then
        /// selects the first. Example: three motors select the first entry and set IsMultiAxis
        /// true; one motor sets it false; none leaves nothing selected.
        /// </summary>
        private void InitialMotorExtends(object sender, EventArgs e)
        {
            MultiAxisModel.MotorExtends.Clear();
            foreach(var motor in CurrentDevice.Motors)
            {
                MultiAxisModel.MotorExtends.Add(new MotorExtend
                {
                    AxisNumber = motor.AxisNumber,
                    IsConnected = motor.IsConnected,
                    Name = motor.Name,
                    IsSelected = false
                });
            }
            if(MultiAxisModel.MotorExtends.Count > 0)
            {
                MultiAxisModel.MotorExtends[0].IsSelected = true;
            }
            MultiAxisModel.IsMultiAxis = MultiAxisModel.MotorExtends.Count > 1;
        }

        /// <summary>
        /// With more than one axis selected the user must confirm; Cancel clears every selection
        /// and reselects only the clicked entry, while OK keeps the multi-selection. If param is
        /// not a MotorExtend, Cancel leaves nothing selected.
        /// </summary>
        private void MotorSelectChanged(object param)
        {
            var motorEx = param as MotorExtend;
            if(MultiAxisModel.MotorExtends.Count(m => m.IsSelected) > 1 &&
               !MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning, Resources.MultiAxisSelectTip, "PriraDex V3"))
            {
                MultiAxisModel.MotorExtends.ForEach(m => m.IsSelected = false);
                if(motorEx != null)
                {
                    motorEx.IsSelected = true;
                }
            }
        }

        private async Task ServoOffAsync()
        {
            try
            {
                // The disable write is sent only while ServoStatus is not NotInitialize. IsServoOn is
                // cleared either way.
                if(CurrentDevice.ServoStatus != ServoStatus.NotInitialize)
                {
                    // Disable writes go one axis at a time; a failed write skips the rest and
                    // leaves IsServoOn unchanged, because the catch is reached before it is
                    // cleared.
                    foreach(var motor in MultiAxisModel.MotorExtends)
                    {
                        if(!motor.IsSelected)
                        {
                            continue;
                        }
                        await Instances.Adapter.WriteAsync(
                            CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ServoEnableCommand, 0,
                            motor.AxisNumber);
                    }
                }
                Model.IsServoOn = false;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Failed to servo off.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToServoOff, Resources.Jog);
            }
        }

        /// <summary>
        /// Two checks come before any write: missing main power asks the user, and a device already
        /// in servo on only shows a warning and returns.
        /// </summary>
        private async Task ServoOnAsync()
        {
            try
            {
                if(!CurrentDevice.IsConnectedMainPower)
                {
                    var result = MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning, Resources.ServoUnConnectMainPower, Resources.Jog);
                    if(!result)
                    {
                        return;
                    }
                    Logger.Warn("Servo not connected main power, but the user chooses to continue.");
                }
                if(CurrentDevice.IsServoOn)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DeviceIsServoOn, Resources.Jog);
                    return;
                }

                foreach(var motor in MultiAxisModel.MotorExtends)
                {
                    if(!motor.IsSelected)
                    {
                        continue;
                    }
                    await Instances.Adapter.WriteAsync(
                        CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ServoEnableCommand, 1, motor.AxisNumber);
                }
                // Set only after every selected axis accepted the enable write; a failed write
                // leaves it unchanged and shows an error.
                Model.IsServoOn = true;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Failed to servo on.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToServoOn, Resources.Jog);
            }
        }

        /// <summary>
        /// The flag drops repeated clicks while a toggle is still in progress; both servo methods
        /// catch their own exceptions, so the flag is reset afterwards.
        /// </summary>
        private async void ToggleServoStatus()
        {
            if(_isSwitchingServoStatus)
            {
                return;
            }
            _isSwitchingServoStatus = true;

            try
            {
                // Stop writes go to every motor in the list, selected or not, before the servo
                // state changes.
                StopForwardRunAsync(MultiAxisModel.MotorExtends);
                StopReverseRunAsync(MultiAxisModel.MotorExtends);
            }
            catch(Exception e)
            {
                Logger.Error(e, "Stop forward or reverse run failed.");
            }

            // The branch follows the model's IsServoOn flag, not the device's own servo status.
            if(Model.IsServoOn)
            {
                await ServoOffAsync();
            }
            else
            {
                await ServoOnAsync();
            }
            _isSwitchingServoStatus = false;
        }

        #endregion

        #endregion
    }
}
