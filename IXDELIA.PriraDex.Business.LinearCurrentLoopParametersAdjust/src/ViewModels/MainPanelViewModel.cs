/*
 * Drives a panel that tunes a servo's linear current loop and plots the resulting two-channel
 * current trace. On load it resets the model, initializes parameters from the database and, if the
 * servo status is normal, reads them from the servo. Start writes the parameters, computes a scale
 * ratio, triggers sampling and reads a sample period. It then polls a status register until data
 * is ready or an error is reported, and reads the oscilloscope buffer in chunks into two line
 * series. The steps share fields (_cts, _samplePeriod, the ratio and status flags), so each must
 * run before the step that reads its result. The other commands save or copy the plot image, erase
 * it or center it, and a servo-disconnect event cancels any run.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Models;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;
using NLog;
using OxyPlot.Series;
using OxyPlot.Wpf;
using static IXDELIA.PriraDex.Global.Shared.Events;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using Application = System.Windows.Application;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.ViewModels
{
    internal class MainPanelViewModel: IPanel, IViewModel, IDisposable
    {
        #region ====== members ======

        private const string AssemblyId = "LinearCurrentLoopParametersAdjust";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Token source for the run in progress; Start replaces it, and Stop, Dispose and the
        /// disconnect handler cancel it to end the polling and reading loops.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Re-entry guard for the start command; it is cleared after Start returns, and Start
        /// catches all its own exceptions, so it is reset on failure too.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// Sample period used as milliseconds per point, both for the expected sampling time and as
        /// the x spacing between plotted points.
        /// </summary>
        private double _samplePeriod = 0;
        private bool _isDataReady = false;
        private bool _deviceHasException = false;
        /// <summary>
        /// Multiplier that turns a raw signed sample into a percentage of rated current; set by
        /// GetCurrentIntensityPercentageRatioAsync before any data is read.
        /// </summary>
        private double _currentIntensityPercentageRatios;
        /// <summary>
        /// Used only for the default image file name; it stays empty if the servo was not normal or
        /// the name could not be read when the view model was built.
        /// </summary>
        private string _currentMotorName = "";

        #endregion

        #region ====== construction methods ======

        public MainPanelViewModel()
        {
            Model = new LinearCurrentLoopParametersAdjustModel();

            StartCommand = new RelayCommand(StartCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);

            // Runs once, so the name reflects the device at construction, not at save time.
            RecordCurrentMotorName();
        }

        #endregion

        #region ====== properties ======

        public int HashCode { get; set; }
        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }
        public LinearCurrentLoopParametersAdjustModel Model { get; }
        public ICommand SaveImageCommand { get; }
        public ICommand SaveImageToClipboardCommand { get; }
        public ICommand StartCommand { get; }

        #endregion

        #region ====== IPanel methods ======

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void OnRender()
        {
            // The handler is removed again in Dispose.
            ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            OnLoaded(null);
        }

        /// <summary>
        /// Initializes and then reads parameters; errors are caught and shown here because an async
        /// void method cannot pass exceptions to its caller.
        /// </summary>
        public async void OnLoaded(Motor? motor = null)
        {
            try
            {
                // Reset comes first so values from an earlier device or run are not mixed with the
                // new ones.
                Model.Reset();
                await Model.InitializeParametersAsync();
            }
            catch (DataException e)
            {
                Logger.Error(e, "Failed to initialize parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError,
                    Resources.LinearCurrentLoopParametersAdjust);
                // Reading from the servo is skipped when the database step failed.
                return;
            }

            // If the device status is not normal, return
            if (CurrentDevice.ServoStatus != ServoStatus.Normal)
            {
                return;
            }

            try
            {
                await Model.ReadParametersAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters,
                    Resources.LinearCurrentLoopParametersAdjust);
            }
        }

        public bool PreviewClose()
        {
            return true;
        }

        /// <summary>
        /// Cancelling first lets any running wait or read loop exit; Model.Stop is called only when
        /// the model reports it is busy.
        /// </summary>
        public async void Dispose()
        {
            ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            _cts?.Cancel();
            if (Model.IsBusy)
            {
                Model.Stop();
            }

            Model.ShowTooltip = false;
            Model.ShowDataPoints = false;
        }

        #endregion

        #region ====== private methods ======

        /// <summary>
        /// Records current motor name for using in saving data file.
        /// </summary>
        private void RecordCurrentMotorName()
        {
            if (CurrentDevice.ServoStatus != ServoStatus.Normal)
            {
                return;
            }

            try
            {
                // An empty or missing motor list throws here, and the empty catch leaves the name
                // empty instead of failing construction.
                _currentMotorName = CurrentDevice.Motors[0].Name;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refuses to start while another page is sampling; otherwise runs the whole tuning
        /// sequence.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            // Control flag, avoid multi-click.
            if (_started)
            {
                return;
            }

            _started = true;

            // If sampling is running on other page, prohibit parameter adjust repeatedly.
            if (CurrentDevice.IsSampling)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DeviceIsSampling,
                    Resources.LinearCurrentLoopParametersAdjust);
            }
            else
            {
                await Start();
            }

            _started = false;
        }

        /// <summary>
        /// Runs the steps strictly in order: write parameters, get ratio, start sampling, read
        /// period, wait, read data. On a failing step it clears IsBusy, logs, shows a message and
        /// rethrows to the outer catch, which swallows it. Only the listed exception types get a
        /// message; anything else goes silently to the outer catch. The finally block always calls
        /// Model.Stop.
        /// </summary>
        private async Task Start()
        {
            try
            {
                Model.BusyHeader = Resources.SettingParameters;
                // Cancels a previous run's token before the model is started and a fresh token
                // source is created.
                _cts?.Cancel();
                Model.Start();
                _cts = new CancellationTokenSource();
                Model.ProgressValue = 0;

                try
                {
                    await Model.WriteParametersAsync();
                }
                catch (IOException e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to write parameters.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToWriteParameters,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }

                try
                {
                    // This step catches every exception type, including the
                    // InvalidOperationException and ArgumentOutOfRangeException thrown while
                    // deriving the power ratio.
                    await GetCurrentIntensityPercentageRatioAsync();
                }
                catch (Exception e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to get CurrentIntensity Percentage Ratio.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                        Resources.FailedToGetCurrentIntensityPercentageRatio,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }

                try
                {
                    await StartCheckAsync();
                }
                catch (IOException e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to start check.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToStartCheck,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }

                try
                {
                    // The raw register value is scaled by 0.125; for example a raw 16 gives a
                    // period of 2.0.
                    _samplePeriod = await ReadSamplePeriodAsync() * 0.125;
                }
                catch (IOException e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to read sample period.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSamplePeriod,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }

                try
                {
                    // A cancelled wait is ignored here; the next step then starts with the same
                    // cancelled token and returns through its own TaskCanceledException handler.
                    await WaitForSamplingDoneAsync(_cts.Token);
                }
                catch (TaskCanceledException)
                {
                }
                catch (IOException e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to check sample data.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToCheckSampleData,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }

                // Status codes 2 to 5 set this flag; the token is cancelled and the data read is
                // skipped.
                if (_deviceHasException)
                {
                    Stop();
                    return;
                }

                try
                {
                    await ReadSampleDataAsync(_cts.Token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                catch (IOException e)
                {
                    Model.IsBusy = false;
                    Logger.Error(e, "Failed to read sample data.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleData,
                        Resources.LinearCurrentLoopParametersAdjust);
                    throw;
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                Model.Stop();
            }
        }

        private void SaveImageCommand_OnExecute()
        {
            // Saving is offered only when the plot holds data; otherwise an information message is
            // shown.
            if (Model.HasDataPoint)
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "Image Files|*.png|" + "All Files|*.*",
                    FileName = Methods.GenerateDefaultDataFileName(Resources.CurrentLoopAdjustImage, _currentMotorName,
                        CurrentDevice.ServoName),
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(saveFileDialog.FileName);
                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                }
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.LinearCurrentLoopParametersAdjust);
            }
        }

        private void SaveImageToClipboardCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                BitmapSource? bitmapSource = (Model.PlotModel.PlotView as PlotBase)?.ToBitmap();
                if (bitmapSource != null)
                {
                    Clipboard.SetImage(bitmapSource);
                }
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.LinearCurrentLoopParametersAdjust);
            }
        }

        private void EraseCommand_OnExecute(object? e)
        {
            if (Model.HasDataPoint)
            {
                Model.Erase();
            }
        }

        private void CenterCommand_OnExecute(object? e)
        {
            Model.Center();
        }

        /// <summary>
        /// Returns the raw sample-period register; Start applies the scaling.
        /// </summary>
        private async Task<int> ReadSamplePeriodAsync()
        {
            try
            {
                return await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses
                    .LinearCurrentLoopParametersAdjust_ReadSamplePeriodCommand.Address);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Failed to read sample period.");
                throw;
            }
        }

        private async Task StartCheckAsync()
        {
            try
            {
                // Writing 1 to this address starts sampling; WaitForSamplingDoneAsync later reads
                // the same address as a status code.
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses
                    .LinearCurrentLoopParametersAdjust_StartSampleAndCheckStatusCommand.Address, 1);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Failed to start check.");
                throw;
            }
        }

        private async Task WaitForSamplingDoneAsync(CancellationToken token)
        {
            // Runs on a worker thread and resets both flags first, so a previous run's result
            // cannot end this wait early.
            await Task.Run(async () =>
            {
                _isDataReady = false;
                _deviceHasException = false;
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // Expected sampling time is the period times the points per channel; for
                    // example 2 ms times 4000 points gives 8000 ms.
                    var sp = TimeSpan.FromMilliseconds(_samplePeriod *
                                                       CurrentDevice.ServoConfiguration.ServoAddresses
                                                           .Oscilloscope_PointsCountPerChannel);
                    var leftSampleTime = sp - stopWatch.Elapsed;
                    double absTime = leftSampleTime.TotalSeconds;
                    // Once sampling overruns, the remaining time turns negative and the header
                    // shows the overrun instead. For example 9.5 s elapsed on an 8 s run shows 1
                    // after the uint cast.
                    if (absTime < 0)
                    {
                        absTime = Math.Abs(leftSampleTime.TotalSeconds);
                    }

                    Model.BusyHeader = string.Format(Resources.WaitingForServoPrepared, (uint)absTime);
                    // Progress is elapsed over expected time, so it can pass 1 after an overrun.
                    Model.ProgressValue = stopWatch.ElapsedMilliseconds / sp.TotalMilliseconds;

                    int status = await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses
                        .LinearCurrentLoopParametersAdjust_StartSampleAndCheckStatusCommand.Address);
                    // A status of 0 keeps polling and 1 marks data ready. Codes 2 to 5 each show
                    // their own error and set the exception flag. Any other value throws, which
                    // Start's specific catches do not handle, so it ends silently in the outer
                    // catch.
                    switch (status)
                    {
                        case 0: // Do nothing.
                            break;
                        case 1:
                            _isDataReady = true;
                            break;
                        case 2:
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.ServoOnException,
                                Resources.LinearCurrentLoopParametersAdjust);
                            _deviceHasException = true;
                            break;
                        case 3:
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.ServoWarningException,
                                Resources.LinearCurrentLoopParametersAdjust);
                            _deviceHasException = true;
                            break;
                        case 4:
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                                Resources.ServoMagneticDetectionUndoneException,
                                Resources.LinearCurrentLoopParametersAdjust);
                            _deviceHasException = true;
                            break;
                        case 5:
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.ServoNotOnMainsException,
                                Resources.LinearCurrentLoopParametersAdjust);
                            _deviceHasException = true;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (_isDataReady || _deviceHasException)
                    {
                        return;
                    }

                    // Waits one second between polls only while more than a second of sampling
                    // remains; after that the register is polled back to back. Cancelling the
                    // delay throws TaskCanceledException.
                    if (leftSampleTime > TimeSpan.FromSeconds(1))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1), token);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Only cancels the token; model busy state is cleared by Model.Stop elsewhere.
        /// </summary>
        private void Stop()
        {
            _cts?.Cancel();
        }

        private async Task ReadSampleDataAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                Model.ProgressValue = 0;
                Model.BusyHeader = Resources.CollectingDataAndEstimateTime;
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                var address = CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_DataStartCommand.Address;
                // Two interleaved channels take two registers per point. For example a start of
                // 1000 with 4000 points gives an end of 9000.
                long addressEnd = address + CurrentDevice.ServoConfiguration.ServoAddresses
                    .Oscilloscope_PointsCountPerChannel * 2;
                // Registers read per request; with a step of 100 the range above takes 80 reads.
                var step = (uint)CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleCountOneTime;
                uint index = address;
                while (index < addressEnd)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (index + step > addressEnd)
                    {
                        // Shortens the last request so it does not read past the end; for example
                        // index 8950 with end 9000 reduces the step to 50.
                        step = (uint)addressEnd - index;
                    }

                    try
                    {
                        var values = await Adapter.ReadFromAsync(index, step);
                        // Reinterprets each 16-bit register as signed, so 65535 becomes -1.
                        var result = values.Select(x => (short)(ushort)x).ToList();
                        // Series are changed on the UI dispatcher, and Invoke blocks the worker
                        // until the points are added and the plot is redrawn.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            for (var ii = 0; ii < result.Count; ii += 2)
                            {
                                // This equals ii + 1 < Count, so a trailing unpaired value is
                                // dropped. Even values go to the first series and odd values to
                                // the second.
                                if (ii + 2 < (result.Count + 1))
                                {
                                    // The x value comes from the existing point count, so each
                                    // chunk continues the time axis of the previous one.
                                    var x1 = Model.FirstLineSeries.Points.Count * _samplePeriod;
                                    var y1 = result[ii] * _currentIntensityPercentageRatios;
                                    Model.FirstLineSeries.Points.Add(new OxyPlot.DataPoint(x1, y1));

                                    var x2 = Model.SecondLineSeries.Points.Count * _samplePeriod;
                                    var y2 = result[ii + 1] * _currentIntensityPercentageRatios;
                                    Model.SecondLineSeries.Points.Add(new OxyPlot.DataPoint(x2, y2));
                                }
                            }

                            Model.PlotModel.InvalidatePlot(true);
                        });

                        // Offset of the chunk just read, counted before index advances. It is
                        // unsigned, so the check catches only the first chunk's 0, which becomes 1
                        // to avoid dividing by zero.
                        var value = index - address;
                        if (value <= 0)
                        {
                            value = 1;
                        }

                        Model.ProgressValue = value / (double)(addressEnd - address);

                        var left = addressEnd - index;
                        var elapsed = stopWatch.Elapsed;
                        if (elapsed > TimeSpan.FromSeconds(1))
                        {
                            // Remaining registers times the average milliseconds per register. For
                            // example 2000 registers in 2000 ms with 6000 left gives 6 seconds.
                            var estimatedTimeMs = left * (elapsed.TotalMilliseconds / value);
                            Model.BusyHeader = string.Format(Resources.CollectingDataAndShowTime,
                                (int)TimeSpan.FromMilliseconds(estimatedTimeMs).TotalSeconds);
                        }
                    }
                    catch (IOException e)
                    {
                        Logger.Error(e, "Failed to read sample data.");
                        throw;
                    }

                    index += step;
                }

                // Cancels the token after a complete read.
                Stop();
            }, token);
        }
        
        #region ====== event handlers ======

        /// <summary>
        /// Cancels any running loop and stops the model so the busy state clears when the servo
        /// disconnects.
        /// </summary>
        private void Global_ServoDisConnectedEvent(object? sender, EventArgs e)
        {
            Stop();
            Model.Stop();
        }

        /// <summary>
        /// Sets the sample-to-percent multiplier from the rated current register. On 8-channel
        /// devices it is 100 / rated, so a rating of 2000 gives 0.05 and a raw 1000 plots as 50.
        /// Other devices also multiply by the power ratio k.
        /// </summary>
        private async Task GetCurrentIntensityPercentageRatioAsync()
        {
            if (CurrentDevice.IsSupport8ChannelsSampling)
            {
                int currentLimit = await Adapter.ReadAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_RatedCurrentIntensityCommand.Address +
                    0 * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset);
                _currentIntensityPercentageRatios = 100d / currentLimit;
            }
            else
            {
                int currentLimit = await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses
                    .Oscilloscope_RatedCurrentIntensityCommand.Address);
                double k = await ConvertMotorPowerToKRatioAsync();
                _currentIntensityPercentageRatios = k * 100d / Convert.ToInt32(currentLimit);
            }
        }

        /// <summary>
        /// The L2N series uses a fixed ratio without reading the device. Other series read a
        /// register and extract a power level using the configured bit number. A missing bit number
        /// throws, and Start reports that as a ratio failure.
        /// </summary>
        private async Task<double> ConvertMotorPowerToKRatioAsync()
        {
            if (CurrentDevice.ServoNumber.Series == ServoSeries.L2N)
            {
                return 0.3536;
            }

            var address = CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_MotorPowerLevelCommand.Address;
            var bitNo = CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_MotorPowerLevelCommand.BitNumber;
            if (bitNo == null)
            {
                throw new InvalidOperationException("Oscilloscope motor power level address bit number is null.");
            }

            int value = await Adapter.ReadAsync(address);
            uint level = Methods.GetNumberBit((uint)value, (int)bitNo, sizeof(ushort) * 8);
            switch (level)
            {
                // Levels 0 to 5, 14 and 15 give 0.1768; 6 to 8 give 0.3536; 9 to 13 give 0.7072.
                // Any higher level throws.
                case >= 0 and <= 5:
                case 14 or 15:
                    return 0.1768;
                case >= 6 and <= 8:
                    return 0.3536;
                case >= 9 and <= 13:
                    return 0.7072;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #endregion
    }
}
