/*
 * Loads the connected servo's monitor parameters into the shared MonitorModel.Items, restores each
 * item's monitoring flag from a user XML file, and polls the adapter about once a second to
 * refresh item values. A servo-connected event stops polling, reloads items from the database, and
 * applies saved settings or creates default ones. It restarts polling only if the dock panel is
 * visible. A disconnect or application exit writes the current flags back to the XML file, clears
 * the items and stops polling, and panel visibility changes start or stop polling. _cts and
 * _monitoringTask are shared between StartMonitoring and StopMonitoringAsync, and each stop swaps
 * in a fresh token source for the next start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using IXDELIA.PriraDex.Business.Monitor.Converters;
using IXDELIA.PriraDex.Business.Monitor.Models;
using IXDELIA.PriraDex.Business.Monitor.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;

namespace IXDELIA.PriraDex.Business.Monitor.ViewModels;

/// <summary>
/// Subscribes to the global events in the constructor and removes the same handlers in Dispose, so
/// instances that are not disposed stay reachable through the static events.
/// </summary>
public class MainPanelViewModel : IViewModel, IDisposable
{
    /// <summary>
    /// ResetMonitorItems uses this to check whether parameter data exists for the device's servo
    /// number and to load the parameter definitions.
    /// </summary>
    private readonly MonitorParametersProvider _provider;
    /// <summary>
    /// Token source for the current polling loop. StopMonitoringAsync cancels it and replaces it,
    /// so a token taken from it afterwards is cancelled only by the next stop.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// The loop started by StartMonitoring. StopMonitoringAsync awaits it, so a stop finishes only
    /// after the loop has left its while body.
    /// </summary>
    private Task _monitoringTask;

    /// <summary>
    /// Kept so Dispose can remove the external handler it was given.
    /// </summary>
    private EventHandler _servoConnectedEventHandler;

    public MainPanelViewModel()
    {
        // Settings are read before any event is subscribed, so the connected handler always sees
        // whatever this load produced in MonitorModel.UserConfiguration.
        ReadUserSettings();
        _provider = new MonitorParametersProvider();
        Events.ServoConnectedEvent += Global_ServoConnectedEvent;
        Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
        Events.ApplicationExitEvent += Ui_ApplicationExitEvent;
        // The disconnect handler also runs on exit, so the current monitoring flags are saved to
        // the XML file just as on a servo disconnect.
        Events.ApplicationExitEvent += Global_ServoDisConnectedEvent;
        Events.MonitorDockPanelIsVisibleChangedEvent += Ui_MonitorDockPanelIsVisibleChangedEvent;
    }

    /// <summary>
    /// Removing before adding stops the same delegate from being attached twice. The field is
    /// overwritten, so Dispose removes only the most recently set handler.
    /// </summary>
    public void SetServoConnectedEventHandler(EventHandler handler)
    {
        _servoConnectedEventHandler = handler;
        Events.ServoConnectedEvent -= _servoConnectedEventHandler;
        Events.ServoConnectedEvent += _servoConnectedEventHandler;
    }

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Declared async void, so callers such as Ui_ApplicationExitEvent do not wait for it. The
    /// unsubscriptions below run only after the polling loop has ended.
    /// </summary>
    public async void Dispose()
    {
        await StopMonitoringAsync();
        Events.ServoConnectedEvent -= Global_ServoConnectedEvent;
        Events.ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
        Events.ApplicationExitEvent -= Ui_ApplicationExitEvent;
        Events.ApplicationExitEvent -= Global_ServoDisConnectedEvent;
        Events.MonitorDockPanelIsVisibleChangedEvent -= Ui_MonitorDockPanelIsVisibleChangedEvent;
        Events.ServoConnectedEvent -= _servoConnectedEventHandler;
    }

    public void OnLoaded(Motor motor = null)
    {
        // With several motors, data items are grouped by axis, and IO items are grouped by axis
        // and then by parent. With one motor, IO items are grouped by parent only.
        if (Instances.CurrentDevice.Motors.Count > 1)
        {
            SetDataItemsGroupDescriptions();
            SetIoItemsGroupDescriptions(true);
        }
        else
        {
            SetIoItemsGroupDescriptions(false);
        }
    }

    public void SetDataItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
    {
        // Replaces the whole collection on the shared model instead of appending to it like the
        // private overload below.
        MonitorModel.DataItemsGroupDescriptionsForMainPanel = groupDescriptions;
    }

    public void SetIoItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
    {
        MonitorModel.IoItemsGroupDescriptionsForMainPanel = groupDescriptions;
    }

    private void Ui_ApplicationExitEvent(object sender, EventArgs e)
    {
        Dispose();
    }

    /// <summary>
    ///     Read data from XML file and store data to userConfiguration.
    /// </summary>
    private void ReadUserSettings()
    {
        // An InvalidOperationException leaves the configuration null, which ReadMinitorSettings
        // treats as "no settings", so defaults are written on the next connect. Any other
        // exception is logged and leaves the previous value in place.
        try
        {
            MonitorModel.UserConfiguration =
                Methods.DeserializeXmlFileToObject<UserConfiguration>(MonitorModel.ProjectionXmlPath);
        }
        catch (InvalidOperationException)
        {
            MonitorModel.UserConfiguration = null;
        }
        catch (Exception e)
        {
            Logger.Error($"Read UserSettings failed.{e.Message}");
        }
    }

    /// <summary>
    ///     Add groupDescriptions to MonitorModel.DataItemsGroupDescriptionsForMainPanel.
    /// </summary>
    private void SetDataItemsGroupDescriptions()
    {
        // Appends to the existing collection, so the grouping is by axis number with
        // GroupConverter producing the group key.
        MonitorModel.DataItemsGroupDescriptionsForMainPanel.Add(new PropertyGroupDescription
        {
            Converter = new GroupConverter(), PropertyName = nameof(MonitorParameter.AxisNumber)
        });
    }

    /// <summary>
    ///     Add groupDescriptions to MonitorModel.IoItemsGroupDescriptionsForMainPanel.
    /// </summary>
    private void SetIoItemsGroupDescriptions(bool isMultiAxis)
    {
        if (isMultiAxis)
        {
            MonitorModel.IoItemsGroupDescriptionsForMainPanel.Add(new PropertyGroupDescription
            {
                Converter = new GroupConverter(),
                PropertyName = nameof(MonitorParameter.AxisNumber)
            });
        }

        // Applied for both single- and multi-axis devices, and always after the axis grouping, so
        // parent groups nest inside axis groups.
        MonitorModel.IoItemsGroupDescriptionsForMainPanel.Add(new PropertyGroupDescription
        {
            Converter = new ParentNameConverter(),
            PropertyName = nameof(MonitorParameter.Parent)
        });
    }

    /// <summary>
    ///     Create userConfiguration instance and save data to itself.
    /// </summary>
    private void WriteDefaultMonitorSettings()
    {
        // Used when nothing usable was read. The new configuration replaces the in-memory one and
        // holds only the current device's entry.
        var userConfiguration = new UserConfiguration();
        MonitorModel.UserConfiguration = userConfiguration;
        AddMonitorConfiguration(userConfiguration);
    }

    /// <summary>
    ///     Add MonitorConfiguration into userConfiguration.MonitorConfigurations.
    /// </summary>
    private void AddDefaultMonitorSettings()
    {
        // Used when saved configurations exist but none matches the current device name. The new
        // entry is appended, so other devices' entries are kept.
        AddMonitorConfiguration(MonitorModel.UserConfiguration);
    }

    /// <summary>
    ///     Add MonitorConfiguration into userConfiguration.MonitorConfigurations.
    /// </summary>
    private void AddMonitorConfiguration(UserConfiguration userConfiguration)
    {
        // Holds the addresses already added, giving one setting per address. The first item wins
        // and supplies the axis number, so with two axes sharing address 8192 only the first axis
        // gets a setting.
        var list = new List<int>();
        var configuration = new MonitorConfiguration { Device = Instances.CurrentDevice.ServoName };
        foreach (var monitorParameter in MonitorModel.Items)
        {
            if (list.Contains(monitorParameter.Address))
            {
                continue;
            }

            list.Add(monitorParameter.Address);
            configuration.MonitorSettings.Add(new MonitorSetting
            {
                Address = monitorParameter.Address,
                IsMonitoring = true,
                AxisNumber = monitorParameter.AxisNumber
            });
        }

        userConfiguration.MonitorConfigurations.Add(configuration);
        // The directory is the path up to the last backslash, e.g. C:\a\b\cfg.xml gives C:\a\b. A
        // path with no backslash makes LastIndexOf return -1, and Substring then throws.
        if (!Directory.Exists(
                MonitorModel.ProjectionXmlPath.Substring(0, MonitorModel.ProjectionXmlPath.LastIndexOf('\\'))))
        {
            Directory.CreateDirectory(
                MonitorModel.ProjectionXmlPath.Substring(0, MonitorModel.ProjectionXmlPath.LastIndexOf('\\')));
        }

        // Writes the whole user configuration, including every other device's entry, over the
        // file.
        Methods.SerializeObjectToXml(userConfiguration, MonitorModel.ProjectionXmlPath);
    }

    /// <summary>
    ///     Clear monitor Items.
    /// </summary>
    private void ClearMonitorItems()
    {
        // Items is bound to the UI, so it is cleared on the dispatcher thread. Invoke blocks until
        // the clear has run.
        Application.Current.Dispatcher.Invoke(() => { MonitorModel.Items.Clear(); });
    }

    /// <summary>
    /// Order matters: polling is stopped first, so the loop is not reading Items while they are
    /// reloaded, and settings are applied only after the reload has filled Items.
    /// </summary>
    private async void Global_ServoConnectedEvent(object sender, EventArgs e)
    {
        try
        {
            var existCurrentDevice = false;
            await StopMonitoringAsync();
            await ResetMonitorItems();

            // A false result means no configurations or a read failure, and defaults are written.
            // A true result with existCurrentDevice still false means only other devices were
            // saved.
            if (!ReadMinitorSettings(ref existCurrentDevice))
            {
                WriteDefaultMonitorSettings();
            }
            else if (!existCurrentDevice)
            {
                AddDefaultMonitorSettings();
            }

            // 只有界面已经打开，才启动监控，否则，会在UI打开时，启动监控
            if (Instances.IsMonitorDockPanelVisible)
            {
                // Uses the token of the source that StopMonitoringAsync has just created, so this
                // loop is not started already cancelled.
                StartMonitoring(_cts.Token);
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, ex.Message, Resources.Monitor);
        }
    }

    private async void Global_ServoDisConnectedEvent(object sender, EventArgs e)
    {
        try
        {
            var target = new List<string>();
            // Returns without saving when there are no items, for example when exit follows a
            // disconnect that already cleared them.
            if (MonitorModel.Items.Count == 0)
            {
                return;
            }

            // If no entry matches the device name, the settings list is built but not stored, and
            // the file is still rewritten. A null UserConfiguration throws here and the exception
            // is only logged.
            var monitorConfiguration = MonitorModel.UserConfiguration.MonitorConfigurations.FirstOrDefault(p =>
                p.Device == Instances.CurrentDevice.ServoName);
            var monitorSettings = new List<MonitorSetting>();
            foreach (var monitorParameter in MonitorModel.Items)
            {
                // The deduplication key combines axis and address, e.g. axis 1, address 8192 gives
                // "1_8192", so each axis keeps its own flag.
                var targetString = $"{monitorParameter.AxisNumber}_{monitorParameter.Address}";
                if (target.Contains(targetString))
                {
                    continue;
                }

                monitorSettings.Add(new MonitorSetting
                {
                    Address = monitorParameter.Address,
                    AxisNumber = monitorParameter.AxisNumber,
                    IsMonitoring = monitorParameter.IsMonitoring
                });
                target.Add(targetString);
            }

            if (monitorConfiguration != null)
            {
                monitorConfiguration.MonitorSettings = monitorSettings;
            }

            Methods.SerializeObjectToXml(MonitorModel.UserConfiguration, MonitorModel.ProjectionXmlPath);
            ClearMonitorItems();
            await StopMonitoringAsync();
        }
        catch (Exception)
        {
            Logger.Error("Error appeared when disconnecting to servo");
        }
    }

    /// <summary>
    /// Returns true whenever the configuration list is non-empty, even if no device matched, and
    /// existCurrentDevice reports whether one did. It returns false on an empty list or on an
    /// exception.
    /// </summary>
    private bool ReadMinitorSettings(ref bool existCurrentDevice)
    {
        try
        {
            var userConfiguration = MonitorModel.UserConfiguration;
            if (userConfiguration?.MonitorConfigurations == null || userConfiguration?.MonitorConfigurations.Count == 0)
            {
                return false;
            }

            foreach (var configuration in userConfiguration?.MonitorConfigurations)
            {
                if (!configuration.Device.Equals(Instances.CurrentDevice.ServoName))
                {
                    continue;
                }

                existCurrentDevice = true;
                foreach (var monitorSetting in configuration.MonitorSettings)
                {
                    foreach (var motorParameter in MonitorModel.Items)
                    {
                        // Only the first item matching both axis and address takes the saved flag.
                        // Saved settings with no matching item are ignored.
                        if (motorParameter.AxisNumber != monitorSetting.AxisNumber ||
                            motorParameter.Address != monitorSetting.Address)
                        {
                            continue;
                        }

                        motorParameter.IsMonitoring = monitorSetting.IsMonitoring;
                        break;
                    }
                }
            }

            return true;
        }
        catch (Exception)
        {
            Logger.Error("Read Monitor setting XML file failed.");
        }

        return false;
    }

    private async Task ResetMonitorItems()
    {
        try
        {
            // Dispatcher.Invoke with an async lambda returns that lambda's Task. Awaiting it waits
            // for the whole load, including the provider calls, and lets the lambda's exceptions
            // reach the catch below.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                MonitorModel.Items.Clear();
                // When data is missing, the user is told and Items stays empty, so polling then
                // reads no addresses.
                if (!_provider.CheckIfDataExist(Instances.CurrentDevice?.ServoNumber))
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseNotFoundTip,
                        Resources.Monitor);
                }
                else if (Instances.CurrentDevice != null)
                {
                    foreach (var motor in Instances.CurrentDevice.Motors)
                    {
                        // The list is requested once per motor, and each item is tagged with that
                        // motor's axis number before it is added.
                        var monitorParameters = await
                            _provider.GetItemsAsync<MonitorParameter>(Instances.CurrentDevice?.ServoNumber);
                        monitorParameters.Sort();
                        // Sets up the Parent and Children links that the combine and bit passes in
                        // StartMonitoring read from.
                        monitorParameters.LinkParentAndChildren();
                        foreach (var monitorParameter in monitorParameters)
                        {
                            monitorParameter.AxisNumber = motor.AxisNumber;
                            MonitorModel.Items.Add(monitorParameter);
                        }
                    }
                }
            });
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to load monitor parameters.");
            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseErrorTip, Resources.Monitor);
        }
    }

    /// <summary>
    /// Runs on the thread pool. Each iteration reads every item address for each motor and then
    /// makes four passes in order. Bit-bound command items come first, then command values, which
    /// for the combine methods are built from the first pass's child values. IO words come next,
    /// and then IO bits, which are taken from their parent's word set in the third pass.
    /// </summary>
    private void StartMonitoring(CancellationToken token)
    {
        _monitoringTask = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Built from every item, so addresses repeat across axes. FindIndex below
                    // returns the first match, which relies on result being in the same order as
                    // indices.
                    var indices = new List<uint>(MonitorModel.Items.Select(x => (uint)x.Address));
                    foreach (var motor in Instances.CurrentDevice.Motors)
                    {
                        var result = await Instances.Adapter.ReadAsync(indices, motor.AxisNumber, token);
                        // A null result skips all four passes for that motor, and its items keep
                        // their previous values.
                        if (result != null)
                        {
                            // 先记载绑定位的值，在计算出相应数值
                            foreach (var monitorParameter in MonitorModel.Items)
                            {
                                if (monitorParameter.AxisNumber == motor.AxisNumber &&
                                    monitorParameter.Type == MonitorParameterType.Command && monitorParameter.SubNo != null)
                                {
                                    var targetAddress =
                                        indices.FindIndex(a => (long)a == monitorParameter.Address);

                                    monitorParameter.Int64Value = result[targetAddress];
                                    if (monitorParameter.AndBy != null)
                                    {
                                        // AndBy masks the value, e.g. 0x1234 & 0x00FF gives
                                        // 0x0034.
                                        monitorParameter.Int64Value = monitorParameter.Int64Value & monitorParameter.AndBy.Value; // bit位数值计算
                                    }
                                }
                            }

                            // 计算值
                            foreach (var monitorParameter in MonitorModel.Items)
                            {
                                if (monitorParameter.AxisNumber == motor.AxisNumber &&
                                    monitorParameter.Type == MonitorParameterType.Command && monitorParameter.SubNo == null)
                                {
                                    // Combine cases need their children's values to be non-null.
                                    // Otherwise the parent keeps the value it had before.
                                    switch (monitorParameter.CalculateMethod)
                                    {
                                        case RawValueCalculateMethod.None:
                                            var index =
                                                indices.FindIndex(a => (long)a == monitorParameter.Address);
                                            if (index != -1)
                                            {
                                                monitorParameter.Int64Value = result[index]; // 普通值计算
                                            }

                                            break;
                                        case RawValueCalculateMethod.Combine8BitsInOne16Bits:
                                            if (monitorParameter.Children.Count == 2 && monitorParameter.Children[0].Int64Value != null && monitorParameter.Children[1].Int64Value != null)
                                            {
                                                // 高低8位组成一个16bit的数
                                                monitorParameter.Int64Value = 10000 * monitorParameter.Children[1].Int64Value +
                                                                                      monitorParameter.Children[0].Int64Value;
                                            }

                                            break;
                                        case RawValueCalculateMethod.Combine2x16BitsIn32Bits:
                                            if (monitorParameter.Children.Count == 2 && monitorParameter.Children[0].Int64Value != null && monitorParameter.Children[1].Int64Value != null)
                                            {
                                                // 高低2个16位bit组成32位的数
                                                monitorParameter.Int64Value =
                                                    Methods.CombineTwo16Bits((ushort)monitorParameter.Children[1].Int64Value!.Value,
                                                        (ushort)monitorParameter.Children[0].Int64Value!.Value);
                                            }

                                            break;
                                        case RawValueCalculateMethod.Combine4x16BitsIn64Bits:
                                            if (monitorParameter.Children.Count ==  4 && monitorParameter.Children[0].Int64Value != null && monitorParameter.Children[1].Int64Value != null && monitorParameter.Children[2].Int64Value != null && monitorParameter.Children[3].Int64Value != null)
                                            {
                                                // 高低4个16位bit组成64位的数
                                                monitorParameter.Int64Value =
                                                    Methods.CombineFour16Bits((ushort)monitorParameter.Children[3].Int64Value!.Value,
                                                        (ushort)monitorParameter.Children[2].Int64Value!.Value, (ushort)monitorParameter.Children[1].Int64Value!.Value,
                                                        (ushort)monitorParameter.Children[0].Int64Value!.Value);
                                            }

                                            break;
                                        default:
                                            // An unknown method throws, the rest of this iteration
                                            // is skipped, and the catch below decides whether the
                                            // loop continues.
                                            throw new ArgumentOutOfRangeException();
                                    }

                                    // The null check is needed because the combine cases can leave
                                    // Int64Value unset.
                                    if (monitorParameter.Int64Value != null && monitorParameter.AndBy != null)
                                    {
                                        monitorParameter.Int64Value = monitorParameter.Int64Value & monitorParameter.AndBy.Value; // bit位数值计算
                                    }
                                }
                            }

                            // 下面根据主站值，计算出信道内的数据值
                            foreach (var monitorParameter in MonitorModel.Items)
                            {
                                if (monitorParameter.AxisNumber == motor.AxisNumber &&
                                    monitorParameter.Type == MonitorParameterType.Io && monitorParameter.SubNo == null)
                                {
                                    var targetAddress =
                                        indices.FindIndex(a => (long)a == monitorParameter.Address);
                                    // IO words take the raw read value directly, and the bit pass
                                    // below depends on it.
                                    monitorParameter.Int64Value = result[targetAddress];
                                    if (monitorParameter.AndBy != null)
                                    {
                                        monitorParameter.Int64Value = monitorParameter.Int64Value & monitorParameter.AndBy.Value; // bit位数值计算
                                    }
                                }
                            }

                            // 下面计算Io类中bit位的数值
                            foreach (var monitorParameter in MonitorModel.Items)
                            {
                                if (monitorParameter.AxisNumber != motor.AxisNumber ||
                                    monitorParameter.Type != MonitorParameterType.Io || monitorParameter.SubNo == null)
                                {
                                    continue;
                                }

                                // A bit item is updated only when its parent is a MonitorParameter
                                // with a value from this or an earlier read. Otherwise it keeps
                                // its old value.
                                if (monitorParameter.Parent is not MonitorParameter parent)
                                {
                                    continue;
                                }

                                if (parent.Int64Value == null)
                                {
                                    continue;
                                }

                                var targetValue =
                                    (uint)parent.Int64Value.Value;
                                var bitValue = targetValue.GetNumberBit(monitorParameter.SubNo.Value,
                                    monitorParameter.DataType.ToBase()); // bit位数值计算
                                monitorParameter.Int64Value = bitValue;
                                if (monitorParameter.AndBy != null)
                                {
                                    monitorParameter.Int64Value = monitorParameter.Int64Value & monitorParameter.AndBy.Value; // bit位数值计算
                                }
                            }
                        }
                    }

                    // Cancellation throws here. The catch logs it, and the while condition then
                    // ends the loop if the device is still connected.
                    await Task.Delay(TimeSpan.FromSeconds(1), token);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error occurred while monitoring parameters.");
                    // 异常中断，防止一直监控找不到的实际参数
                    if (Instances.CurrentDevice.ServoStatus != ServoStatus.Connected)
                    {
                        Logger.Info("Get monitor parameters value failed, and current device not online, so exit monitoring.");
                        break;
                    }
                }
            }
        }, token);
    }

    private async Task StopMonitoringAsync()
    {
        // Cancels, then replaces the source before awaiting, so a StartMonitoring that runs
        // meanwhile gets an uncancelled token. _monitoringTask is not cleared, so a later stop
        // awaits the finished task again and returns at once.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        if (_monitoringTask != null)
        {
            await _monitoringTask;
        }
    }

    /// <summary>
    /// True starts polling and false stops it. StartMonitoring only schedules the loop, so errors
    /// raised inside the loop are logged there and do not reach these catches.
    /// </summary>
    private async void Ui_MonitorDockPanelIsVisibleChangedEvent(object sender, bool e)
    {
        if (e)
        {
            try
            {
                StartMonitoring(_cts.Token);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, ex.Message, Resources.Monitor);
            }
        }

        else
        {
            try
            {
                await StopMonitoringAsync();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, ex.Message, Resources.Monitor);
            }
        }
    }
}
