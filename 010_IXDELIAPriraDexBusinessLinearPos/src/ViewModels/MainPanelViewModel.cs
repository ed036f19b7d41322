using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Models;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Properties;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Views;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;
using NLog;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using static IXDELIA.PriraDex.Global.Shared.Events;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using Application = System.Windows.Application;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ViewModels
{
    /// <summary>
    /// The panel's view model, after 008's: it writes the test and servo parameters and the four
    /// oscilloscope channels the model chose, starts a capture, waits for the ready flag and reads
    /// the frames into the model's series.
    /// </summary>
    public class MainPanelViewModel : IPanel, IViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private CancellationTokenSource _cts;
        private bool _started;
        private double _samplePeriodInMillisecond;
        private string _currentMotorName = "";

        public MainPanelViewModel()
        {
            Model = new LinearPositionAndSpeedLoopParametersAdjustModel();
            StartCommand = new RelayCommand(StartCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            EraseCommand = new RelayCommand(() => Model.Erase());
            CenterCommand = new RelayCommand(() => Model.Center());
            ShowMoreParametersCommand = new RelayCommand(async () => await Methods.OpenWindow<MoreParametersDialog>());
            ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            if (CurrentDevice.ServoStatus == ServoStatus.Normal && CurrentDevice.Motors.Any())
            {
                _currentMotorName = CurrentDevice.Motors[0].Name;
            }
        }

        public int HashCode { get; set; }
        public LinearPositionAndSpeedLoopParametersAdjustModel Model { get; }
        public ICommand StartCommand { get; }
        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }
        public ICommand SaveImageCommand { get; }
        public ICommand SaveImageToClipboardCommand { get; }
        public ICommand ShowMoreParametersCommand { get; }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void OnRender()
        {
            OnLoaded(null);
        }

        public async void OnLoaded(Motor motor = null)
        {
            try
            {
                Model.Reset();
                await Model.InitializeParametersAsync();
            }
            catch (DataException e)
            {
                Logger.Error(e, "Failed to initialize parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.DatabaseError,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
                return;
            }

            if (CurrentDevice.ServoStatus != ServoStatus.Normal)
            {
                return;
            }

            try
            {
                await Model.ReadParametersAsync();
                Model.IsParametersReady = true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
            }
        }

        public bool PreviewClose()
        {
            return true;
        }

        public void Dispose()
        {
            ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            _cts?.Cancel();
            if (Model.IsBusy)
            {
                Model.Stop();
            }
        }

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
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
            }
            else
            {
                await Start();
            }

            _started = false;
        }

        /// <summary>
        /// Each step shows its own error and ends the run; Model.Stop always runs at the end.
        /// </summary>
        private async Task Start()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Model.Start();
            Model.ProgressValue = 0;
            Model.BusyHeader = Resources.SettingParameters;
            string failure = Resources.FailedToWriteParameters;
            try
            {
                await Model.WriteTestAndServoParametersAsync();
                failure = Resources.FailedToSetSampleParameters;
                await Model.WriteSampleTypesAsync();
                var samplePeriod = await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SamplePeriodCommand.Address);
                // The register holds a multiple of the drive's base period (microseconds).
                _samplePeriodInMillisecond = samplePeriod * CurrentDevice.ServoNumber.GetSamplePeriod() / 1000;
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_StartOrStopCommand.Address, 1);
                failure = Resources.FailedToCheckSampleData;
                await WaitForSamplingDoneAsync(token);
                failure = Resources.FailedToReadSampleData;
                await ReadSampleDataAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error(e, failure);
                Model.IsBusy = false;
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, failure,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
            }
            finally
            {
                Model.Stop();
            }
        }

        private async Task WaitForSamplingDoneAsync(CancellationToken token)
        {
            var addresses = CurrentDevice.ServoConfiguration.ServoAddresses;
            var requireTime = TimeSpan.FromMilliseconds(_samplePeriodInMillisecond * addresses.Oscilloscope_PointsCountPerChannel);
            var stopWatch = Stopwatch.StartNew();
            while (true)
            {
                token.ThrowIfCancellationRequested();
                var leftSampleTime = requireTime - stopWatch.Elapsed;
                Model.BusyHeader = string.Format(Resources.WaitingForServoPrepared, (uint)Math.Abs(leftSampleTime.TotalSeconds));
                Model.ProgressValue = requireTime.TotalMilliseconds > 0 ? stopWatch.ElapsedMilliseconds / requireTime.TotalMilliseconds : 0;
                var result = await Adapter.ReadAsync(addresses.Oscilloscope_CheckIfDataAvailableCommand.Address);
                if (Methods.JudgeIfDataIsReady((uint)result))
                {
                    return;
                }

                if (leftSampleTime > TimeSpan.FromSeconds(1))
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), token);
                }
            }
        }

        /// <summary>
        /// Each frame holds the left type's words, then the right type's (see
        /// CalculateChannelsCount): two signed words for velocity or current, two 32-bit values
        /// (high word second) for position, one signed word and an unused one for position offset.
        /// </summary>
        private async Task ReadSampleDataAsync(CancellationToken token)
        {
            var addresses = CurrentDevice.ServoConfiguration.ServoAddresses;
            var frameLength = Model.CalculateChannelsCount(Model.LeftSampleType, Model.RightSampleType);
            var leftLength = Model.CalculateChannelsCount(Model.LeftSampleType);
            var startAddress = addresses.Oscilloscope_DataStartCommand.Address;
            var endAddress = startAddress + (uint)(addresses.Oscilloscope_PointsCountPerChannel * frameLength);
            // Whole frames per read, so a frame never spans two reads.
            var step = (uint)Math.Max(frameLength, addresses.Oscilloscope_PointsCountOneTime / frameLength * frameLength);
            Model.BusyHeader = Resources.CollectingDataAndEstimateTime;
            for (var i = startAddress; i < endAddress; i += step)
            {
                token.ThrowIfCancellationRequested();
                var count = Math.Min(step, endAddress - i);
                var values = (await Adapter.ReadFromAsync(i, count)).Select(x => (short)(ushort)x).ToList();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    for (var j = 0; j + frameLength <= values.Count; j += frameLength)
                    {
                        AddPoints(Model.LeftFirstLineSeries, Model.LeftSecondLineSeries, Model.LeftSampleType, values, j);
                        AddPoints(Model.RightFirstLineSeries, Model.RightSecondLineSeries, Model.RightSampleType, values, j + leftLength);
                    }

                    Model.PlotModel.InvalidatePlot(true);
                });
                Model.ProgressValue = (double)(i + count - startAddress) / (endAddress - startAddress);
            }
        }

        private void AddPoints(LineSeries first, LineSeries second, int sampleType, System.Collections.Generic.IList<short> values, int index)
        {
            var x = first.Points.Count * _samplePeriodInMillisecond;
            switch ((SampleType)sampleType)
            {
                case SampleType.Position:
                    first.Points.Add(new DataPoint(x, Methods.CombineTwo16Bits((ushort)values[index + 1], (ushort)values[index])));
                    second.Points.Add(new DataPoint(x, Methods.CombineTwo16Bits((ushort)values[index + 3], (ushort)values[index + 2])));
                    break;
                case SampleType.PositionOffset:
                    first.Points.Add(new DataPoint(x, values[index]));
                    break;
                default:
                    first.Points.Add(new DataPoint(x, values[index]));
                    second.Points.Add(new DataPoint(x, values[index + 1]));
                    break;
            }
        }

        private void SaveImageCommand_OnExecute()
        {
            if (!Model.HasDataPoint)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
                return;
            }

            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Image Files|*.png|" + "All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Resources.LinearPositionAndSpeedLoopParametersAdjust,
                    _currentMotorName, CurrentDevice.ServoName),
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(saveFileDialog.FileName);
                Methods.OpenContainingFolder(saveFileDialog.FileName);
            }
        }

        private void SaveImageToClipboardCommand_OnExecute()
        {
            if (!Model.HasDataPoint)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NoImageToBeSaved,
                    Resources.LinearPositionAndSpeedLoopParametersAdjust);
                return;
            }

            BitmapSource bitmapSource = (Model.PlotModel.PlotView as PlotBase)?.ToBitmap();
            if (bitmapSource != null)
            {
                Clipboard.SetImage(bitmapSource);
            }
        }

        private void Global_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            _cts?.Cancel();
        }
    }
}
