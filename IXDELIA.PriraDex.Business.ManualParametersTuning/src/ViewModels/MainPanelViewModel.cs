/*
 * Runs a manual servo-tuning test from a WPF panel. It writes tuning parameters, puts the drive
 * into test mode and starts a test. It then waits for the oscilloscope buffer, reads the recorded
 * samples in chunks and plots them on the model's left and right line series. Bound commands call
 * async methods that read and write device addresses from CurrentDevice's configuration through
 * the shared Adapter; the single-register helpers log IOExceptions and rethrow them to callers
 * that show messages. A CancellationTokenSource per run lets Stop, Dispose or a new Start end the
 * polling and reading loops, which run on the thread pool while points are added through the
 * dispatcher. Results can be saved as XML saved-lines data, as a text table or as a bitmap, and
 * Dispose detaches the global event handlers and returns the device to normal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Models;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Properties;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Views;
using IXDELIA.PriraDex.Global.Shared;
using NLog;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LineSeries = OxyPlot.Series.LineSeries;
using XYAxisSeries = OxyPlot.Series.XYAxisSeries;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.ViewModels
{
    /// <summary>
    /// The host calls OnLoaded or OnRender to reload parameters, PreviewClose before closing, and
    /// Dispose afterwards. Dispose is the only place the static event handlers attached in the
    /// constructor are removed, so skipping it keeps this instance referenced and reacting to
    /// device events.
    /// </summary>
    public class MainPanelViewModel : IPanel, IViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string AssemblyId = "ManualParametersTuning";
        /// <summary>
        /// Set once by RecordCurrentMotorName from the constructor. It stays empty when the device
        /// is not realtime or the motor lookup throws, and it goes into default file names and the
        /// saved MotorNames.
        /// </summary>
        private string _currentMotorName = "";
        /// <summary>
        /// One source per Start run. Stop, Dispose and the next Start cancel it, which ends the
        /// test-mode poll, the sampling wait and the chunked read.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Cleared at every Start and set only after an XML save, so PreviewClose asks again when
        /// data was only exported as text.
        /// </summary>
        private bool _dataHasBeenSaved;
        /// <summary>
        /// Per-channel sample count read from the device after sampling ends. Multiplied by the
        /// channel count, it gives the number of words ReadSampleDataAsync fetches.
        /// </summary>
        private int _sampleCountPerChannel;
        /// <summary>
        /// Raw sample-time register value multiplied by 100 in Start. WaitForSamplingDoneAsync
        /// treats it as milliseconds, and ReadSampleDataAsync divides it by 1000 to space points on
        /// the X axis.
        /// </summary>
        private int _sampleTime;
        /// <summary>
        /// Re-entrancy guard for StartCommand_OnExecute, so repeated clicks while a run is in
        /// progress are ignored.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Creates the model and binds each command to its handler, then subscribes to the static
        /// Events. Those subscriptions last until Dispose removes them.
        /// </summary>
        public MainPanelViewModel()
        {
            Model = new ManualParametersTuningModel();

            ToggleServoStatusCommand = new RelayCommand(ToggleServoStatus);
            StartCommand = new RelayCommand(StartCommand_OnExecute);
            StopCommand = new RelayCommand(Stop);
            OpenDataCommand = new RelayCommand(OpenData);
            SaveDataCommand = new RelayCommand(SaveDataCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            ShowMoreParametersCommand = new RelayCommand(ShowMoreParametersDialog);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);

            Events.ServoConnectedEvent += Events_ServoConnectedEvent;
            Events.CreateOfflineSeriesEvent += Events_CreateOfflineSeriesEvent;
            // Two handlers share this event: one exits test mode, the other switches the servo
            // off. Both are async void, so the raiser does not await them and their device writes
            // may interleave.
            Events.RecoverServoStatusEvent += Events_ExitTestMode;
            Events.RecoverServoStatusEvent += Events_ServoOff;

            RecordCurrentMotorName();
        }

        /// <summary>
        /// Only a realtime device is asked for its first motor. Any exception, such as an empty
        /// motor list, is swallowed and leaves the name empty.
        /// </summary>
        private void RecordCurrentMotorName()
        {
            if (CurrentDevice.ServoStatus == ServoStatus.Realtime)
                try
                {
                    _currentMotorName = CurrentDevice.Motors[0].Name;
                }
                catch
                {
                }
        }

        /// <summary>
        /// Reloads the model through OnLoaded; the device steps there run only when the servo is
        /// realtime.
        /// </summary>
        private void Events_CreateOfflineSeriesEvent(object sender, ServoSeries e)
        {
            OnLoaded();
        }

        /// <summary>
        /// Saves the plot as a PNG chosen in a dialog, with a default name built from the motor and
        /// servo names, then opens the containing folder. With no points it only shows an
        /// information message.
        /// </summary>
        private void SaveImageCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Image Files|*.png|All Files|*.*",
                    FileName = Methods.GenerateDefaultDataFileName(Resources.ManualTurningImage, _currentMotorName,
                        CurrentDevice.ServoName)
                };
                // The null-conditional skips the save when the plot view is not a PlotBase.
                if (saveFileDialog.ShowDialog() == true)
                {
                    (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(saveFileDialog.FileName);

                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                }

            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.ManualTuning);
            }
        }

        /// <summary>
        /// Copies the rendered plot to the clipboard. Nothing is copied when the view gives no
        /// bitmap, and an empty chart gets the same message as the image save.
        /// </summary>
        private void SaveImageToClipboardCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                var image = (Model.PlotModel.PlotView as PlotBase)?.ToBitmap();
                if (image != null)
                {
                    Clipboard.SetImage(image);
                }
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.ManualTuning);
            }
        }

        public int HashCode { get; set; }

        public ICommand CenterCommand { get; }

        public ICommand EraseCommand { get; }

        public ManualParametersTuningModel Model { get; }

        public ICommand OpenDataCommand { get; }

        public ICommand SaveDataCommand { get; }

        public ICommand SaveImageCommand { get; }

        public ICommand SaveImageToClipboardCommand { get; }

        public ICommand ShowMoreParametersCommand { get; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public ICommand ToggleServoStatusCommand { get; }

        /// <summary>
        /// Async void teardown, so the caller cannot await it and device writes continue after it
        /// returns. Handlers are detached first so device events stop re-entering this instance
        /// while it shuts down.
        /// </summary>
        public async void Dispose()
        {
            Events.ServoConnectedEvent -= Events_ServoConnectedEvent;
            Events.CreateOfflineSeriesEvent -= Events_CreateOfflineSeriesEvent;
            Events.RecoverServoStatusEvent -= Events_ExitTestMode;
            Events.RecoverServoStatusEvent -= Events_ServoOff;

            // Cancelling before Model.Stop lets any running poll or chunked read end on its next
            // token check.
            _cts?.Cancel();
            if (Model.IsBusy)
            {
                Model.Stop();
            }

            Model.ShowTooltip = false;
            Model.ShowDataPoints = false;
            Model.UseRuler = false;

            // Device cleanup runs only in realtime. The test is stopped before test mode is
            // exited, and the servo-off step has its own try so a test-mode failure does not
            // prevent it. Failures are logged, not rethrown.
            if (CurrentDevice.ServoStatus == ServoStatus.Realtime)
            {
                try
                {
                    await StopTestAsync();
                    await ExitTestModeAsync();
                }
                catch (IOException ioException)
                {
                    Logger.Error(ioException, "Failed to exit test mode with a IOException.");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Failed to exit test mode.");
                }

                try
                {
                    if (Model.IsServoOn)
                    {
                        await ServoOffAsync();
                        Logger.Info("Off servo successfully.");
                    }
                }
                catch (IOException ioException)
                {
                    Logger.Error(ioException, "Failed to servo off with a IOException.");
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Failed to servo off.");
                }
            }
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        /// <summary>
        /// Loads parameter definitions, then, only for a realtime device, reads the current values
        /// and enters test mode. A database failure aborts everything. A read failure is reported
        /// but test mode is still entered.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            try
            {
                Model.Reset();
                await Model.InitializeParametersAsync();
            }
            catch (DataException dataException)
            {
                Logger.Error(dataException, "Failed to initialize parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError, Resources.ManualTuning);
                return;
            }

            // A device that is not realtime stops here with the definitions loaded and
            // IsParametersReady left unchanged.
            if (CurrentDevice.ServoStatus != ServoStatus.Realtime)
            {
                return;
            }

            try
            {
                await Model.ReadParametersAsync();
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to read parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters,
                    Resources.ManualTuning);
            }

            try
            {
                await EnterTestModeAsync();
                // IsParametersReady is set only after the test-mode write succeeds, whatever the
                // parameter read did.
                Model.IsParametersReady = true;
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to enter test mode.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToEnterTestMode,
                    Resources.ManualTuning);
            }
        }

        /// <summary>
        /// Rendering repeats the whole OnLoaded sequence, including the device reads and the
        /// test-mode write.
        /// </summary>
        public void OnRender()
        {
            OnLoaded();
        }

        /// <summary>
        /// Returns false to keep the window open. A busy run needs an OK to continue. With no plot
        /// model closing is allowed at once; otherwise unsaved points trigger a yes/no/cancel
        /// prompt.
        /// </summary>
        public bool PreviewClose()
        {
            const bool success = true;
            if (Model.IsBusy)
            {
                if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                        Resources.CloseWindowWhenReadingData,
                        "PriraDex V3") == false)
                {
                    return false;
                }
            }

            if (Model.PlotModel == null)
            {
                return true;
            }

            // The prompt appears only when points exist and _dataHasBeenSaved is false, so after
            // an XML save closing goes ahead without asking.
            if (Model.HasDataPoint && !_dataHasBeenSaved)
            {
                var saveData =
                    MessageBoxHelper.ShowMessageBoxWithYesNoCancelButton(WarningLevel.Warning,
                        Resources.AskForSavingDataBeforeClose,
                        Resources.ManualTuning);
                switch (saveData)
                {
                    // No discards, erases the chart and allows closing. Yes does the same only
                    // after the save succeeds; otherwise, like Cancel, it keeps the window open.
                    case true:
                        // SaveData returns false when the dialog is cancelled or the text write
                        // fails.
                        if (!SaveData())
                        {
                            return false;
                        }
                        Model.Erase();
                        return success;
                    case false:
                        Model.Erase();
                        return success;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the exit-test-mode value only on a realtime device. Any failure is logged rather
        /// than thrown, since nothing awaits an async void handler.
        /// </summary>
        private async void Events_ExitTestMode(object sender, EventArgs e)
        {
            if (CurrentDevice.ServoStatus == ServoStatus.Realtime)
            {
                try
                {
                    await ExitTestModeAsync();
                    Logger.Info("Exit test mode successfully.");
                }
                catch (Exception exception)
                {
                    Logger.Error($"Exit test mode failed: {exception.Message}");
                }
            }
        }

        /// <summary>
        /// Keeps requesting test mode on the thread pool. An already cancelled token returns at
        /// once. Otherwise the loop ends when the status matches, when the 100 ms delay is
        /// cancelled (throwing TaskCanceledException), or when a read or write throws.
        /// </summary>
        private async Task CheckIfInTestModeAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                while (true)
                {
                    var queryResult =
                        await Adapter.ReadAsync(
                            CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_EnterOrExitTestModeCommand.Address);
                    // The poll ends once Methods.GetNumberBit(result, 0, 2) gives 1; any other
                    // value causes 1 to be written again to the same command address.
                    if (Methods.GetNumberBit((uint)queryResult, 0, 2) == 1)
                    {
                        return;
                    }

                    await Adapter.WriteAsync(
                        CurrentDevice.ServoConfiguration.ServoAddresses
                            .ManualParametersTuning_EnterOrExitTestModeCommand
                            .Address, 1);
                    await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                }
            }, token);
        }

        /// <summary>
        /// Writes 1 to the shared enter/exit test-mode address; ExitTestModeAsync writes 0 to the
        /// same address. IOExceptions are logged and rethrown for the caller to report.
        /// </summary>
        private static async Task EnterTestModeAsync()
        {
            try
            {
                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_EnterOrExitTestModeCommand
                        .Address,
                    1);
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to enter test mode.");
                throw;
            }
        }

        private static async Task ExitTestModeAsync()
        {
            try
            {
                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_EnterOrExitTestModeCommand
                        .Address,
                    0);
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to exit test mode.");
                throw;
            }
        }

        /// <summary>
        /// Reads the oscilloscope buffer in chunks on the thread pool and appends decoded frames to
        /// the plot. Each frame holds the left type's channels followed by the right type's. When
        /// every chunk is read it calls Stop; a cancelled token returns without calling it.
        /// </summary>
        private async Task ReadSampleDataAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                // Progress and header are reset because WaitForSamplingDoneAsync left its own
                // values there.
                Model.ProgressValue = 0;
                Model.BusyHeader = Resources.CollectingDataAndEstimateTime;
                var stopWatch = Stopwatch.StartNew();
                var channelsCount = Model.CalculateChannelsCount(Model.LeftSampleType, Model.RightSampleType);
                var startAddress
                    = CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_DataStartCommand.Address;
                // Exclusive end address. For example, 1000 samples per channel with 3 channels
                // gives startAddress + 3000.
                var lastAddress = startAddress + _sampleCountPerChannel * channelsCount;
                var readLength
                    = (uint)CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleCountOneTime;
                const int sampleCount = 1000;

                for (var i = startAddress; i < lastAddress; i += readLength)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // Trims the final chunk to the words that remain. With 3000 words and 512-word
                    // chunks, the chunk at offset 2560 reads 440.
                    if (i + readLength > lastAddress)
                    {
                        readLength = (uint)lastAddress - i;
                    }

                    try
                    {
                        var valuesInt = await Adapter.ReadFromAsync(i, readLength);
                        // Casting each register value through ushort to short reads it as signed
                        // 16-bit, so 65535 becomes -1 and 32768 becomes -32768.
                        var values = valuesInt.Select(x => (short)(ushort)x).ToList();

                        // Points are added on the UI thread with a blocking Invoke, so the next
                        // chunk is not read until this one is plotted.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            for (var j = 0; j < values.Count; j += channelsCount)
                            {
                                // Skips a trailing partial frame. With 10 words and 4 channels, j
                                // = 8 would need indexes 8 to 11, so it is skipped.
                                if (j + channelsCount >= values.Count + 1)
                                {
                                    continue;
                                }

                                // Velocity uses one word per series. Position builds one value per
                                // series from two words, passing the word at the higher index
                                // first. Any other left type throws ArgumentOutOfRangeException.
                                switch ((SampleType)Model.LeftSampleType)
                                {
                                    case SampleType.Velocity:
                                        // Each series takes X from its own point count. With
                                        // _sampleTime 500, the third point (count 2) lands at 2 *
                                        // 500 / 1000 = 1.0.
                                        var firstX = Model.LeftFirstLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var zero = values[j];
                                        Model.LeftFirstLineSeries.Points.Add(new DataPoint(firstX, zero));

                                        var secondX = Model.LeftSecondLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var oneHundredAndNinetyNine = values[j + 1];
                                        Model.LeftSecondLineSeries.Points.Add(new DataPoint(secondX, oneHundredAndNinetyNine
                                        ));
                                        break;
                                    case SampleType.Position:
                                        var zeroPosition = Model.LeftFirstLineSeries.Points.Count * (double)_sampleTime
                                                           / sampleCount;
                                        var leftTemp =
                                            Methods.CombineTwo16Bits((ushort)values[j + 1], (ushort)values[j]);
                                        Model.LeftFirstLineSeries.Points.Add(new DataPoint(zeroPosition, leftTemp));

                                        var rightPosition = Model.LeftSecondLineSeries.Points.Count * (double)_sampleTime
                                                            / sampleCount;
                                        var rightTemp = Methods.CombineTwo16Bits((ushort)values[j + 3],
                                            (ushort)values[j + 2]);
                                        Model.LeftSecondLineSeries.Points.Add(new DataPoint(rightPosition, rightTemp
                                        ));
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }

                                // Right channels come right after the left ones, so their offset
                                // equals the left type's channel count.
                                var offset = Model.CalculateChannelsCount(Model.LeftSampleType);

                                switch ((SampleType)Model.RightSampleType)
                                {
                                    // With no right type, continue moves to the next frame without
                                    // touching the right series.
                                    case SampleType.None:
                                        continue;
                                    case SampleType.Velocity:
                                        var firstX = Model.RightFirstLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var firstValue = values[j + offset];
                                        Model.RightFirstLineSeries.Points.Add(new DataPoint(firstX, firstValue));

                                        var secondX = Model.RightSecondLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var secondValue = values[j + offset + 1];
                                        Model.RightSecondLineSeries.Points.Add(new DataPoint(secondX, secondValue));
                                        break;
                                    case SampleType.Position:
                                        var zero = Model.RightFirstLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var leftTemp =
                                            Methods.CombineTwo16Bits((ushort)values[j + offset + 1],
                                                (ushort)values[j + offset]);
                                        Model.RightFirstLineSeries.Points.Add(new DataPoint(zero, leftTemp));

                                        var one = Model.RightSecondLineSeries.Points.Count * (double)_sampleTime / sampleCount;
                                        var rightTemp
                                            = Methods.CombineTwo16Bits((ushort)values[j + offset + 3],
                                                (ushort)values[j + offset + 2]);
                                        Model.RightSecondLineSeries.Points.Add(new DataPoint(one, rightTemp));
                                        break;
                                    case SampleType.Offset:
                                        // Adds one derived point per frame, using the X of the
                                        // left first series' latest point and the gap between the
                                        // two left series' latest Y values, e.g. 120 - 100 = 20.
                                        // It depends on the left switch having just added this
                                        // frame's points.
                                        var offsetX = Model.LeftFirstLineSeries.Points.Last().X;
                                        var offsetY = Model.LeftSecondLineSeries.Points.Last().Y
                                                 - Model.LeftFirstLineSeries.Points.Last().Y;
                                        Model.RightFirstLineSeries.Points.Add(new DataPoint(offsetX, offsetY));
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }

                            // Redraws once per chunk, after every frame in it has been added.
                            Model.PlotModel.InvalidatePlot(true);
                        });

                        // step counts the words read before this chunk. Raising it to at least 1
                        // keeps the time estimate below from dividing by zero.
                        var step = i - startAddress;
                        if (step <= 0)
                        {
                            step = 1;
                        }

                        // With 3000 words and 512-word chunks, the chunk at offset 1024 reports
                        // 1024 / 3000 ≈ 0.34.
                        Model.ProgressValue = (double)step / (lastAddress - (long)startAddress);
                        var leftoverCount = lastAddress - i;
                        var elapsedTime = stopWatch.Elapsed;
                        // The estimate appears only after one second and scales the average time
                        // per word so far. 1500 words left at 2000 ms per 500 words gives 6000 ms,
                        // shown as 6 seconds.
                        if (elapsedTime > TimeSpan.FromSeconds(1))
                        {
                            var leftoverTime = leftoverCount * (elapsedTime.TotalMilliseconds / step);
                            Model.BusyHeader = string.Format(
                                Resources.CollectingDataAndShowTime,
                                (int)TimeSpan.FromMilliseconds(leftoverTime).TotalSeconds);
                        }
                    }
                    catch (IOException ioException)
                    {
                        Logger.Error(ioException, "Failed to read sample data.");
                        // Rethrown out of Task.Run so Start can report the failure; chunks already
                        // plotted stay on the chart.
                        throw;
                    }
                }

                // Switches the servo off and stops the test without being awaited.
                Stop();
            }, token);
        }

        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }

        private void EraseCommand_OnExecute(object e)
        {
            // Erasing is skipped when the chart has no points.
            if (Model.HasDataPoint)
            {
                Model.Erase();
            }
        }

        private void Events_ServoConnectedEvent(object sender, EventArgs e)
        {
            OnLoaded();
        }

        /// <summary>
        /// Lets the user pick a data file, checks it with the toolkit validator, and passes a valid
        /// file to the saved-lines panel through a shared event instead of plotting it here.
        /// </summary>
        private void OpenData()
        {
            var openFileDialog =
                new OpenFileDialog
                {
                    Filter = "Manual Tuning Data Files|*.esv3mp|All Files|*.*"
                };
            if (openFileDialog.ShowDialog() == true)
            {
                if (!ToolkitMethods.JudgeIfAvaliableSavedLinesData(openFileDialog.FileName))
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotAValidSavedLinesDataFile,
                        Resources.ManualTuning);
                    return;
                }

                Events.OpenSavedLinesPanel(this, openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Builds a SavedLines record from the model and plot, asks for a target file, and writes
        /// either XML or a text table. Returns true after a successful write and false when the
        /// dialog is cancelled or the text write fails.
        /// </summary>
        private bool SaveData()
        {
            var properties = TypeDescriptor.GetProperties(typeof(ManualParametersTuningModel));
            var testCommandWaveProperties = new List<PropertyDescriptor>();
            var testParameterProperties = new List<PropertyDescriptor>();
            var servoParameterProperties = new List<PropertyDescriptor>();
            for (var i = 0; i < properties.Count; i++)
            {
                // Only browsable properties are kept, grouped by category resource. The saved list
                // runs test-command-wave, then test parameters, then servo parameters; properties
                // in other categories are left out.
                if (Methods.GetAttribute<BrowsableAttribute>(properties[i]).Browsable)
                {
                    var category = Methods.GetAttribute<CategoryAttribute>(properties[i])?.Category;
                    if (category == Resources.TestCommandWave)
                    {
                        testCommandWaveProperties.Add(properties[i]);
                    }
                    else if (category == Resources.TestParameters)
                    {
                        testParameterProperties.Add(properties[i]);
                    }
                    else if (category == Resources.ServoParameters)
                    {
                        servoParameterProperties.Add(properties[i]);
                    }
                }
            }

            // Servo parameters are ordered by PropertyOrderAttribute. When either property lacks
            // the attribute, the pair compares as equal.
            servoParameterProperties.Sort((property1, property2) =>
            {
                var order1 = Methods.GetAttribute<PropertyOrderAttribute>(property1)?.Order;
                var order2 = Methods.GetAttribute<PropertyOrderAttribute>(property2)?.Order;
                if (order1 != null && order2 != null)
                {
                    return (int)order1 - (int)order2;
                }

                return 0;
            });
            var savedLinesData = new SavedLines
            {
                ServoName = CurrentDevice.ServoName,
                MotorNames = Methods.TrimMotorName(_currentMotorName),
                Type = SavedLinesType.ParametersTuningHook,
                Title = Resources.OfflineManualParametersTuningData,
                EsProperties = new List<EsProperty>()
            };

            var allPropertyInfos = new List<PropertyDescriptor>();
            allPropertyInfos.AddRange(testCommandWaveProperties);
            allPropertyInfos.AddRange(testParameterProperties);
            allPropertyInfos.AddRange(servoParameterProperties);
            foreach (var propertyInfo in allPropertyInfos)
            {
                var value = propertyInfo.GetValue(Model);
                // A Parameter wrapper is stored as its inner Value.
                if (propertyInfo.GetValue(Model) is Parameter parameter)
                {
                    value = parameter.Value;
                }

                // When an ItemsSource attribute is present, the source is instantiated and the
                // value is replaced by the DisplayName of the entry whose int Value matches. With
                // no match or a null value, the raw value is kept.
                var attribute = Methods.GetAttribute<ItemsSourceAttribute>(propertyInfo);
                if (attribute != null)
                {
                    var instance = Activator.CreateInstance(attribute.Type) as IItemsSource;
                    var displayName = instance?.GetValues()
                        .FirstOrDefault(x => value != null && (int)x.Value == (int)value)?.DisplayName;
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        value = displayName;
                    }
                }

                // Ids join the assembly id and the property name with a dot.
                savedLinesData.EsProperties.Add(new EsProperty
                {
                    Name = propertyInfo.DisplayName,
                    Id = $"{AssemblyId}.{propertyInfo.Name}",
                    Value = value
                });
            }

            // The X axis is always stored; each Y axis is stored only when its first series is
            // visible.
            savedLinesData.EsLinearAxises.Add(new EsLinearAxis
            {
                Key = Model.XAxis.Key,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle,
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                Title = Model.XAxis.Title,
                Unit = Model.XAxis.Unit,
                Angle = Model.XAxis.Angle
            });
            if (Model.LeftFirstLineSeries.IsVisible)
            {
                savedLinesData.EsLinearAxises.Add(new EsLinearAxis
                {
                    Key = Model.LeftYAxis.Key,
                    MajorGridlineStyle = Model.LeftYAxis.MajorGridlineStyle,
                    Position = Model.LeftYAxis.Position,
                    PositionTier = Model.LeftYAxis.PositionTier,
                    Title = Model.LeftYAxis.Title,
                    Unit = Model.LeftYAxis.Unit,
                    Angle = Model.LeftYAxis.Angle
                });
            }

            if (Model.RightFirstLineSeries.IsVisible)
            {
                savedLinesData.EsLinearAxises.Add(new EsLinearAxis
                {
                    Key = Model.RightYAxis.Key,
                    MajorGridlineStyle = Model.RightYAxis.MajorGridlineStyle,
                    Position = Model.RightYAxis.Position,
                    PositionTier = Model.RightYAxis.PositionTier,
                    Title = Model.RightYAxis.Title,
                    Unit = Model.RightYAxis.Unit,
                    Angle = Model.RightYAxis.Angle
                });
            }

            // Only visible line series are stored, with OxyPlot colours converted to WPF colours
            // and points copied into Point arrays.
            foreach (var plotSeries in Model.PlotModel.Series)
            {
                if (plotSeries is LineSeries lineSeries && lineSeries.IsVisible)
                {
                    savedLinesData.EsLineSeries.Add(new EsLineSeries
                    {
                        Color = Color.FromArgb(lineSeries.Color.A, lineSeries.Color.R, lineSeries.Color.G,
                            lineSeries.Color.B),
                        LineStyle = lineSeries.LineStyle,
                        Title = lineSeries.Title,
                        TrackerFormatString = lineSeries.TrackerFormatString,
                        XAxisKey = lineSeries.XAxisKey,
                        YAxisKey = lineSeries.YAxisKey,
                        Points = lineSeries.Points.Select(p => new Point(p.X, p.Y)).ToArray()
                    });
                }
            }

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Manual Tuning Data Files|*.esv3mp|Text Files|*.txt|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Resources.ManualTurningData, _currentMotorName,
                    CurrentDevice.ServoName)
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // A name ending in .txt gets a space-padded table of Y values; the savedLinesData
                // built above is not written in that branch.
                if (saveFileDialog.FileName.EndsWith(".txt"))
                {
                    // Every plot series adds a column, visible or not; a series that is not a
                    // LineSeries adds an empty list.
                    var allDataPoints = new List<List<double>>();
                    foreach (var plotSeries in Model.PlotModel.Series)
                    {
                        var onePointList = new List<double>();
                        if (plotSeries is LineSeries lineSeries)
                        {
                            lineSeries.Points.Select(p => p.Y).ForEach(onePointList.Add);
                        }

                        allDataPoints.Add(onePointList);
                    }

                    try
                    {
                        using var fs = File.Create(saveFileDialog.FileName);
                        using var streamWriter = new StreamWriter(fs);
                        // The header lists the series titles separated by two spaces; a series
                        // that is not a LineSeries writes an empty title.
                        Model.PlotModel.Series.Select(s => (s as LineSeries)?.Title)
                            .ForEach(n => { streamWriter.Write($"{n}  "); });
                        streamWriter.Write("\r\n");
                        // The first series sets the row count. Each cell is the invariant-culture
                        // Y value padded to 10 characters, or blanks where a shorter series has no
                        // value, e.g. 1.5 becomes "1.5" plus seven spaces.
                        for (var i = 0; i < allDataPoints.First().Count; i++)
                        {
                            for (var j = 0; j < allDataPoints.Count; j++)
                            {
                                streamWriter.Write(
                                    $@"{(i < allDataPoints[j].Count ? allDataPoints[j][i].ToString(CultureInfo.InvariantCulture) : string.Empty).PadRight(10, ' ')}");
                            }

                            streamWriter.Write("\r\n");
                        }

                        streamWriter.Flush();
                        return true;
                    }
                    catch (Exception exception)
                    {
                        // A failed text write is only logged, and the method falls through to
                        // return false.
                        Logger.Error(exception, "Failed to save data as text.");
                    }
                }
                else
                {
                    // Only the XML branch marks the data saved and opens the containing folder.
                    Methods.SerializeObjectToXml(savedLinesData, saveFileDialog.FileName);
                    _dataHasBeenSaved = true;
                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no points it shows an information message; otherwise it saves and ignores the
        /// result.
        /// </summary>
        private void SaveDataCommand_OnExecute(object e)
        {
            if (Model.HasDataPoint == false)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoDataToBeSaved,
                    Resources.ManualTuning);
                return;
            }

            SaveData();
        }

        /// <summary>
        /// Switches the servo off only when this panel had turned it on, and logs any failure.
        /// </summary>
        private async void Events_ServoOff(object sender, EventArgs e)
        {
            try
            {
                if (Model.IsServoOn)
                {
                    await ServoOffAsync();
                    Logger.Info("Off servo successfully.");
                }
            }
            catch (Exception exception)
            {
                Logger.Error("ManualParameterTuning servo off failed:{0}", exception.Message);
            }
        }

        /// <summary>
        /// Writes 0 to the jog servo-enable address and clears IsServoOn, but only on a realtime
        /// device. Otherwise nothing is written and the flag keeps its value.
        /// </summary>
        private async Task ServoOffAsync()
        {
            try
            {
                if (CurrentDevice.ServoStatus == ServoStatus.Realtime)
                {
                    await Adapter.WriteAsync(
                        CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ServoEnableCommand.Address, 0);
                    Model.IsServoOn = false;
                }
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to servo off.");
                throw;
            }
        }

        /// <summary>
        /// Shows a warning and writes nothing when the device already reports servo on, so
        /// IsServoOn is set only after this panel's own write of 1.
        /// </summary>
        private async Task ServoOnAsync()
        {
            try
            {
                if (CurrentDevice.IsServoOn)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DeviceIsServoOn,
                        Resources.ManualTuning);
                    return;
                }

                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Jog_ServoEnableCommand.Address, 1);
                Model.IsServoOn = true;
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to servo on.");
                throw;
            }
        }

        private async void ShowMoreParametersDialog()
        {
            await Methods.OpenWindow<MoreParametersDialog>();
        }

        /// <summary>
        /// Runs one test: write parameters, ensure test mode, start the test, read the sample time,
        /// wait for the buffer, read the sample count, then read and plot the data. Each
        /// IOException clears IsBusy, shows its own message and is rethrown to the outer catch,
        /// which ends the run without further notice.
        /// </summary>
        private async Task Start()
        {
            try
            {
                Model.BusyHeader = Resources.SettingParameters;
                // Cancelling the previous source before making a new one stops loops still running
                // from an earlier run.
                _cts?.Cancel();
                Model.Start();
                _dataHasBeenSaved = false;
                _cts = new CancellationTokenSource();
                _sampleCountPerChannel = 0;
                Model.ProgressValue = 0;
                try
                {
                    await Model.WriteParametersAsync();
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to write parameters.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToWriteParameters,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    // A cancellation during this poll is not caught here; it reaches the outer
                    // catch and ends the run.
                    await CheckIfInTestModeAsync(_cts.Token);
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to enter test mode.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToEnterTestMode,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    await StartTestAsync();
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to start test.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStartTest,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    _sampleTime = await ReadSampleTimeAsync();
                    // The raw register value is scaled by 100, so 5 becomes 500, which the wait
                    // loop treats as 500 ms.
                    _sampleTime *= 100;
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to read sample time.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleTime,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    // A cancelled wait is swallowed, so the sample count is still read.
                    // ReadSampleDataAsync then gets an already cancelled token and ends with
                    // TaskCanceledException, which is also swallowed.
                    await WaitForSamplingDoneAsync(_cts.Token);
                }
                catch (TaskCanceledException)
                {
                    // ignored
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to check sample data.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToCheckSampleData,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    _sampleCountPerChannel = await ReadSampleCountAsync();
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to read sample count.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleCount,
                        Resources.ManualTuning);
                    throw;
                }

                try
                {
                    await ReadSampleDataAsync(_cts.Token);
                }
                catch (TaskCanceledException)
                {
                    // ignored
                }
                catch (IOException ioException)
                {
                    Model.IsBusy = false;
                    Logger.Error(ioException, "Failed to read sample data.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleData,
                        Resources.ManualTuning);
                    throw;
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs after success, failure or cancellation, so the model always leaves its busy
                // state.
                Model.Stop();
            }
        }

        /// <summary>
        /// Ignores re-entry while a run is active and refuses to start while the device is already
        /// sampling. The guard is cleared only after Start returns.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            if (CurrentDevice.IsSampling)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DeviceIsSampling,
                    Resources.ManualTuning);
            }
            else
            {
                await Start();
            }
            _started = false;
        }

        /// <summary>
        /// Cancels the current run, then switches the servo off and stops the test. A failure in
        /// either write shows the servo-off message. Being async void, it is not awaited by callers
        /// such as ReadSampleDataAsync.
        /// </summary>
        private async void Stop()
        {
            _cts?.Cancel();
            try
            {
                await ServoOffAsync();
                await StopTestAsync();
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to servo off.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToServoOff,
                    Resources.ManualTuning);
            }
        }

        private async Task StopTestAsync()
        {
            try
            {
                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_StartOrStopTestCommand
                        .Address,
                    0);
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to stop test.");
                throw;
            }
        }

        /// <summary>
        /// Writes 1 to the start/stop test address; StopTestAsync writes 0 to the same address.
        /// </summary>
        private static async Task StartTestAsync()
        {
            try
            {
                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_StartOrStopTestCommand
                        .Address,
                    1);
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to start test.");
                throw;
            }
        }

        private static async Task<int> ReadSampleCountAsync()
        {
            try
            {
                var count = await Adapter.ReadAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleCountCommand.Address);
                return count;
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to read sample count.");
                throw;
            }
        }

        /// <summary>
        /// Reads the raw sample-time register; Start multiplies the result by 100.
        /// </summary>
        private static async Task<int> ReadSampleTimeAsync()
        {
            try
            {
                var count = await Adapter.ReadAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleTimeCommand.Address);
                return count;
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException, "Failed to read sample time.");
                throw;
            }
        }

        /// <summary>
        /// Polls the data-available status on the thread pool while showing a countdown from
        /// _sampleTime. It ends when Methods.JudgeIfDataIsReady accepts the status or the token is
        /// cancelled.
        /// </summary>
        private async Task WaitForSamplingDoneAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                var stopWatch = Stopwatch.StartNew();
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // With _sampleTime 3000 and 1.2 s elapsed, 1.8 s remain and the header shows
                    // 1. Once the time has passed, the overrun is shown as a positive number
                    // instead.
                    var totalSampleTime = TimeSpan.FromMilliseconds(_sampleTime);
                    var leftSampleTime = totalSampleTime - stopWatch.Elapsed;

                    var leftSampleTimeInSecond = leftSampleTime.TotalSeconds;
                    if (leftSampleTimeInSecond < 0)
                    {
                        leftSampleTimeInSecond = Math.Abs(leftSampleTime.TotalSeconds);
                    }

                    Model.BusyHeader = string.Format(Resources.WaitingForServoPrepared,
                        (uint)leftSampleTimeInSecond);
                    // Progress keeps growing past 1 when the device takes longer than _sampleTime:
                    // 4500 ms elapsed of 3000 gives 1.5.
                    Model.ProgressValue = stopWatch.ElapsedMilliseconds / totalSampleTime.TotalMilliseconds;
                    var result =
                        await Adapter.ReadAsync(
                            CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_CheckIfDataAvailableCommand
                                .Address);
                    if (Methods.JudgeIfDataIsReady((uint)result))
                    {
                        return;
                    }

                    // Waits a second between polls while more than a second remains; in the last
                    // second and after it, polls repeat with no delay.
                    if (leftSampleTime > TimeSpan.FromSeconds(1))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1), token);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Turns the servo off when this panel has it on, and on otherwise. Failures either way are
        /// shown to the user.
        /// </summary>
        private async void ToggleServoStatus()
        {
            if (Model.IsServoOn)
            {
                try
                {
                    await ServoOffAsync();
                }
                catch (IOException ioException)
                {
                    Logger.Error(ioException, "Failed to servo off.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToServoOff,
                        Resources.ManualTuning);
                }
            }
            else
            {
                try
                {
                    // Without main power the user must confirm with OK. Cancel aborts, and going
                    // ahead is logged as a warning.
                    if (!CurrentDevice.IsConnectedMainPower)
                    {
                        if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                                Resources.ServoUnconnectMainPower, Resources.ManualTuning) == false)
                        {
                            return;
                        }

                        Logger.Warn("Servo not connected main power, but the user chooses to continue.");
                    }

                    await ServoOnAsync();
                }
                catch (IOException ioException)
                {
                    Logger.Error(ioException, "Failed to servo on.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToServoOn,
                        Resources.ManualTuning);
                }
            }
        }
    }
}
