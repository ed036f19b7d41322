/*
 * Runs the communication-settings dialog, which either connects to a servo over a serial link or
 * sets up an offline device from a chosen series. On the serial path, Connect opens Adapter and
 * reads the servo number, servo name, per-axis motor names and DSP version. It copies them into
 * the shared CurrentDevice, reports anything missing and fills it with "??", then raises the
 * shared connected and layout events. The offline path builds disconnected motors from the
 * configuration for the selected series instead. OnLoaded and Dispose add and remove the
 * ExitTestModeAsync subscription, so they must be called in pairs. Model.IsConnecting blocks
 * overlapping serial connects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Device.Enumerations;
using IXDELIA.PriraDex.Business.Device.Models;
using IXDELIA.PriraDex.Business.Device.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;

namespace IXDELIA.PriraDex.Business.Device.ViewModels
{
    public partial class CommunicationSettingViewModel : IWindowViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// StopSearching cancels this source; the null-conditional call makes that a no-op while no
        /// source has been set.
        /// </summary>
        private CancellationTokenSource _cts;

        public CommunicationSettingModel Model { get; } = new CommunicationSettingModel();

        public CommunicationSettingViewModel()
        {
            SearchCommand = new RelayCommand(Search);
            ConnectCommand = new RelayCommand(Connect);
            CancelCommand = new RelayCommand(Cancel);
            StopSearchingCommand = new RelayCommand(StopSearching);
        }

        public ICommand CancelCommand { get; }

        public ICommand ConnectCommand { get; }

        public event EventHandler RequestToCloseWindowEvent;

        public ICommand SearchCommand { get; }

        public ICommand StopSearchingCommand { get; }

        public void StopSearching(object param)
        {
            _cts?.Cancel();
            // The flag is set even when there is nothing to cancel, so the model always records
            // that a stop was requested.
            Model.IsStoppingSearch = true;
        }

        public void Dispose()
        {
            PriraDex.Global.Shared.Events.ServoConnectedEvent -= ExitTestModeAsync;
        }

        public void OnLoaded(Motor motor = null)
        {
            // Setting the property to null and then back to its old value makes its setter see two
            // real changes, so anything that reacts to a change of SelectedServoSeries runs again
            // while the final value stays the same.
            var prev = Model.SelectedServoSeries;
            Model.SelectedServoSeries = null;
            Model.SelectedServoSeries = prev;

            // Each call adds one more handler, and Dispose removes only one, so calling OnLoaded
            // twice without Dispose makes the handler run twice per event.
            PriraDex.Global.Shared.Events.ServoConnectedEvent += ExitTestModeAsync;
        }

        /// <summary>
        /// Writes 0 to the enter/exit test-mode address for the axis of the only motor. With more
        /// than one motor it does nothing. With zero motors, First throws, and the catch logs it.
        /// Every exception is caught here because an async void handler has no caller to pass it
        /// to.
        /// </summary>
        private static async void ExitTestModeAsync(object sender, EventArgs e)
        {
            if (CurrentDevice.Motors.Count > 1)
            {
                return;
            }

            try
            {
                var theOnlyMotor = CurrentDevice.Motors.First();
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 0,
                    theOnlyMotor.AxisNumber);
                Logger.Info("Successed to exit test mode.");
            }
            catch (Exception exception)
            {
                Logger.Error(exception,"Failed to exit test mode.");
            }
        }

        /// <summary>
        /// Each value carries two 8-bit characters, high byte first. For example, 0x4142 gives
        /// "AB", and a final register of 0x4100 gives "A" once the trailing NUL characters are
        /// trimmed. Bits above the low 16 are ignored.
        /// </summary>
        private static string ConvertAsciiArrayToString(IEnumerable<int> array)
        {
            var sb = new StringBuilder();
            foreach (var value in array)
            {
                //先获取高8位
                var highByte = (value & 0xFF00) >> 8;
                //再获取低8位
                var lowByte = value & 0x00FF;

#pragma warning disable S1643 // Strings should not be concatenated using '+' in a loop
                sb.Append(Convert.ToChar(highByte));
                sb.Append(Convert.ToChar(lowByte));
#pragma warning restore S1643 // Strings should not be concatenated using '+' in a loop
            }

            return sb.ToString().TrimEnd('\0');
        }

        /// <summary>
        /// Builds motors numbered 0 to axisNumber-1, all disconnected and with empty names. An
        /// axisNumber of 0 gives an empty list.
        /// </summary>
        private static List<Motor> CreateOfflineMotors(uint axisNumber)
        {
            var motors = new List<Motor>();
            for (uint i = 0; i < axisNumber; i++)
            {
                motors.Add(new Motor { AxisNumber = i, IsConnected = false, Name = string.Empty });
            }

            return motors;
        }

        private static async Task<List<Motor>> GetMotors(uint axisNumber)
        {
            // A motor is marked connected only after its own name read succeeds. If one read
            // throws, the catch below skips all later axes, which keep empty names, and
            // CheckLostInfo later reports those names as missing.
            var motors = CreateOfflineMotors(axisNumber);
            try
            {
                if (motors.Count > 0)
                {
                    // Each axis name occupies a fixed 21-register block (Device_Axis0MotorNameStartAddress
                    // to Device_Axis0MotorNameEndAddress for axis 0, then consecutive blocks). Only the
                    // first six axes are read; any further motors keep an empty name and stay
                    // disconnected.
                    motors[0].Name = await GetStringFromTo(ConstantValues.Device_Axis0MotorNameStartAddress, ConstantValues.Device_Axis0MotorNameEndAddress);
                    motors[0].IsConnected = true;
                }

                if (motors.Count > 1)
                {
                    motors[1].Name = await GetStringFromTo(ConstantValues.Device_Axis1MotorNameStartAddress, ConstantValues.Device_Axis1MotorNameEndAddress);
                    motors[1].IsConnected = true;
                }

                if (motors.Count > 2)
                {
                    motors[2].Name = await GetStringFromTo(ConstantValues.Device_Axis2MotorNameStartAddress, ConstantValues.Device_Axis2MotorNameEndAddress);
                    motors[2].IsConnected = true;
                }

                if (motors.Count > 3)
                {
                    motors[3].Name = await GetStringFromTo(ConstantValues.Device_Axis3MotorNameStartAddress, ConstantValues.Device_Axis3MotorNameEndAddress);
                    motors[3].IsConnected = true;
                }

                if (motors.Count > 4)
                {
                    motors[4].Name = await GetStringFromTo(ConstantValues.Device_Axis4MotorNameStartAddress, ConstantValues.Device_Axis4MotorNameEndAddress);
                    motors[4].IsConnected = true;
                }

                if (motors.Count > 5)
                {
                    motors[5].Name = await GetStringFromTo(ConstantValues.Device_Axis5MotorNameStartAddress, ConstantValues.Device_Axis5MotorNameEndAddress);
                    motors[5].IsConnected = true;
                }
            }
            catch
            {
                // ignored
            }

            return motors;
        }

        /// <summary>
        /// Turns any read failure into an empty name instead of an exception, so Connect goes on
        /// and CheckLostInfo reports the name as missing.
        /// </summary>
        private static async Task<string> GetServoName()
        {
            try
            {
                return await GetStringFromTo(ConstantValues.Device_ServoNameStartAddress, ConstantValues.Device_ServoNameEndAddress);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to get servo name.");
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取绝对值驱动器的轴数
        /// </summary>
        private uint GetAbsoulteAxisCount()
        {
            // Only the AbsolutePowerLineCommunication series gets a count from the servo name;
            // every other series returns 0, and Connect then uses the configured axis number. The
            // count is the number of non-overlapping "10" matches in the text after the first '-'.
            // For example, "X-1010-Y" gives 2. If that text has no match, or there is no '-', the
            // whole name is searched instead.
            if (Model.SelectedDevice.ServoNumber.Series == ServoSeries.AbsolutePowerLineCommunication)
            {
                var count = 0;
                var version = Model.SelectedDevice.ServoName;
                var splits = version.Split('-');
                if (splits.Length >= 2)
                {
                    count = System.Text.RegularExpressions.Regex.Matches(splits[1], "(10)").Count;
                }
                if (count == 0)
                {
                    count = System.Text.RegularExpressions.Regex.Matches(version, "(10)").Count;
                }
                return (uint) count;
            }
            return 0;
        }

        /// <summary>
        /// Performs three sequential reads of series, sub-series and parameter version. An
        /// IOException is logged and rethrown, and other exceptions pass through unlogged. In both
        /// cases Connect's inner catch closes the adapter.
        /// </summary>
        private static async Task<ServoNumber> GetServoNumber()
        {
            try
            {
                var series = await Adapter.ReadAsync(ConstantValues.Device_ServoNumberSeriesAddress, 0);
                var subSeries = await Adapter.ReadAsync(ConstantValues.Device_ServoNumberSubSeriesAddress, 0);
                var parametersVersion = await Adapter.ReadAsync(ConstantValues.Device_ServoNumberVersionAddress, 0);

                return new ServoNumber(series, subSeries, parametersVersion);
            }
            catch (IOException exception)
            {
                Logger.Error(exception, "Failed to get driver number");
                throw;
            }
        }

        private static async Task<string> GetStringFromTo(uint startAddress, uint endAddress)
        {
            // The range is inclusive at both ends, so start 100 and end 120 read 21 registers.
            var array = await Adapter.ReadFromAsync(startAddress, endAddress - startAddress + 1, 0);
            return ConvertAsciiArrayToString(array);
        }

        private void Cancel()
        {
            // Only asks the view to close the window; the adapter and CurrentDevice are left as
            // they are.
            RequestToCloseWindowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An async void command: any exception that escapes the inner handling is logged by the
        /// outer catch, so nothing is raised to the caller.
        /// </summary>
        private async void Connect()
        {
            try
            {
                var type = Model.CommunicationType;
                switch (type)
                {
                    case CommunicationType.Serial:
                        // Awaits below let a second click run while the first is still reading;
                        // this check turns that second run away. Because it returns before the
                        // flag is set, the first run still owns resetting it.
                        if (Model.IsConnecting)
                        {
                            Logger.Warn("Cann't connect to the servo, because there is a connecting already.");
                            return;
                        }

                        Model.IsConnecting = true;
                        if (Model.Devices.Count <= 0)
                        {
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.CannotFindDrivers, Resources.CommunicationSetting);
                        }
                        else if (Model.SelectedDevice == null)
                        {
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.PleaseSelectADriver, Resources.CommunicationSetting);
                        }
                        else
                        {
                            try
                            {
                                // The selected device's slave address must go into the
                                // configuration before SetConfiguration and Open, so that every
                                // following read targets that device.
                                Model.Configuration.SlaveAddress = Model.SelectedDevice.SlaveAddress;
                                Adapter.SetConfiguration(Model.Configuration);
                                Adapter.Open();
                                var number = await GetServoNumber();
                                Model.SelectedDevice.ServoNumber = number;
                                // The configuration has to be resolved here because the axis-count
                                // fallback on the next lines reads its AxisInfomation.Number.
                                Model.SelectedDevice.ServoConfiguration = ServoConfigurationProvider.GetServoConfiguration(number);

                                Model.SelectedDevice.ServoName = await GetServoName();
                                // GetAbsoulteAxisCount parses ServoName, so it only gives a result
                                // after the name has been read above.
                                var count = GetAbsoulteAxisCount() > 0 ? GetAbsoulteAxisCount() : Model.SelectedDevice.ServoConfiguration.AxisInfomation.Number;
                                Model.SelectedDevice.Motors = await GetMotors(count);
                                Model.SelectedDevice.DeviceSoftwareVersion = await Global.Shared.Methods.GetFormattedDspVersionAsync();
                                // CurrentDevice is updated only after every read has returned. If
                                // any read throws, the catch closes the adapter and the shared
                                // device keeps its earlier values.
                                CurrentDevice.ServoName = Model.SelectedDevice.ServoName;
                                CurrentDevice.ServoNumber = Model.SelectedDevice.ServoNumber;
                                CurrentDevice.ServoConfiguration = Model.SelectedDevice.ServoConfiguration;
                                CurrentDevice.Motors = Model.SelectedDevice.Motors;
                                CurrentDevice.DeviceSoftwareVersion = Model.SelectedDevice.DeviceSoftwareVersion;
                                CurrentDevice.ServoStatus = ServoStatus.Connected;
                                CurrentDevice.IsServoOn = false;
                                CurrentDevice.IsSampling = false;
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Cannot read driver and motor name.");
                                Adapter.Close();
                                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.CannotConnectToServoTip, Resources.CommunicationSetting);
                                Model.IsConnecting = false;
                                return;
                            }

                            // Checks the values just copied into CurrentDevice. If the user
                            // declines, StopConnect closes the adapter and marks the device
                            // Disconnected, even though CurrentDevice already holds the new
                            // values.
                            var lostInfo = CheckLostInfo();
                            if (!string.IsNullOrEmpty(lostInfo))
                            {
                                Logger.Error($"Some info lost: {lostInfo}.");
                                if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warn,
                                    string.Format(Resources.CannotGetInfo, lostInfo), Resources.CommunicationSetting))
                                {
                                    StopConnect();
                                    return;
                                }
                                Logger.Warn("Some info lost, but user choose to continue.");
                            }

                            // This must run after CheckLostInfo, because replacing blank values
                            // with "??" first would hide them from the check.
                            ProcessLostInfo();
                            // Open panels can refuse the reconnect; a false result undoes the
                            // connection through StopConnect.
                            var result = Global.Shared.Events.RequestToCloseAllPanelsWhenReconnect(this, EventArgs.Empty);
                            if (result == false)
                            {
                                StopConnect();
                                return;
                            }

                            // Raised only after every read has succeeded and both the user prompt
                            // and the panel veto have been passed.
                            Global.Shared.Events.ServoConnected(this);
                            RequestToCloseWindowEvent?.Invoke(this, EventArgs.Empty);
                        }

                        // Also reached after the "no drivers" and "no selection" messages, so the
                        // flag is reset on those paths too.
                        Model.IsConnecting = false;
                        break;
                    case CommunicationType.Offline:
                        // The offline path uses no adapter; it only asks the open panels first and
                        // stops quietly if they refuse.
                        var result2 = Global.Shared.Events.RequestToCloseAllPanelsWhenReconnect(this, EventArgs.Empty);
                        if (result2 == false)
                        {
                            return;
                        }

                        if (Model.SelectedServoSeries != null)
                        {
                            var servoNumber = new ServoNumber((int) Model.SelectedServoSeries);
                            CurrentDevice.ServoNumber = SelectOfflineConfigurationNumber(servoNumber);
                            CurrentDevice.ServoConfiguration = ServoConfigurationProvider.GetServoConfiguration(servoNumber);
                            // Offline motors all come from the configuration's axis count, so they
                            // are disconnected and nameless.
                            CurrentDevice.Motors = CreateOfflineMotors(CurrentDevice.ServoConfiguration.AxisInfomation.Number);
                            CurrentDevice.ServoStatus = ServoStatus.Offline;
                            Global.Shared.Events.CreateOfflineSeries(this, Model.SelectedServoSeries.Value);
                            RequestToCloseWindowEvent?.Invoke(this, EventArgs.Empty);

                            // 关闭其他非参数窗体
                            Global.Shared.Events.RequestToCloseAllWindows(this, EventArgs.Empty);
                        }
                        else
                        {
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Warn, Resources.PleaseSelectADriver, Resources.CommunicationSetting);
                        }

                        break;
                    default:
                        // Caught by the outer catch and only logged; UpdateLayout is then not
                        // raised.
                        throw new ArgumentOutOfRangeException();
                }

                // Runs after each serial attempt that reaches the end of the switch, error
                // messages included. Paths that return early skip it.
                Global.Shared.Events.UpdateLayout(this);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Unexpect exception.");
            }
        }

        /// <summary>
        /// Fills in fixed sub-series and version values for offline use. ACOnlineOffline gets 3 and
        /// 3, AbsolutePowerLineCommunication gets sub-series 1007, and other series come back
        /// unchanged.
        /// </summary>
        private ServoNumber SelectOfflineConfigurationNumber(ServoNumber servoNumber)
        {
            if (servoNumber.Series == ServoSeries.ACOnlineOffline)
            {
                servoNumber.SubSeries = 3;
                servoNumber.ParametersVersion = 3;
            }
            else if (servoNumber.Series == ServoSeries.AbsolutePowerLineCommunication)
            {
                servoNumber.SubSeries = 1007;
            }

            return servoNumber;
        }

        /// <summary>
        /// Used when a connection has opened but the user or a panel refuses it afterwards; closes
        /// the adapter and clears the connecting flag.
        /// </summary>
        private void StopConnect()
        {
            Adapter.Close();
            CurrentDevice.ServoStatus = ServoStatus.Disconnected;
            Model.IsConnecting = false;
        }

        private static string CheckLostInfo()
        {
            // Joins the names of the missing items with "、" and then removes the trailing
            // separator. For example, a missing servo name and missing motor names give
            // "<ServoNames>、<MotorNames>", and nothing missing gives an empty string.
            var info = "";

            if (string.IsNullOrEmpty(CurrentDevice.ServoName))
            {
                info += Resources.ServoNames + "、";
            }

            if (string.IsNullOrEmpty(CurrentDevice.ServoNumber.ToString()))
            {
                info += Resources.ServoVersion + "、";
            }

            // A null motor entry counts as a missing name here as well.
            if (CurrentDevice.Motors.Any(c => string.IsNullOrEmpty(c?.Name)))
            {
                info += Resources.MotorNames + "、";
            }

            // A version of "??" counts as missing, the same as null or empty.
            if (string.IsNullOrEmpty(CurrentDevice.DeviceSoftwareVersion) || CurrentDevice.DeviceSoftwareVersion == "??")
            {
                info += Resources.DeviceSoftwareVersion + "、";
            }

            if (!string.IsNullOrEmpty(info))
            {
                var index = info.LastIndexOf("、", StringComparison.Ordinal);
                info = info.Remove(index, 1);
            }

            return info;
        }

        /// <summary>
        /// Writes "??" only into fields that are null or empty. ServoNumber is not touched, and
        /// null motor entries are skipped.
        /// </summary>
        private static void ProcessLostInfo()
        {
            if (string.IsNullOrEmpty(CurrentDevice.ServoName))
            {
                CurrentDevice.ServoName = "??";
            }

            if (string.IsNullOrEmpty(CurrentDevice.DeviceSoftwareVersion))
            {
                CurrentDevice.DeviceSoftwareVersion = "??";
            }

            foreach (var motor in CurrentDevice.Motors)
            {
                if (motor != null && string.IsNullOrEmpty(motor.Name))
                {
                    motor.Name = "??";
                }
            }
        }
    }
}
