using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Fft.Models;
using IXDELIA.PriraDex.Business.Fft.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using OxyPlot;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Fft.ViewModels
{
    /// <summary>
    /// FFT panel: samples the drive's FFT object through the oscilloscope at the chosen frequency,
    /// then shows the spectrum and its two highest frequency points.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private CancellationTokenSource _cts;

        public MainPanelViewModel()
        {
            StartCommand = new RelayCommand(Start);
            StopCommand = new RelayCommand(Stop);
            CenterCommand = new RelayCommand(() => Model.Center());
            EraseCommand = new RelayCommand(() => Model.Erase());
        }

        public MainPanelModel Model { get; } = new MainPanelModel();

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public ICommand CenterCommand { get; }

        public ICommand EraseCommand { get; }

        public int HashCode { get; set; }

        public void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor ?? CurrentDevice.Motors.FirstOrDefault();
            Model.AxisNumber = (ushort) ((Model.Motor?.AxisNumber ?? 0) + 1);
            Model.ServoName = CurrentDevice.ServoName;
            Model.MotorName = Model.Motor?.Name;
        }

        public void OnRender()
        {
        }

        /// <summary>
        /// A running sampling is stopped; the panel always closes.
        /// </summary>
        public bool PreviewClose()
        {
            if (Model.IsBusy)
            {
                Stop();
            }

            return true;
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void Dispose()
        {
            PreviewClose();
        }

        /// <summary>
        /// Arms the oscilloscope with the FFT object as channel 0, waits until the data is ready,
        /// reads Fft_SampleDataCountFft samples from the FFT buffer and analyses them.
        /// </summary>
        private async void Start()
        {
            if (Model.IsBusy)
            {
                return;
            }

            if (CurrentDevice.IsSampling)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DeviceIsSampling, Resources.FFT);
                return;
            }

            Model.Start();
            Model.ProgressValue = 0;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            var commands = CurrentDevice.ServoConfiguration.ServoAddresses;
            var axisNumber = Model.Motor?.AxisNumber ?? 0;
            try
            {
                // The oscilloscope period is a count of the drive's base sample periods.
                var period = (int) Math.Round(1000000.0 / Model.SampleFrequency / CurrentDevice.ServoNumber.GetSamplePeriod());
                await Adapter.WriteAsync(commands.Oscilloscope_StartOrStopCommand, 0, axisNumber);
                await Adapter.WriteAsync(commands.Oscilloscope_SamplePeriodCommand, Math.Max(period, 1), axisNumber);
                await Adapter.WriteAsync(commands.Oscilloscope_SampleParameter0Command, commands.Fft_SampleObjectInstance, axisNumber);
                await Adapter.WriteAsync(commands.Oscilloscope_TriggerModeCommand, 0, axisNumber);
                await Adapter.WriteAsync(commands.Oscilloscope_StartOrStopCommand, 1, axisNumber);
                while (!Methods.JudgeIfDataIsReady((uint) await Adapter.ReadAsync(commands.Oscilloscope_CheckIfDataAvailableCommand, axisNumber)))
                {
                    await Task.Delay(100, token);
                }

                var count = Math.Min(commands.Fft_SampleDataCountFft, FftAlgorithm.PointsCount);
                var samples = new long[FftAlgorithm.PointsCount];
                for (var read = 0; read < count;)
                {
                    token.ThrowIfCancellationRequested();
                    var length = Math.Min(commands.Oscilloscope_PointsCountOneTime, count - read);
                    var values = await Adapter.ReadFromAsync(commands.Fft_SampleBufferCommand.Address + (uint) read, (uint) length, axisNumber);
                    for (var i = 0; i < length; i++)
                    {
                        samples[read + i] = (short) values[i];
                    }

                    read += length;
                    Model.ProgressValue = read * 1.0 / count;
                }

                Analyse(samples);
            }
            catch (OperationCanceledException)
            {
                Logger.Info("FFT sampling was stopped.");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read FFT data.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSampleData, Resources.FFT);
            }
            finally
            {
                await SendStopCommandAsync(axisNumber);
                Model.Stop();
            }
        }

        private void Stop()
        {
            _cts?.Cancel();
        }

        private async Task SendStopCommandAsync(uint axisNumber)
        {
            try
            {
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_StartOrStopCommand, 0, axisNumber);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to stop sampling.");
            }
        }

        /// <summary>
        /// Fills the spectrum curve (bins 1..511 at i * SampleFrequency / 1024 Hz) and the two
        /// frequency points.
        /// </summary>
        private void Analyse(long[] samples)
        {
            Model.MPlot = samples;
            var spectrum = FftAlgorithm.Transform(samples);
            Model.MFft = FftAlgorithm.Amplitudes(spectrum);
            FftAlgorithm.FindPeaks(spectrum, Model.SampleFrequency, Model.MaxArray, Model.IndexMax);
            Model.Points.Clear();
            for (var i = 1; i < FftAlgorithm.PointsCount / 2; i++)
            {
                Model.Points.Add(new DataPoint(i * (double) Model.SampleFrequency / FftAlgorithm.PointsCount, Model.MFft[i]));
            }

            Model.FirstFrequency = Model.MaxArray[0, 0];
            Model.FirstAmplitude = Model.MaxArray[0, 1];
            Model.SecondFrequency = Model.MaxArray[1, 0];
            Model.SecondAmplitude = Model.MaxArray[1, 1];
            Model.Center();
        }
    }
}
