/*
 * Runs an oscilloscope panel for the connected servo, from setup through sampling to saving. It
 * fills each channel's parameter and data-type choices from a database provider, then writes the
 * trigger mode, the sample-parameter addresses, the threshold and the period to the servo through
 * Adapter. It then starts sampling, polls until the servo reports data ready, reads the sample
 * registers in blocks and decodes the interleaved words into plot points per channel. The run
 * shares several fields: _servoCommands holds the address table set by OnRender, _cts is the
 * cancellation source for one run, and _currentIntensityPercentageRatios is read before each full
 * start and used to scale the threshold, decoded values and saved series. OnLoaded must reach
 * OnRender before any start, because every register write goes through _servoCommands. A finished
 * read ends with Stop, which cancels the run's token and ends the polling loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Oscilloscope.Enumerations;
using IXDELIA.PriraDex.Business.Oscilloscope.Models;
using IXDELIA.PriraDex.Business.Oscilloscope.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using Microsoft.Win32;
using NLog;
using OxyPlot;
using OxyPlot.Wpf;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using Color = System.Windows.Media.Color;
using EsProperty = IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer.EsProperty;
using RelayCommand = IXDELIA.PriraDex.Global.Shared.Models.RelayCommand;

namespace IXDELIA.PriraDex.Business.Oscilloscope.ViewModels
{
    #region

    #endregion

    /// <summary>
    /// Panel view model. OnRender subscribes it to the global servo and authority events and
    /// Dispose unsubscribes it, so each instance stays live in those events between the two calls.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        #region 字段

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of the oscilloscope parameter definitions for a servo number; it is queried only
        /// while the channel lists are rebuilt.
        /// </summary>
        private readonly ProviderBase _provider;
        /// <summary>
        /// ResetSampleStatus clears this flag at the start of every run, and SaveData sets it only
        /// after a file is written; PreviewClose reads it to decide whether to ask about unsaved
        /// data.
        /// </summary>
        private bool _dataHasBeenSaved;
        /// <summary>
        /// Replaced with a new source on every run by ResetSampleStatus and cancelled by StopAsync
        /// and Dispose. Its token ends the polling loop, the block-read loop and any pending
        /// one-second delay.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Prefix for the Ids of saved properties, giving for example "Oscilloscope.TriggerMode".
        /// </summary>
        private const string AssemblyId = "Oscilloscope";

        /// <summary>
        /// Used both as the display name and as the Id suffix of the hidden ratio property written
        /// by SaveData.
        /// </summary>
        private const string CurrentIntensityPercentageRatioName = "CurrentIntensityPercentageRatio";

        #endregion

        #region 构造函数

        /// <summary>
        /// Builds the model and provider and binds every command to its handler. Global events are
        /// attached later, in OnRender.
        /// </summary>
        public MainPanelViewModel()
        {
            Model = new OscilloscopeModel();
            _provider = new SampleParametersProvider();
            StartCommand = new RelayCommand(StartCommand_OnExecute);
            FastStartCommand = new RelayCommand(FastStartCommand_OnExecute);
            StopCommand = new RelayCommand(StopCommand_OnExecute);
            OpenDataCommand = new RelayCommand(OpenDataCommand_OnExecute);
            SaveDataCommand = new RelayCommand(SaveDataCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
            // The motor list is copied only here, so the motor names put into default file names
            // come from the device as it was when the panel was built.
            CurrentDevice.Motors.ForEach(m => _motors.Add(m));
        }

        public int HashCode { get; set; }

        #endregion

        #region Methods

        #region Implementation of IPanel

        /// <summary>
        /// Copies the rendered plot to the clipboard. Like saving to a file, this needs at least
        /// one data point and at least one visible series; otherwise the user only gets an info
        /// message.
        /// </summary>
        private void SaveImageToClipboardCommand_OnExecute()
        {
            var checkIfHasVisiableChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !checkIfHasVisiableChannel)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, Resources.NoImageToBeSaved, Resources.Oscilloscope);
                return;
            }

            // If PlotView is not a PlotBase, the cast yields null and nothing is copied, without
            // any message.
            var frameworkElement = (Model.PlotModel.PlotView as PlotBase)?.ToBitmap();
            if (frameworkElement != null) Clipboard.SetImage(frameworkElement);
        }

        /// <summary>
        /// Saves the rendered plot as an image. The default file name is built from the image
        /// resource text, the selected motor names and the servo name, and after saving the
        /// containing folder is opened.
        /// </summary>
        private void SaveImageCommand_OnExecute(object o)
        {
            var checkIfHasVisiableChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !checkIfHasVisiableChannel)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, Resources.NoImageToBeSaved, Resources.Oscilloscope);
                return;
            }

            var dlg = new SaveFileDialog
            {
                Filter = @"Image Files|*.png|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Resources.OscilloscopeImage, GetSelectedMotorNames(),
                    CurrentDevice.ServoName)
            };
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true saves, while cancel or
            // null leaves everything unchanged.
            if (result == true)
            {
                (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(dlg.FileName);
                Methods.OpenContainingFolder(dlg.FileName);
            }
        }

        /// <summary>
        /// Creating an offline series runs the same check as a connect, so the panel is rebuilt
        /// only when the series differs from the one last rendered.
        /// </summary>
        private void Events_CreateOfflineSeriesEvent(object sender, ServoSeries e)
        {
            OnLoaded();
        }

        /// <summary>
        /// On disconnect, StopAsync cancels the run and tries to write the stop value, where any
        /// write error is logged and swallowed. Model.Stop is then called after that attempt.
        /// </summary>
        private async void Global_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            await StopAsync();
            Model.Stop();
        }

        /// <summary>
        /// Runs the full rebuild only on a series change. OnRender records the new series, so
        /// repeated connect events for the same series do nothing. Each rebuild attaches the
        /// property handler once.
        /// </summary>
        public void OnLoaded(Motor motor = null)
        {
            // _currentServoSeries starts as null, so the first call always differs from the
            // device's series and rebuilds.
            if (_currentServoSeries != CurrentDevice.ServoNumber.Series)
            {
                // Removing before adding keeps exactly one subscription, however many times a
                // rebuild happens.
                Model.PropertyChanged -= OnIsFastStart_PropertyChanged;
                Model.PropertyChanged += OnIsFastStart_PropertyChanged;
                OnRender();
            }
        }

        /// <summary>
        /// Records the current series and address table, resubscribes to the global events, resets
        /// the model and reloads the parameter lists. Because the method is async void, callers do
        /// not wait for it; Model.InitializedSampleParameters is false until the reload finishes.
        /// </summary>
        public async void OnRender()
        {
            // Setting the series here is what makes later OnLoaded calls for the same series do
            // nothing.
            _currentServoSeries = CurrentDevice.ServoNumber.Series;
            _servoCommands = CurrentDevice.ServoConfiguration.ServoAddresses;
            // Every subscription is removed before it is added, so repeated renders never stack
            // handlers.
            Events.ServoConnectedEvent -= Global_ServoConnectedEvent;
            Events.ServoConnectedEvent += Global_ServoConnectedEvent;
            Events.CreateOfflineSeriesEvent -= Events_CreateOfflineSeriesEvent;
            Events.CreateOfflineSeriesEvent += Events_CreateOfflineSeriesEvent;
            Events.ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            Events.UserAuthorityChangedEvent -= Global_UserAuthorityChangedEvent;
            Events.UserAuthorityChangedEvent += Global_UserAuthorityChangedEvent;
            Model.Reset();
            await InitializeSampleParametersAsync();
        }

        /// <summary>
        /// Returns true to let the panel close. With no plot, or no unsaved data in a visible
        /// series, it closes at once. Otherwise a running read needs confirmation first, and then
        /// Yes saves, No discards and Cancel keeps the panel open.
        /// </summary>
        public bool PreviewClose()
        {
            var defaultResult = true;
            var checkIfHasVisiableChannel = CheckIfHasVisiableChannel();
            if (Model.PlotModel == null)
                return true;
            if (Model.HasDataPoint && !_dataHasBeenSaved && checkIfHasVisiableChannel)
            {
                // While a run is active the user must confirm before being asked about saving;
                // declining here keeps the panel open.
                if (Model.IsBusy && !MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warn,
                        Resources.CloseWindowWhenReadingData, "PriraDex V3"))
                    return false;
                var result = MessageBoxHelper.ShowMessageBoxWithYesNoCancelButton(WarningLevel.Warn,
                    Resources.AskForSavingDataBeforeClose, Resources.Oscilloscope);
                // A null answer is the Cancel button: the panel stays open with its data.
                if (result != null)
                {
                    var temp = result.Value;
                    if (temp)
                    {
                        // temp is already true here, so this always matches defaultResult. If the
                        // user cancels the file dialog, the panel stays open and the data is kept.
                        if (temp.Equals(defaultResult))
                        {
                            SaveData();
                            if (!_dataHasBeenSaved)
                                return false;
                            Model.Erase();
                            return true;
                        }
                    }
                    else
                    {
                        // No: the data is discarded and the panel may close.
                        Model.Erase();
                        return true;
                    }
                }
                else
                {
                    return false;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Detaches the four events that OnRender attached, cancels any run and turns off tooltips,
        /// point markers and the ruler before disposing the model. Cancelling the token ends the
        /// loops; no stop value is written to the servo here.
        /// </summary>
        public void Dispose()
        {
            Events.ServoConnectedEvent -= Global_ServoConnectedEvent;
            Events.ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            Events.UserAuthorityChangedEvent -= Global_UserAuthorityChangedEvent;
            Events.CreateOfflineSeriesEvent -= Events_CreateOfflineSeriesEvent;
            if (Model.IsBusy) Model.IsBusy = false;
            _cts?.Cancel();
            Model.ShowToolTip = false;
            Model.ShowDataPoints = false;
            Model.UserRuler = false;
            Model.Dispose();
        }

        #endregion

        /// <summary>
        /// ORs together the visibility of every channel's series; an empty channel collection gives
        /// false.
        /// </summary>
        private bool CheckIfHasVisiableChannel()
        {
            var hasVisiableChannel = false;
            Model.ChannelCollection.ForEach(c => { hasVisiableChannel |= c.Series.IsVisible; });
            return hasVisiableChannel;
        }

        #region Property

        /// <summary>
        /// Shared with the view: it holds the channels, the plot, the trigger settings and the busy
        /// and progress state that the sampling code updates.
        /// </summary>
        public OscilloscopeModel Model { get; }

        #endregion

        #region Commands

        public ICommand StartCommand { get; }
        public ICommand FastStartCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand OpenDataCommand { get; }
        public ICommand SaveDataCommand { get; }
        public ICommand SaveImageCommand { get; }
        public ICommand SaveImageToClipboardCommand { get; }
        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }

        #region Command Methods

        /// <summary>
        /// Re-entry guard shared by Start and FastStart. StartAsync awaits the whole run, including
        /// polling and reading, so further presses are ignored until the run ends or is stopped.
        /// Every exit path clears the flag.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Full start: it writes all sample settings before sending the start command, unlike
        /// FastStart.
        /// </summary>
        private async void StartCommand_OnExecute(object e)
        {
            if (_started) return;
            _started = true;

            // The else belongs to the inner if. Cancel in the main-power warning aborts and clears
            // the guard, while OK logs the choice and carries on.
            if (!CurrentDevice.IsConnectedMainPower)
                if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warn,
                    Resources.ServoUnConnectMainPower, Resources.Oscilloscope))
                {
                    _started = false;
                    return;
                }
                else
                {
                    Logger.Warn("Servo not connected main power, but the user chooses to continue.");
                }

            // If the device reports sampling already in progress, the user is warned and no run is
            // started.
            if (CurrentDevice.IsSampling)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warn, Resources.DeviceIsSampling, Resources.Oscilloscope);
            }
            else
            {
                // With a fixed Y range, each channel's axis is pinned to that channel's configured
                // Maximum and Minimum, and Reset clears any zoom or pan so the run starts from
                // those limits.
                if (Model.FixedYRange)
                    Model.ChannelCollection.ForEach(chanel =>
                    {
                        chanel.YAxis.Maximum = chanel.Maximum;
                        chanel.YAxis.Minimum = chanel.Minimum;
                        chanel.YAxis.Reset();
                    });

                await StartAsync();
            }

            _started = false;
        }

        /// <summary>
        /// Same guards as StartCommand_OnExecute, but it skips writing the sample settings. It
        /// relies on the settings written when IsFastStart was switched on in
        /// OnIsFastStart_PropertyChanged.
        /// </summary>
        private async void FastStartCommand_OnExecute()
        {
            if (_started) return;
            _started = true;

            if (!CurrentDevice.IsConnectedMainPower)
                if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warn,
                    Resources.ServoUnConnectMainPower, Resources.Oscilloscope))
                {
                    _started = false;
                    return;
                }
                else
                {
                    Logger.Warn("Servo not connected main power, but the user chooses to continue.");
                }

            if (CurrentDevice.IsSampling)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warn, Resources.DeviceIsSampling, Resources.Oscilloscope);
            }
            else
            {
                await FastStartAsync();
            }

            _started = false;
        }

        /// <summary>
        /// Stops any earlier run, sends start and polls for data. A TaskCanceledException is the
        /// normal result of a stop or cancel and is ignored. Any other failure is logged, shown to
        /// the user and followed by Stop.
        /// </summary>
        private async Task FastStartAsync()
        {
            await ResetSampleStatus();

            try
            {
                await SendStartCommandAsync();
                await CheckIfDataAvailableAsync();
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to start sampling.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleData, Resources.Oscilloscope);
                await Stop();
            }
        }

        /// <summary>
        /// Full sampling sequence: reset, write all sample settings, send start, then poll and
        /// read.
        /// </summary>
        private async Task StartAsync()
        {
            await ResetSampleStatus();

            try
            {
                await SetSampleParametersAsync();
                await SendStartCommandAsync();
                await CheckIfDataAvailableAsync();
            }
            catch (TaskCanceledException)
            {
            }
            catch (NotSupportedException ex)
            {
                Logger.Error(ex);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToSetTriggerMode, Resources.Oscilloscope);
                await Stop();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to start sampling.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleData, Resources.Oscilloscope);
                await Stop();
            }
        }

        /// <summary>
        /// The order matters: StopAsync cancels the previous _cts before a new one replaces it, so
        /// any earlier loop sees cancellation and not the new token.
        /// </summary>
        private async Task ResetSampleStatus()
        {
            await StopAsync();
            Model.BusyHeader = Resources.SettingParameters;
            Model.Start();
            Model.ProgressValue = 0;
            _dataHasBeenSaved = false;
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Handles model property changes. Switching IsFastStart on while the servo is Free writes
        /// the full sample settings at once, so a later FastStart can skip that step. Changing the
        /// trigger mode, threshold or period while idle clears IsFastStart.
        /// </summary>
        private async void OnIsFastStart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsFastStart":
                    if (CurrentDevice.ServoStatus == ServoStatus.Free && Model.IsFastStart)
                    {
                        try
                        {
                            await SetSampleParametersAsync();
                        }
                        catch (NotSupportedException ex)
                        {
                            Logger.Error(ex);
                            // Setting the flag false raises this handler again with "IsFastStart",
                            // but the Model.IsFastStart check stops it from writing anything.
                            Model.IsFastStart = false;
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToSetTriggerMode,
                                Resources.Oscilloscope);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex,"Failed to set sample parameters.");
                            Model.IsFastStart = false;
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToSetSampleParameters,
                                Resources.Oscilloscope);
                        }
                    }

                    break;
                case "TriggerMode":
                case "TriggerThreshold":
                case "SamplePeriod":
                    // Only while idle: during a run the flag is left as it is.
                    if (Model.IsFastStart && !Model.IsBusy)
                    {
                        Model.IsFastStart = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the sample settings in a fixed order: trigger mode, rated-current ratios,
        /// parameter addresses, channel 0 data type, threshold, then period. The ratios must be
        /// read before the threshold because SetTriggerThresdholdAsync divides by them.
        /// </summary>
        private async Task SetSampleParametersAsync()
        {
            try
            {
                await SetTriggerModeAsync();
            }
            catch (Exception e)
            {
                // Only an IOException is turned into NotSupportedException so that callers show
                // the trigger-mode message; every other exception is rethrown unchanged.
                if (e is IOException)
                    throw new NotSupportedException($"Failed to set trigger mode: {Model.TriggerMode}.");
                throw;
            }
            await GetCurrentIntensityPercentageRatioAsync();
            await WriteSampleParametersAsync();
            await SetChannel0SampleObjectDataType();
            await SetTriggerThresdholdAsync();
            await SetSamplingPeriodAsync();
        }

        private async Task SetTriggerModeAsync()
        {
            try
            {
                // The enum is written as its integer value.
                await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerModeCommand.Address, (int) Model.TriggerMode);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to set trigger mode to {0}.", Model.TriggerMode);
                throw;
            }
        }

        /// <summary>
        /// Skipped below developer authority, so the servo keeps whatever data type it already
        /// held. Otherwise the integer value of channel 0's selected data type is written.
        /// </summary>
        private async Task SetChannel0SampleObjectDataType()
        {
            try
            {
                if (!CurrentAuthority.IsBeyondDeveloper())
                    return;
                var index = (int) Model.ChannelCollection[0].SelecteSpecifyDataType.SpecifyDataType;
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses
                    .Oscillscope_SampleObjectDataTypeAddress, index);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to set channel 0 sample object data type.");
                throw;
            }
        }

        /// <summary>
        /// Converts the user threshold to servo units. For a percentage parameter it is divided by
        /// the ratio for channel 0's axis; for example, a rated value of 200 gives a ratio of 0.5,
        /// so a 50 % threshold becomes 100.
        /// </summary>
        private async Task SetTriggerThresdholdAsync()
        {
            double threshold = Model.TriggerThreshold;
            if (Model.ChannelCollection[0].SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.Percentage))
                threshold /= _currentIntensityPercentageRatios[Model.ChannelCollection[0].SelectedParameter.AxisIndex];

            // On 8-channel devices the register layout follows channel 0's data type, because the
            // trigger compares against that channel's raw value.
            if (CurrentDevice.IsSupport8ChannelsSampling)
            {
                var channel0SpecifyDataType = Model.ChannelCollection[0].SelecteSpecifyDataType.SpecifyDataType;

                try
                {
                    switch (channel0SpecifyDataType)
                    {
                        // 16-bit types use one register; the cast to int drops any fraction, so
                        // 12.7 is written as 12.
                        case SpecifyDataType.Signed16BitDecimal:
                        case SpecifyDataType.Unsigned16BitDecimal:
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address,
                                (int) threshold);
                            break;
                        case SpecifyDataType.Signed32BitDecimal:
                        case SpecifyDataType.Unsigned32BitDecimal:
                        case SpecifyDataType.Float32:
                            // Example: a threshold of 70000 gives high 1 and low 4464. The low
                            // word goes to the first register and the high word to the second. A
                            // negative threshold is written in two's complement; a fraction is
                            // truncated.
                            var raw32 = unchecked((uint) (long) threshold);
                            var high = raw32.GetHigh16Bit();
                            var low = raw32.GetLow16Bit();
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address, low);
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrder2Command.Address,
                                high);
                            break;
                        case SpecifyDataType.Signed64BitDecimal:
                        case SpecifyDataType.Unsigned64BitDecimal:
                        case SpecifyDataType.Float64:
                            // Negative values are cast through long to get two's complement;
                            // non-negative values are cast straight to ulong.
                            var raw64 = threshold < 0 ? unchecked((ulong) (long) threshold) : (ulong) threshold;
                            var high2 = raw64.GetHigh32Bit2();
                            var high1 = raw64.GetHigh32Bit1();
                            var low2 = raw64.GetLow32Bit2();
                            var low1 = raw64.GetLow32Bit1();
                            // The four 16-bit parts go out in the order LowOrder, LowOrder2,
                            // HighOrder, HighOrder2.
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address, low1);
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrder2Command.Address, low2);
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdHighOrderCommand.Address,
                                high1);
                            await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdHighOrder2Command.Address,
                                high2);
                            break;
                        // Any other data type throws NotSupportedException, which the catch below
                        // logs and rethrows.
                        default:
                            throw new NotSupportedException($"Not support {channel0SpecifyDataType} now.");
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw;
                }
            }
            else
            {
                // Without 8-channel support, the two halves go to the LowOrder and HighOrder
                // registers. For example, -1 becomes 0xFFFFFFFF, so 65535 is written to each.
                var rawValue = unchecked((uint) (long) threshold);
                var high = rawValue.GetHigh16Bit();
                var low = rawValue.GetLow16Bit();
                try
                {
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address, low);
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_TriggerThresholdHighOrderCommand.Address, high);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the model's SamplePeriod value unchanged to the period register.
        /// </summary>
        private async Task SetSamplingPeriodAsync()
        {
            try
            {
                await Adapter.WriteAsync(_servoCommands.Oscilloscope_SamplePeriodCommand.Address,
                    Model.SamplePeriod);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to set sample period to {0}.", Model.SamplePeriod);
                throw;
            }
        }

        /// <summary>
        /// Writes the per-channel parameter addresses, in index order, to the eight parameter
        /// slots. Only as many slots as the list has entries are written; the remaining slots keep
        /// their old values, and entries beyond the eighth are ignored.
        /// </summary>
        private async Task WriteSampleParametersAsync()
        {
            var addresses = Model.SampleParametersAddresses;
            try
            {
                if (addresses.Count > 0)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter0Command, addresses[0]);
                if (addresses.Count > 1)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter1Command, addresses[1]);
                if (addresses.Count > 2)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter2Command, addresses[2]);
                if (addresses.Count > 3)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter3Command, addresses[3]);
                if (addresses.Count > 4)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter4Command, addresses[4]);
                if (addresses.Count > 5)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter5Command, addresses[5]);
                if (addresses.Count > 6)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter6Command, addresses[6]);
                if (addresses.Count > 7)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_SampleParameter7Command, addresses[7]);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to set sample parameters.");
                throw;
            }
        }

        /// <summary>
        /// Writes 1 to the start/stop register; SendStopCommandAsync writes 0 to the same register.
        /// </summary>
        private async Task SendStartCommandAsync()
        {
            try
            {
                await Adapter.WriteAsync(_servoCommands.Oscilloscope_StartOrStopCommand.Address, 1);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to send start command.");
                throw;
            }
        }

        /// <summary>
        /// Polls the data-ready register on the thread pool. When the servo reports ready, all data
        /// is read, and because ReadDataAsync ends with Stop, the next pass sees cancellation and
        /// returns. The loop waits one second between passes only while more than one second of
        /// expected acquisition time remains. For example, with a 0.5 ms period and 4000 points, 2
        /// s are expected: the first pass waits and later passes poll without pause.
        /// </summary>
        private async Task CheckIfDataAvailableAsync()
        {
            // The token is taken once, so a loop always watches the token of the run that started
            // it.
            var token = _cts.Token;
            await Task.Run(async () =>
            {
                var stopWatch = Stopwatch.StartNew();
                while (true)
                {
                    // A cancelled Task.Delay throws TaskCanceledException instead; it is logged by
                    // the catch below, rethrown and then swallowed by StartAsync or
                    // FastStartAsync.
                    if (token.IsCancellationRequested)
                        return;
                    var requireTime =
                        TimeSpan.FromMilliseconds(Model.SamplePeriodInMillisecond *
                                                  _servoCommands.Oscilloscope_PointsCountPerChannel);
                    var leftSampleTime = requireTime - stopWatch.Elapsed;
                    leftSampleTime = leftSampleTime < TimeSpan.Zero ? TimeSpan.Zero : leftSampleTime;
                    Model.BusyHeader = string.Format(Resources.WaitingForServoPrepared);
                    Model.ProgressValue = 0;
                    try
                    {
                        var result = await Adapter.ReadAsync(_servoCommands.Oscilloscope_CheckIfDataAvailableCommand
                            .Address);
                        // The raw status word is cast to uint and the ready decision is left to
                        // Methods.JudgeIfDataIsReady.
                        if (Methods.JudgeIfDataIsReady((uint) result))
                        {
                            Model.ProgressValue = 1;
                            await ReadDataAsync(_cts.Token);
                        }

                        if (leftSampleTime > TimeSpan.FromSeconds(1))
                            await Task.Delay(TimeSpan.FromSeconds(1), token);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Cannot check data status.");
                        throw;
                    }
                }
            }, token);
        }

        /// <summary>
        /// Reads and decodes all sampled words. It first counts how many 16-bit words one sample
        /// row takes across the browsable, valid channels. Channels with a specified address take
        /// 1, 2 or 4 words by data type, combined parameters take one word per child, and others
        /// take one. The servo stores rows interleaved in channel order, PointsCountPerChannel rows
        /// in all. For example, one 16-bit channel, one 32-bit channel and one plain channel give 4
        /// words per row, so 1000 points make 4000 words.
        /// </summary>
        private async Task ReadDataAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                try
                {
                    Model.ProgressValue = 0;
                    Model.BusyHeader = Resources.CollectingDataAndEstimateTime;
                    var tempCount = 0;
                    foreach (var channel in Model.ChannelCollection)
                        if (channel.Browsable && channel.IsValid)
                            if (channel.EnableSpecifyAddress)
                                switch (channel.SelecteSpecifyDataType.SpecifyDataType)
                                {
                                    case SpecifyDataType.Signed16BitDecimal:
                                    case SpecifyDataType.Unsigned16BitDecimal:
                                        tempCount++;
                                        break;
                                    case SpecifyDataType.Signed32BitDecimal:
                                    case SpecifyDataType.Unsigned32BitDecimal:
                                        tempCount += 2;
                                        break;
                                    case SpecifyDataType.Signed64BitDecimal:
                                    case SpecifyDataType.Unsigned64BitDecimal:
                                        tempCount += 4;
                                        break;
                                }
                            else if (channel.SelectedParameter.CalculateMethod.IsCombineMethod())
                                tempCount += channel.SelectedParameter.Children.Count;
                            else
                                tempCount++;
                    // The queue carries words across block boundaries, so a row split between two
                    // reads is decoded after the second read.
                    var queue =
                        new Queue<int>(_servoCommands.Oscilloscope_PointsCountPerChannel * tempCount);
                    var startAddress = _servoCommands.Oscilloscope_DataStartCommand.Address;
                    var endAddress = startAddress +
                                     _servoCommands.Oscilloscope_PointsCountPerChannel * tempCount;
                    var stopwatch = Stopwatch.StartNew();
                    for (var i = startAddress; i < endAddress;)
                    {
                        if (token.IsCancellationRequested)
                            return;
                        // Each block is the smaller of the block size and the words still to read.
                        var count = endAddress - i > _servoCommands.Oscilloscope_PointsCountOneTime
                            ? _servoCommands.Oscilloscope_PointsCountOneTime
                            : endAddress - i;
                        var list = await Adapter.ReadFromAsync(i, (uint) count);
                        // A null list adds nothing for this block, but the address below still
                        // advances past it.
                        if (list != null)
                        {
                            list.ForEach(x => { queue.Enqueue(x); });

                            // Series points and plot invalidation change UI-bound objects, so they
                            // run on the dispatcher. Invoke is synchronous, so the queue is never
                            // touched from two threads at once.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Only complete rows are decoded; a partial row stays queued for
                                // the next block.
                                while (queue.Count >= tempCount)
                                {
                                    foreach (var channel in Model.ChannelCollection)
                                        if (channel.Browsable && channel.IsValid)
                                        {
                                            double realValue = 0;
                                            if (channel.EnableSpecifyAddress)
                                                switch (channel.SelecteSpecifyDataType.SpecifyDataType)
                                                {
                                                    // The low 16 bits are reinterpreted as signed; for
                                                    // example, 65535 becomes -1.
                                                    case SpecifyDataType.Signed16BitDecimal:
                                                        realValue = unchecked((short) queue.Dequeue());
                                                        break;
                                                    case SpecifyDataType.Unsigned16BitDecimal:
                                                        realValue = unchecked((ushort) queue.Dequeue());
                                                        break;
                                                    // The low word arrives first and the high word
                                                    // second. For parameter Id 5 or 11 on servo numbers
                                                    // containing "1_1014_", both words are signed
                                                    // decimal parts combined as high × 10000 + low, so
                                                    // high 3 and low 1234 give 31234. All other cases
                                                    // are combined as a binary 32-bit value.
                                                    case SpecifyDataType.Signed32BitDecimal:
                                                        if (channel.SelectedParameter.Id == 5 ||
                                                            channel.SelectedParameter.Id == 11) {
                                                            if (CurrentDevice.ServoNumber.ToString()
                                                                .Contains("1_1014_")) {
                                                                var low = unchecked((short)queue.Dequeue());
                                                                realValue = unchecked((short)queue.Dequeue()) * 10000 + low;
                                                            }
                                                            else {
                                                                var low = queue.Dequeue();
                                                                realValue = Methods.CombineTwo16Bits((ushort) queue.Dequeue(), (ushort) low);
                                                            }
                                                        }
                                                        else {
                                                            var low = queue.Dequeue();
                                                            realValue = Methods.CombineTwo16Bits((ushort) queue.Dequeue(), (ushort) low);
                                                        }

                                                        break;
                                                    case SpecifyDataType.Unsigned32BitDecimal:
                                                        var low32 = queue.Dequeue();
                                                        realValue = Methods.CombineTwo16BitsToUInt32((ushort) queue.Dequeue(), (ushort) low32);
                                                        break;
                                                    // The four words arrive lowest first and are passed
                                                    // to the combiner highest first.
                                                    case SpecifyDataType.Signed64BitDecimal:
                                                        var b = queue.Dequeue();
                                                        var c = queue.Dequeue();
                                                        var d = queue.Dequeue();
                                                        realValue = Methods.CombineFour16Bits((ushort) queue.Dequeue(), (ushort) d,
                                                            (ushort) c, (ushort) b);
                                                        break;
                                                    case SpecifyDataType.Unsigned64BitDecimal:
                                                        var f = queue.Dequeue();
                                                        var g = queue.Dequeue();
                                                        var h = queue.Dequeue();
                                                        realValue = Methods.CombineFour16BitsToUInt64((ushort) queue.Dequeue(),
                                                            (ushort) h, (ushort) g, (ushort) f);
                                                        break;
                                                }
                                            else
                                                switch (channel.SelectedParameter.CalculateMethod)
                                                {
                                                    // Int16 parameters are reinterpreted as signed, and
                                                    // others use the queued int as it is. AndBy, when
                                                    // set, masks the bits; for example, AndBy 0x00FF on
                                                    // 0x1234 leaves 0x34 (52).
                                                    case RawValueCalculateMethod.SingleValue:
                                                        realValue =
                                                            channel.SelectedParameter.DataType == DataType.Int16
                                                                ? unchecked((short) queue.Dequeue())
                                                                : queue.Dequeue();
                                                        if (channel.SelectedParameter.AndBy.HasValue)
                                                            realValue =
                                                                (int) realValue & channel.SelectedParameter.AndBy.Value;
                                                        break;
                                                    // Both words are signed decimal parts, low first;
                                                    // low -5 and high 2 give 2 × 10000 − 5 = 19995.
                                                    case RawValueCalculateMethod.TenThousandPlus:
                                                        var low16 = unchecked((short) queue.Dequeue());
                                                        realValue = unchecked((short) queue.Dequeue()) * 10000 + low16;
                                                        if (channel.SelectedParameter.AndBy.HasValue)
                                                            realValue =
                                                                (int) realValue & channel.SelectedParameter.AndBy.Value;
                                                        break;
                                                    case RawValueCalculateMethod.TwoAddresesNormal:
                                                        var low32a = queue.Dequeue();
                                                        realValue = Methods.CombineTwo16Bits((ushort) queue.Dequeue(), (ushort) low32a);
                                                        if (channel.SelectedParameter.AndBy.HasValue)
                                                            realValue =
                                                                (int) realValue & channel.SelectedParameter.AndBy.Value;
                                                        break;
                                                    case RawValueCalculateMethod.FourAddressNoraml:
                                                        var c1 = queue.Dequeue();
                                                        var b1 = queue.Dequeue();
                                                        var a1 = queue.Dequeue();
                                                        realValue = Methods.CombineFour16Bits((ushort) queue.Dequeue(), (ushort) a1,
                                                            (ushort) b1, (ushort) c1);
                                                        if (channel.SelectedParameter.AndBy.HasValue)
                                                            realValue =
                                                                (int) realValue & channel.SelectedParameter.AndBy.Value;
                                                        break;
                                                    // An unknown method throws inside Invoke; the
                                                    // exception reaches the outer catch, which logs and
                                                    // rethrows it.
                                                    default:
                                                        throw new ArgumentOutOfRangeException();
                                                }

                                            // Percentage parameters are scaled by the ratio for
                                            // their axis; a raw 150 with ratio 0.5 is plotted as
                                            // 75.
                                            if (channel.SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty
                                                .Percentage))
                                                realValue *= _currentIntensityPercentageRatios[
                                                    channel.SelectedParameter.AxisIndex];

                                            // X is the point index times the period in
                                            // milliseconds, so the third point (index 2) with a
                                            // 0.5 ms period sits at 1 ms.
                                            channel.Series.Points.Add(new DataPoint(
                                                channel.Series.Points.Count * Model.SamplePeriodInMillisecond,
                                                realValue));
                                        }
                                }

                                // Picks the first channel that has any points, falling back to
                                // channel 0; with a fixed range, its point count sets the X axis
                                // maximum.
                                var temp = Model.ChannelCollection[0];
                                for (var index = 0; index < Model.ChannelCollection.Count; index++)
                                    if (Model.ChannelCollection[index].Series.Points.Count > 0)
                                    {
                                        temp = Model.ChannelCollection[index];
                                        break;
                                    }

                                if (Model.FixedYRange)
                                    Model.XAxis.Maximum = temp.Series.Points.Count * Model.SamplePeriodInMillisecond;
                                // Passes updateData as the opposite of FixedYRange, so series data
                                // is refreshed only when the range is not fixed.
                                Model.PlotModel.InvalidatePlot(!Model.FixedYRange);
                            });

                            // Progress is the share of words read before this block. num is forced
                            // to at least 1 so the time estimate below never divides by zero.
                            var num = (uint) (i - startAddress);
                            if (num <= 0) num = 1;
                            var left = endAddress - i;
                            var time = stopwatch.Elapsed;
                            Model.ProgressValue = (double) num / (endAddress - startAddress);
                            if (time > TimeSpan.FromSeconds(1))
                            {
                                // The remaining time is the words left times the average
                                // milliseconds per word so far; for example, 2000 words read in 2
                                // s with 6000 left gives 6 s. The estimate is shown only after the
                                // first second.
                                var second =
                                    (int) TimeSpan.FromMilliseconds(left * (time.TotalMilliseconds / num)).TotalSeconds;
                                Model.BusyHeader = string.Format(Resources.CollectingDataAndShowTime, second);
                            }
                        }

                        // The index advances by the full block size even after a short last block,
                        // which then ends the loop.
                        i += (uint) _servoCommands.Oscilloscope_PointsCountOneTime;
                    }

                    // Stop calls Model.Stop, cancels _cts so the polling loop exits, and writes 0
                    // to the start/stop register.
                    await Stop();
                    Model.ProgressValue = 1;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to read data.");
                    throw;
                }
            }, token);
        }

        private async void StopCommand_OnExecute(object e)
        {
            await Stop();
        }

        /// <summary>
        /// Used by the Stop button and after errors or a finished read. ResetSampleStatus and the
        /// disconnect handler call StopAsync directly instead.
        /// </summary>
        private async Task Stop()
        {
            Model.Stop();
            await StopAsync();
        }

        /// <summary>
        /// Cancelling first stops the loops before the stop value is written to the servo.
        /// </summary>
        private async Task StopAsync()
        {
            _cts?.Cancel();
            await SendStopCommandAsync();
        }

        /// <summary>
        /// Skipped when there is no Adapter. Write errors are logged and swallowed, so stopping
        /// never throws to its callers.
        /// </summary>
        private async Task SendStopCommandAsync()
        {
            try
            {
                if (Adapter != null)
                    await Adapter.WriteAsync(_servoCommands.Oscilloscope_StartOrStopCommand.Address, 0);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to send stop command.");
            }
        }

        private void OpenDataCommand_OnExecute(object e)
        {
            OpenData();
        }

        /// <summary>
        /// Only files that pass the saved-lines check are handed on. The file name goes to the
        /// saved-lines panel through a global event, and nothing is loaded into this panel.
        /// </summary>
        private void OpenData()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Oscilloscope Data Files|*.esv3os|All Files|*.*"
            };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                if (!dlg.FileName.JudgeIfAvaliableSavedLinesData())
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotAValidSavedLinesDataFile,
                        Resources.Oscilloscope);
                    return;
                }

                Events.OpenSavedLinesPanel(this, dlg.FileName);
            }
        }

        private void SaveDataCommand_OnExecute(object e)
        {
            if (!Model.HasDataPoint)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, Resources.NoDataToBeSaved, Resources.Oscilloscope);
                return;
            }

            SaveData();
        }

        /// <summary>
        /// Builds the motor part of default file names. It takes channels with a visible Y axis and
        /// at least one point, parses a leading "#n" from each display name and maps n to the motor
        /// whose AxisNumber is n − 1. For example, "#2 Speed" selects AxisNumber 1. If no channel
        /// matches, axis 1 is used.
        /// </summary>
        private string GetSelectedMotorNames()
        {
            var selectedAxisNumber = new List<uint>();
            foreach (var channel in Model.ChannelCollection)
                if (channel.YAxis.IsAxisVisible)
                {
                    // The pattern allows no leading zero, so a name starting with "#0" or "#01"
                    // adds nothing.
                    if (uint.TryParse(
                        Regex.Match(channel.DisplayName, @"^#([1-9][0-9]*)").Groups[1]
                            .Value, out var i))
                        if (!selectedAxisNumber.Contains(i) && channel.Series.Points.Count > 0)
                            selectedAxisNumber.Add(i);
                }

            if (selectedAxisNumber.Count == 0)
                selectedAxisNumber.Add(1);
            // Names follow the order of _motors, not channel order, and each is preceded by a
            // space, as in " X Y".
            return _motors.FindAll(m => selectedAxisNumber.Contains(m.AxisNumber + 1))
                .Aggregate("", (total, next) => total + " " + next.Name);
        }

        /// <summary>
        /// Builds the saved-lines object before asking for a file name, so a cancelled dialog
        /// discards it. The property labels come from DisplayName attributes on the model, with the
        /// property names as fallback. A ".dat" name is written as plain text; any other name is
        /// serialized as XML.
        /// </summary>
        private void SaveData()
        {
            var triggerMode = Methods.GetAttribute<DisplayNameAttribute>(
                    Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.TriggerMode)))
                ?.DisplayName ??
                              nameof(OscilloscopeModel.TriggerMode);
            var triggerThreshold = Methods.GetAttribute<DisplayNameAttribute>(
                    Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.TriggerThreshold)))
                ?.DisplayName ??
                                   nameof(OscilloscopeModel.TriggerThreshold);
            var samplePeriod = Methods.GetAttribute<DisplayNameAttribute>(
                    Methods.GetProperty(typeof(OscilloscopeModel), nameof(OscilloscopeModel.SamplePeriod)))
                ?.DisplayName ??
                               nameof(OscilloscopeModel.SamplePeriod);
            var selectedMotorNames = GetSelectedMotorNames();
            var linesSaved = new SavedLines
            {
                ServoName = CurrentDevice.ServoName,
                MotorNames = selectedMotorNames.TrimMotorName(),
                Type = SavedLinesType.Signal,
                Title = Resources.OscilloscopeData,
                EsProperties = new List<EsProperty>
                {
                    new EsProperty
                    {
                        // The value is the name of the enum item whose integer matches the trigger
                        // mode, or null if none matches.
                        Name = triggerMode,
                        Id = $"{AssemblyId}.{nameof(Model.TriggerMode)}",
                        Value = EnumItem.CreateEnumItems(typeof(TriggerMode))
                            .FirstOrDefault(x => x.Value == (int)Model.TriggerMode)?.Name
                    },
                    new EsProperty
                    {
                        Name = triggerThreshold,
                        Id = $"{AssemblyId}.{nameof(Model.TriggerThreshold)}",
                        Value = Model.TriggerThreshold
                    },
                    new EsProperty
                    {
                        Name = samplePeriod,
                        Id = $"{AssemblyId}.{nameof(Model.SamplePeriod)}",
                        Value = Model.SamplePeriod
                    },
                    new EsProperty
                    {
                        Name = CurrentIntensityPercentageRatioName,
                        Id = $"{AssemblyId}.{CurrentIntensityPercentageRatioName}",
                        Value = _currentIntensityPercentageRatios.First(),
                        IsVisible = false
                    }
                }
            };

            // The X axis goes first. A Y axis and a series are then added per channel only when
            // that channel has points, so the Y axes and the series stay paired in channel order.
            linesSaved.EsLinearAxises.Add(new EsLinearAxis
            {
                Key = Model.XAxis.Key,
                Angle = Model.XAxis.Angle,
                Title = Model.XAxis.Title,
                Unit = Model.XAxis.Unit,
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle
            });
            foreach (var channel in Model.ChannelCollection)
            {
                if (channel.Series.Points.Count > 0)
                    linesSaved.EsLinearAxises.Add(new EsLinearAxis
                    {
                        Key = channel.YAxis.Key,
                        Angle = channel.YAxis.Angle,
                        Title = channel.YAxis.Title,
                        Unit = channel.YAxis.Unit,
                        Position = channel.YAxis.Position,
                        PositionTier = channel.YAxis.PositionTier,
                        MajorGridlineStyle = channel.YAxis.MajorGridlineStyle
                    });
                if (channel.Series.Points.Count > 0)
                    linesSaved.EsLineSeries.Add(new EsLineSeries
                    {
                        Color = Color.FromArgb(channel.Series.Color.A, channel.Series.Color.R,
                            channel.Series.Color.G,
                            channel.Series.Color.B),
                        LineStyle = channel.Series.LineStyle,
                        Title = channel.Series.Title,
                        XAxisKey = channel.Series.XAxisKey,
                        YAxisKey = channel.Series.YAxisKey,
                        AxislIndex = (uint) channel.SelectedParameter.AxisIndex,
                        CurrentIntensityPercentageRatio =
                            _currentIntensityPercentageRatios[channel.SelectedParameter.AxisIndex],
                        SampleParameterAddress = channel.SpecifyAddress,
                        Points = channel.Series.Points.Select(p => new System.Windows.Point(p.X, p.Y)).ToArray(),
                        TrackerFormatString = channel.Series.TrackerFormatString
                    });
            }

            var dlg = new SaveFileDialog
            {
                Filter = "Oscilloscope Data File|*.esv3os|Text File(*.dat)|*.dat|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Resources.OscilloscopeData,
                    selectedMotorNames, CurrentDevice.ServoName)
            };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Text export writes a timestamp, the sample time and a quoted header row with
                // "No." plus one column per channel that has points.
                if (dlg.FileName.EndsWith(".dat"))
                    try
                    {
                        using (var stream = new FileStream(dlg.FileName, FileMode.Create))
                        using (var writer = new StreamWriter(stream, Encoding.Default))
                        {
                            writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            writer.WriteLine($"Sample time: {CurrentDevice.ServoNumber.GetSamplePeriod()}μs");
                            writer.Write("\"No.\"");
                            foreach (var channel in Model.ChannelCollection)
                                if (channel.Series.Points.Count > 0)
                                    writer.Write($",\"Channel{channel.Index + 1}-{channel.DisplayName}\"");
                            writer.WriteLine();

                            // The longest series decides which rows get an index in the first
                            // column.
                            var maxPointsNum = 0;
                            Model.ChannelCollection.ForEach(c =>
                            {
                                if (c.Series.Points.Count > maxPointsNum)
                                    maxPointsNum = c.Series.Points.Count;
                            });
                            // The loop writes 1000 rows. Each row has an index only below the
                            // longest series' count and a value cell only for channels that have a
                            // point j.
                            for (var j = 0; j < 1000; j++)
                            {
                                if (j < maxPointsNum)
                                    writer.Write(j);
                                foreach (var channel in Model.ChannelCollection)
                                    if (channel.Series.Points.Count > 0 && j < channel.Series.Points.Count)
                                        writer.Write($",{channel.Series.Points[j].Y}");
                                writer.WriteLine();
                            }
                        }

                        _dataHasBeenSaved = true;
                    }
                    catch
                    {
                        // On failure the saved flag stays false, so PreviewClose still treats the
                        // data as unsaved.
                        MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToSaveFile,
                            Resources.Oscilloscope);
                    }
                else
                {
                    // On success the saved flag is set and the containing folder is opened.
                    linesSaved.SerializeObjectToXml(dlg.FileName);
                    _dataHasBeenSaved = true;
                    dlg.FileName.OpenContainingFolder();
                }
            }
        }

        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }

        private void EraseCommand_OnExecute(object e)
        {
            // Nothing happens when there are no data points.
            if (Model.HasDataPoint)
                Model.Erase();
        }

        #endregion

        /// <summary>
        /// Connecting rebuilds only if the series has changed since the last render.
        /// </summary>
        private void Global_ServoConnectedEvent(object sender, EventArgs e)
        {
            OnLoaded();
        }

        private readonly List<Motor> _motors = new List<Motor>();
        /// <summary>
        /// Address table for the current series, set in OnRender; every register read and write
        /// uses it.
        /// </summary>
        private ServoCommands _servoCommands;
        /// <summary>
        /// Null until the first OnRender, which makes the first OnLoaded always rebuild.
        /// </summary>
        private ServoSeries? _currentServoSeries;
        /// <summary>
        /// One entry per motor on 8-channel devices and a single entry otherwise. Entries are
        /// indexed by each parameter's AxisIndex.
        /// </summary>
        private List<double> _currentIntensityPercentageRatios;

        /// <summary>
        /// The parameter lists depend on the user's authority, so they are rebuilt when it changes.
        /// </summary>
        private async void Global_UserAuthorityChangedEvent(object sender, EventArgs e)
        {
            await InitializeSampleParametersAsync();
        }

        /// <summary>
        /// Rebuilds every channel's parameter and data-type lists. InitializedSampleParameters
        /// stays false until the rebuild ends, and a database error is reported with a message box.
        /// Parameters are loaded once per motor, so the lists hold the first motor's items followed
        /// by the next motor's.
        /// </summary>
        private async Task InitializeSampleParametersAsync()
        {
            Model.InitializedSampleParameters = false;
            var servoNumber = CurrentDevice.ServoNumber;
            if (_provider.CheckIfDataExist(servoNumber))
            {
                foreach (var c in Model.ChannelCollection)
                {
                    c.Parameters.Items.Clear();
                    // ETS/EDS and 8-channel devices get a leading "None" entry at index 0.
                    if (CurrentDevice.IsETSorEDS || CurrentDevice.IsSupport8ChannelsSampling)
                        c.Parameters.Items.Add(new OscilloscopeParameter
                        {
                            Name = Resources.None,
                            Address = 0,
                            DataType = DataType.Int16
                        });
                }

                for (var axisIndex = 0; axisIndex < CurrentDevice.Motors.Count; axisIndex++)
                {
                    #region 获取所有采样参数

                    var items =
                        await _provider
                            .GetItemsAsync<OscilloscopeParameter>(servoNumber);
                    // Guests lose every parameter whose authority is above advanced.
                    if (CurrentAuthority == Authority.Guest)
                        items.RemoveAll(x => x.Authority.IsBeyondAdvanced());
                    foreach (var parameter in items)
                    {
                        // With more than one motor, names get a "#n " prefix, which
                        // GetSelectedMotorNames later parses back.
                        if (CurrentDevice.Motors.Count > 1)
                            parameter.Name = $"#{axisIndex + 1} {parameter.Name}";
                        parameter.AxisIndex = axisIndex;
                        // Each axis's registers are offset by axisIndex × AddressOffset; for
                        // example, with an offset of 256, axis 1's address grows by 256.
                        parameter.Address += axisIndex *
                                             (int) CurrentDevice.ServoConfiguration.AxisInfomation
                                                 .AddressOffset;
                    }

                    // After sorting and linking, sub-items (SubNo set) are removed, so only
                    // top-level parameters remain.
                    items.Sort();
                    items.LinkParentAndChildren();
                    items.RemoveAll(p => p.SubNo != null);

                    #endregion

                    foreach (var item in items)
                        for (var j = 0; j < Model.ChannelCollection.Count; j++)
                        {
                            var channel = Model.ChannelCollection[j];
                            // After the removal above SubNo is always null here. Plain items go to
                            // every channel, items with 2 children go only to even channels, and
                            // items with 4 children go to channels 0, 4 and so on. Items with any
                            // other child count are not added.
                            if (item.SubNo == null && item.Children.Count == 0)
                                channel.Parameters.Items.Add(item);
                            else if (item.Children.Count == 2 && j % 2 == 0)
                                channel.Parameters.Items.Add(item);
                            else if (item.Children.Count == 4 && j % 4 == 0)
                                channel.Parameters.Items.Add(item);
                        }

                    for (var index = 0; index < Model.ChannelCollection.Count; index++)
                    {
                        var channel = Model.ChannelCollection[index];
                        // This loop runs once per motor, so the data types and default selections
                        // from the last motor's pass are the ones that remain.
                        channel.SpecifyDataTypes.Items.Clear();
                        if (CurrentDevice.IsSupport8ChannelsSampling)
                        {
                            // On 8-channel devices the allowed types depend on the channel's
                            // position in its group of four: position 0 allows up to 64-bit,
                            // positions 1 and 2 up to 32-bit, and position 3 only 16-bit.
                            switch (channel.Index % 4)
                            {
                                case 0:
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed32BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned32BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed64BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned64BitDecimal
                                    });
                                    break;
                                case 1:
                                case 2:
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed32BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned32BitDecimal
                                    });
                                    break;
                                case 3:
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned16BitDecimal
                                    });
                                    break;
                            }

                            // Channels 0–3 start on Items[1], the first entry after "None"; the
                            // other channels start on "None".
                            channel.Parameters.SelectedItem =
                                index < 4 ? channel.Parameters.Items[1] : channel.Parameters.Items[0];
                        }
                        else
                        {
                            // Each channel starts on a different parameter; on ETS/EDS the index
                            // is shifted by one to skip "None" and then clamped to the list. For
                            // example, with 3 items, channel 4 gives 5, which is clamped to 2.
                            var channelIndex = CurrentDevice.IsETSorEDS ? index + 1 : index;
                            if (channelIndex >= channel.Parameters.Items.Count)
                                channelIndex = channel.Parameters.Items.Count - 1;
                            channel.Parameters.SelectedItem = channel.Parameters.Items[channelIndex];
                            // Channels 0, 2 and 4 allow 16- and 32-bit types, and channels 1, 3
                            // and 5 allow only 16-bit; any other channel index gets no types.
                            switch (channel.Index)
                            {
                                case 0:
                                case 2:
                                case 4:
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed32BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned32BitDecimal
                                    });
                                    break;
                                case 1:
                                case 3:
                                case 5:
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Signed16BitDecimal
                                    });
                                    channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper
                                    {
                                        SpecifyDataType = SpecifyDataType.Unsigned16BitDecimal
                                    });
                                    break;
                            }
                        }

                        channel.SpecifyDataTypes.SelectedItem = channel.GetSpecifyDataType();
                    }
                }

                // Developer-level users get an extra entry at the end of every channel's list,
                // with Adjuster authority.
                if (CurrentAuthority.IsBeyondDeveloper())
                    for (var i = 0; i < Model.ChannelCollection.Count; i++)
                        Model.ChannelCollection[i].Parameters.Items.Add(new OscilloscopeParameter
                        {
                            Name = Resources.OtherSampleParameter,
                            Address = 0,
                            Authority = Authority.Adjuster,
                            DataType = DataType.Int16
                        });
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError, Resources.Oscilloscope);
            }

            // The view is centered and the flag is set even when the database check fails.
            CenterCommand_OnExecute(null);
            Model.InitializedSampleParameters = true;
        }

        /// <summary>
        /// Rebuilds the ratio list from the servo. On 8-channel devices, the rated current of motor
        /// i is read at the base address plus i × AddressOffset, and each ratio is 100 / rated; for
        /// example, 250 gives 0.4. Otherwise a single ratio k × 100 / rated is stored, so k 0.3536
        /// and rated 1000 give 0.03536.
        /// </summary>
        private async Task GetCurrentIntensityPercentageRatioAsync()
        {
            _currentIntensityPercentageRatios = new List<double>();
            if (CurrentDevice.IsSupport8ChannelsSampling)
            {
                for (uint i = 0; i < CurrentDevice.Motors.Count; i++)
                {
                    var result = await Adapter.ReadAsync(_servoCommands.Oscilloscope_RatedCurrentIntensityCommand
                                                             .Address +
                                                         i * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset);
                    var sample = result;
                    _currentIntensityPercentageRatios.Add(100.0 / sample);
                }
            }
            else
            {
                var result = await Adapter.ReadAsync(_servoCommands.Oscilloscope_RatedCurrentIntensityCommand.Address);
                var totalCurrentInt16 = result;
                var k = await ConvertMotorPowerToKRatioAsync();
                _currentIntensityPercentageRatios.Add(k * 100 / totalCurrentInt16);
            }
        }

        /// <summary>
        /// Returns the k factor used in the single-ratio case. The ET_C series always gets 0.3536
        /// without reading the servo. Otherwise the bit field at BitNumber of the power-level
        /// register selects the factor: 0–5, 14 and 15 give 0.1768; 6–8 give 0.3536; 9–13 give
        /// 0.7072; any other value throws.
        /// </summary>
        private async Task<double> ConvertMotorPowerToKRatioAsync()
        {
            if (CurrentDevice.ServoNumber.Series == ServoSeries.ET_C)
                return 0.3536;
            var motorPowerLevelAddress = _servoCommands.Oscilloscope_MotorPowerLevelCommand.Address;
            if (_servoCommands.Oscilloscope_MotorPowerLevelCommand.BitNumber == null)
                throw new InvalidOperationException("Oscilloscope motor power level address bit number is null.");
            var bitNumber = (int) _servoCommands.Oscilloscope_MotorPowerLevelCommand.BitNumber.Value;

            var result = await Adapter.ReadAsync(motorPowerLevelAddress);
            var value = ((uint) result).GetNumberBit(bitNumber);
            switch (value)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 14:
                case 15:
                    return 0.1768;
                case 6:
                case 7:
                case 8:
                    return 0.3536;
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                    return 0.7072;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Required by IPanel; activation changes are ignored.
        /// </summary>
        public void OnIsActiveChanged(bool isActive)
        {
            // No required to implement
        }

        #endregion

        #endregion
    }
}
