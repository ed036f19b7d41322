/*
 * Runs FFT spectrum analysis for one servo, either on data sampled live from the device or on data
 * loaded from files, and shows the spectrum and its peaks through FFTModel. A live run goes from
 * the Start command through ExecuteStart and StartSample, which configure the oscilloscope
 * registers and start sampling; CheckIfDataAvailable then polls a status register and hands off to
 * ReadDataUsbAsync or ReadData depending on the servo type. The USB path feeds the native FFT
 * export and DispalyFftGraph, while the serial path uses the managed radix-2 transform in fft_1d
 * followed by SpectrumCorret, CalculateMaxMin and DrawFft. Files are routed by extension into the
 * same two paths. The udata, dataAver, mag, freqs and pStructMaxAmp fields hold the last native
 * call's inputs and outputs for SaveData, and _cts is shared by start and stop so any Stop ends
 * the polling loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using IXDELIA.PriraDex.Advance.DataModels.FFT;
using IXDELIA.PriraDex.Advance.DataServices;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Microsoft.Win32;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    /// <summary>
    /// Document view model bound to FFTModel; it raises UpdateProGridEvent after a language change
    /// so the property grid can rebuild its localized labels.
    /// </summary>
    public class FFTViewModel : DocumentViewModel, INavigationAware, IUpdatePropertiesGrid
    {
        #region params

        /// <summary>
        /// Cancels the polling and reading loops; ExecuteStart cancels the old source before making
        /// a new one, and StopAsync cancels the current one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True only after a successful .esvfft save; any newly sampled or loaded data resets it,
        /// and PreviewClose uses it to decide whether to offer saving before close.
        /// </summary>
        private bool _bSavedData = false;
        /// <summary>
        /// Guards ExecuteStart against re-entry while a run is still awaiting its sampling and
        /// reading steps.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Magnitudes below this are treated as zero in Sinc and SpectrumCorret to avoid dividing
        /// by a near-zero value.
        /// </summary>
        double TOLERANCE = 1E-22;
        private IServo _servo;
        /// <summary>
        /// Localized status text shown while waiting for the device; reloaded in OnLocalized and
        /// again at each StartSample.
        /// </summary>
        private string _prepSample;
        /// <summary>
        /// Localized format string that takes the remaining seconds as its single argument, used by
        /// both read paths.
        /// </summary>
        private string _sampleTip;
        /// <summary>
        /// Raised to the view to show confirmations and notifications; the view decides how they
        /// are presented.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest;
        //offline
        private double[] dataAver;
        /// <summary>
        /// mag and freqs are always allocated with 513 entries before the native call;
        /// DispalyFftGraph plots them as (frequency, magnitude) pairs.
        /// </summary>
        private double[] mag;
        private double[] freqs;
        /// <summary>
        /// Peak frequency and amplitude written by the native FFT through its ref argument.
        /// </summary>
        private PStructMaxAmp pStructMaxAmp;
        /// <summary>
        /// Integer samples passed to the native FFT: 1024 values from ExtractUdata or the .esvfft
        /// loader, or exactly the read count from ReadDataUsbAsync.
        /// </summary>
        private int[] udata;
        /// <summary>
        /// Passed as the sampleRate argument of the native call; set from the SamplePeriod property
        /// of an .esvos file or from SamplingRate of an .esvfft file.
        /// </summary>
        private int sampleRateFromFile;
        /// <summary>
        /// Set while a Start command is in progress so a second click returns at once instead of
        /// starting another sampling request.
        /// </summary>
        private bool _isDoubleClick;

        /// <summary>
        /// Native FFT export loaded from a path relative to the working directory with cdecl;
        /// arrays are marshalled to native memory, so every caller sizes dataAver to 1024 and mag
        /// and freqs to 513 before the call.
        /// </summary>
        [DllImport(@".\libraries\FFT\FFTDLL.dll", CallingConvention = CallingConvention.Cdecl,
            SetLastError = true)]
        static extern short FFT(int[] uData, double[] dataAver, int dataCount,
            int fftOrder, int sampleFrequency, int
                sampleRate, double[] mag, double[] freqs, ref PStructMaxAmp pStruct);

        #endregion params

        #region Construct

        /// <summary>
        /// Resolves the servo once, builds and resets FFTModel, and loads localized strings before
        /// any command can run. The OffLineFileDataTypes subscription makes a change of the
        /// selected data type re-run the offline analysis; the connect and authority subscriptions
        /// are removed in OnClosing.
        /// </summary>
        public FFTViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            // All later reads and writes go to this servo; only OnConnect replaces the reference.
            _servo = containerProvider.Resolve<ServoProvider>()
                .GetCurrentServo();
            _servoName = _servo.Name;
            TitleKey = "Advance_FFTAnalysis";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.ANNo4;
            _interactionRequest = new InteractionRequest<INotification>();
            FFTModel = new FFTModel(_servo, _localizationManager);
            // Any property change on the offline data-type selector triggers a fresh native FFT
            // over the loaded saved lines.
            FFTModel.OffLineFileDataTypes.PropertyChanged +=
                OffLineFileDataTypesOnPropertyChanged;
            FFTModel.Reset();
            // Runs the localization handler once by hand so _prepSample, _sampleTip and the model
            // texts exist before the first start.
            OnLocalized(new LocalizedEventArgs(_localizationManager.CurrentLanguage));
            StartCommand = new DelegateCommand(StartCommand_OnExecute);
            StopCommand = new DelegateCommand(Stop_Command_OnExecute);
            OpenDataCommand = new DelegateCommand(OpenData);
            SaveDataCommand = new DelegateCommand(SaveData);
            EraseCommand = new DelegateCommand(Erase_Command_OnExecute);
            CenterCommand = new DelegateCommand(CenterCommand_OnExecute);
            OfflineAnalysCommand = new DelegateCommand(OfflineAnalysCommand_OnExecute);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(OnAuthorityChanged);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            _bSavedData = false;
        }

        #endregion Construct

        #region Commands

        public ICommand CenterCommand { get; }

        public ICommand EraseCommand { get; }

        public FFTModel FFTModel { get; }

        /// <summary>
        /// Exposed as the read-only interface so the view can only subscribe to the raised
        /// requests.
        /// </summary>
        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public ICommand OfflineAnalysCommand { get; }

        public ICommand OpenDataCommand { get; }

        public ICommand SaveDataCommand { get; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        #endregion Commands

        #region Event Handle

        #region EventHandle

        /// <summary>
        /// Reacts only when the connected servo equals the one this document was opened for; it
        /// then keeps the new instance so later commands use it.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        /// <summary>
        /// The authority value itself is ignored; OnUserAuthorityChanged reads the current
        /// authority from the servo.
        /// </summary>
        private void OnAuthorityChanged(int authority)
        {
            OnUserAuthorityChanged();
        }

        /// <summary>
        ///     Display point data and FFT analysis data
        /// </summary>
        /// <param name="sender">trigger</param>
        /// <param name="propertyChangedEventArgs">Event data</param>
        private void OffLineFileDataTypesOnPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Runs only when a data type is listed and saved lines with at least one series are
            // loaded; the null-conditional check skips files that carry no SavedLines.
            if (FFTModel.OffLineFileDataTypes.Items.Count > 0)
            {
                if (FFTModel.SavedLines?.EsLineSeries?.Count > 0)
                {
                    udata = ExtractUdata();
                    ArithmeticProcess(udata);
                }
            }
        }

        /// <summary>
        /// Picks the saved series whose Title equals the selected data type's text (First throws
        /// when none matches) and turns its Y values into 1024 rounded integers. A series of 1000
        /// points fills indices 0 to 999 and leaves 1000 to 1023 as zero; longer series are cut at
        /// 1024.
        /// </summary>
        private int[] ExtractUdata()
        {
            var udata = new int[1024];
            var specifyData = FFTModel.SavedLines.EsLineSeries.First(line =>
                line.Title == FFTModel.OffLineFileDataTypes.SelectedItem.SpecifyDataType.ToString());
            for (var i = 0; i < 1024; i++)
            {
                if (specifyData.Points.Length > i)
                {
                    udata[i] = (int) Math.Round(specifyData.Points[i].Y);
                }
                else
                {
                    udata[i] = 0;
                }
            }

            return udata;
        }

        private void OnUserAuthorityChanged()
        {
            // Only a change to Author clears the model; other authority levels keep the current
            // data.
            if (_servo.CurrentAuthority == Authority.Author) FFTModel.Reset();
        }

        /// <summary>
        ///     Clear the sampling parameters 1 to 7
        /// </summary>
        private async Task ShieldSampleParameters()
        {
            // Writing 0 to parameters 1 to 7 leaves parameter 0, set just before in
            // SendSampleFrequencyCommand, as the only sampled object. Single-axis servos take
            // direct writes, multi-axis servos take the same addresses through MultiAxisProvider
            // with CurAxis, a split repeated in every device call in this class.
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter4Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter5Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter6Command.Address,
                    0);
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter7Command.Address,
                    0);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter4Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter5Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter6Command.Address, 0,
                    CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(
                    _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter7Command.Address, 0,
                    CurAxis);
            }
        }

        /// <summary>
        ///     Shutdown mode
        /// </summary>
        private void Dispose()
        {
            // A busy run is stopped without waiting, since ExitDetect is async void; IsBusy is
            // cleared right away so the view no longer shows a run.
            if (FFTModel.IsBusy)
            {
                ExitDetect();
                FFTModel.IsBusy = false;
            }

            FFTModel.ShowTooltip = false;
        }

        private async void ExitDetect()
        {
            await StopAsync();
        }

        /// <summary>
        /// Returns false only when a run is busy and the user declines to close. The same
        /// Confirmation object is reused so the title carries over and only Content changes for the
        /// second question.
        /// </summary>
        private bool PreviewClose()
        {
            var confirmation = new Confirmation();
            confirmation.Title = _localizationManager.GetString(TitleKey);
            confirmation.Content = _localizationManager.GetString("CloseWindowWhenReadingData");
            if (FFTModel.IsBusy)
            {
                _interactionRequest.Raise(confirmation);
                if (!confirmation.Confirmed) return false;
            }

            // The save prompt is shown only for live data that has points and was not yet saved;
            // whatever the answer, the points are erased and the close goes ahead.
            if (!_bSavedData && FFTModel.Points.Count > 0 && !FFTModel.IsOfflineData)
            {
                confirmation.Content = _localizationManager.GetString("AskForSavingDataBeforeClose");
                _interactionRequest.Raise(confirmation);
                if (confirmation.Confirmed) SaveData();
                FFTModel.Erase(false);
            }

            return true;
        }

        #endregion

        #endregion Event Handle

        #region FFT Alogrithm Method

        /// <summary>
        /// Returns the floor of log2(length) by doubling i while it still fits. For 1024, i runs 1,
        /// 2, ..., 1024 and n ends at 10; for 1000 it ends at 9; for 0 or 1 it returns 0.
        /// </summary>
        private static int LogN(int length)
        {
            int n = 0;
            var i = 1;
            while (i * 2 <= length)
            {
                i = i * 2;
                n++;
            }

            return n;
        }

        /// <summary>
        ///     1024 points are flipped continuously in either direction (the binary points are folded from high to low).
        /// </summary>
        /// <param name="src">Integer number to be flipped</param>
        /// <param name="m">Fold the number of bits in high and low</param>
        /// <returns>Number after flipping</returns>
        private long BitReverse(long src, int m)
        {
            int i;
            long bit = 1;
            long sorc1 = src;
            long temp1 = 0;

            // Each pass moves the lowest bit of sorc1 to bit position i, from m-1 down to 0. For m
            // = 3 and src = 6 (110): i = 2 takes 0, i = 1 takes 1 giving 2, i = 0 takes 1 giving
            // 3, so the result is 011.
            for (i = m - 1; i >= 0; i--)
            {
                temp1 = ((sorc1 & bit) * (long) Math.Pow(2, i)) | temp1;
                sorc1 = sorc1 / 2;
            }

            return temp1;
        }

        /// <summary>
        /// Finds the largest and smallest of the 512 magnitudes in MFft, then widens the range into
        /// axis limits.
        /// </summary>
        private void CalculateMaxMin()
        {
            long temp;
            FFTModel.MMax = FFTModel.MFft[0];
            FFTModel.MMin = FFTModel.MFft[0];
            for (var i = 1; i <= 511; i++)
            {
                if (FFTModel.MFft[i] > FFTModel.MMax)
                {
                    FFTModel.MMax = FFTModel.MFft[i];
                }

                if (FFTModel.MFft[i] < FFTModel.MMin)
                {
                    FFTModel.MMin = FFTModel.MFft[i];
                }
            }

            // Adds a tenth of the span to MMax, then subtracts a tenth of the span, measured with
            // the new MMax, from MMin; all arithmetic is long division. For max 100 and min 0:
            // MMax 110, MMin -11, span 121.
            FFTModel.MMax = (FFTModel.MMax - FFTModel.MMin) / 10 + FFTModel.MMax;
            FFTModel.MMin = FFTModel.MMin - (FFTModel.MMax - FFTModel.MMin) / 10;
            // Raises MMax until the span is a multiple of 10. Continuing the example: 121 / 10 + 1
            // = 13, 130 - 121 = 9, so MMax becomes 119 and the span 130.
            if ((FFTModel.MMax - FFTModel.MMin) % 10 != 0)
            {
                temp = (FFTModel.MMax - FFTModel.MMin) / 10 + 1;
                temp = temp * 10 - (FFTModel.MMax - FFTModel.MMin);
                FFTModel.MMax = FFTModel.MMax + temp;
            }

            // A flat spectrum gives zero margins above; the range is then centred on the value
            // with 5 either side, for example 50 becomes 45 to 55.
            if (FFTModel.MMax == FFTModel.MMin)
            {
                temp = (FFTModel.MMax + FFTModel.MMin) / 2;
                FFTModel.MMax = temp + 5;
                FFTModel.MMin = temp - 5;
            }
        }

        /// <summary>
        /// Fills w[i] = cos(pi*i/n) - j*sin(pi*i/n). fft_1d calls it with n = 512, which gives the
        /// 1024-point roots of unity e^(-j*2*pi*i/1024); w must hold at least n entries.
        /// </summary>
        private void CalcW(ref Complex[] w, int n)
        {
            var i = 0;
            for (; i < n; ++i)
            {
                w[i].Real = Math.Cos(Math.PI * i / n); //b_r(real number)
                w[i].Image = -1 * Math.Sin(Math.PI * i / n); //b_i(imaginary number)
            }
        }

        private void CenterCommand_OnExecute()
        {
            FFTModel.Center();
        }

        /// <summary>
        /// Background loop that polls the data-available register until the token is cancelled.
        /// After a successful read, both read methods call Stop, which cancels this same token, so
        /// the next pass returns. Any error is logged and rethrown, ending the loop and surfacing
        /// in StartSample.
        /// </summary>
        private async Task CheckIfDataAvailable(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        // Shows the preparing text on each pass while waiting for the device.
                        FFTModel.StringTipSwitch = _prepSample;
                        int type;
                        if (!_servo.SupportMultiAxies)
                        {
                            type = await _servo.ReadAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address);
                        }
                        else
                        {
                            type = await _servo.MultiAxisProvider.ReadAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address,
                                CurAxis);
                        }


                        // The raw register value is judged by Methods.JudgeIfDataIsReady; only
                        // then is the sample buffer read.
                        if (Methods.JudgeIfDataIsReady((uint) type))
                        {
                            // USB servos are read through the native-FFT path, serial servos
                            // through the managed FFT path.
                            if (_servo is USBServo)
                            {
                                await ReadDataUsbAsync(token);
                            }
                            else if (_servo is SerialServo)
                            {
                                await ReadData(token);
                            }
                            else
                            {
                                // Any other servo type ends the loop with an error that
                                // StartSample reports as a failed read.
                                throw new NotSupportedException();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Cannot check data status.");
                        throw e;
                    }
                }
            }, token);
        }

        /// <summary>
        /// Componentwise complex sum; the ref parameters are only read.
        /// </summary>
        private Complex ComAdd(ref Complex p1, ref Complex p2)
        {
            Complex p;
            p.Real = p1.Real + p2.Real;
            p.Image = p1.Image + p2.Image;
            return p;
        }

        /// <summary>
        /// Complex product (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for (1+2i)(3+4i) this gives -5 + 10i.
        /// </summary>
        private Complex ComMul(ref Complex p1, ref Complex p2)
        {
            Complex p;
            p.Real = p1.Real * p2.Real - p1.Image * p2.Image;
            p.Image = p1.Real * p2.Image + p1.Image * p2.Real;
            return p;
        }

        /// <summary>
        /// Componentwise complex difference p1 - p2, used for the lower output of each butterfly.
        /// </summary>
        private Complex ComSub(ref Complex p1, ref Complex p2)
        {
            Complex p;
            p.Real = p1.Real - p2.Real;
            p.Image = p1.Image - p2.Image;
            return p;
        }

        //Bit-reversal reordering
        private void Displace(ref int[] inn, int size, int m)
        {
            // Swaps each index with its m-bit reverse; the temp1 > j check swaps every pair once,
            // since a second swap would undo the first. For m = 3, 1 swaps with 4 and 3 with 6,
            // while 2 and 5 map to themselves.
            int j, temp1;
            for (j = 1; j <= size - 1; j++)
            {
                temp1 = (int) BitReverse(j, m);
                if (temp1 > j)
                {
                    var temp = inn[j];
                    inn[j] = inn[temp1];
                    inn[temp1] = temp;
                }
            }
        }

        /// <summary>
        /// Queued to the UI thread without waiting. It rebuilds the curve from MFft bins and
        /// inserts the two corrected peaks from SpectrumCorret at their refined positions, walking
        /// bins in ascending order.
        /// </summary>
        private void DrawFft()
        {
            Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                FFTModel.Erase(false);
                // The x axis spans up to half the sample frequency.
                FFTModel.MaxXAxis = FFTModel.SampleFrequency / 2;
                FFTModel.AbsoluteXAxisMin = (FFTModel.SampleFrequency / 20).ToString();
                int y, x;
                // big selects the peak with the lower bin index and small the one with the higher
                // index; when both indices are equal, both pick row 1.
                int big = FFTModel.IndexMax[0] < FFTModel.IndexMax[1] ? 0 : 1;
                int small = FFTModel.IndexMax[0] > FFTModel.IndexMax[1] ? 0 : 1;

                for (var i = 0; i < FFTModel.IndexMax[big]; i++)
                {
                    y = (int) FFTModel.MFft[i];
                    // Integer arithmetic from left to right: ScaleWidth 1040 gives a factor of 2,
                    // so bin 10 at SampleFrequency 1000 gives x = 2 * 10 * 1000 / 1000 = 20. Any
                    // ScaleWidth under 520 makes every x zero, so the x > 0 test drops all bins
                    // and only the two peak points remain.
                    x = (int) FFTModel.ScaleWidth / 520 * i * FFTModel.SampleFrequency / 1000;
                    // Bins before the first peak are kept only if they lie left of it and are no
                    // higher than either corrected peak amplitude.
                    if (x > 0 && x < FFTModel.MaxArray[big, 0] && y <= FFTModel.MaxArray[0, 1] &&
                        y <= FFTModel.MaxArray[1, 1])
                    {
                        FFTModel.Points.Add(new DataPoint(x, y));
                    }
                }

                y = (int) FFTModel.MaxArray[big, 1];
                x = (int) FFTModel.MaxArray[big, 0];
                FFTModel.Points.Add(new DataPoint(x, y));

                // Bins between the two peaks must lie strictly between their refined x positions.
                for (var i = FFTModel.IndexMax[big] + 1; i < FFTModel.IndexMax[small]; i++)
                {
                    y = (int) FFTModel.MFft[i];
                    x = (int) FFTModel.ScaleWidth / 520 * i * FFTModel.SampleFrequency / 1000;
                    if (x > 0 && x < FFTModel.MaxArray[small, 0] && x > FFTModel.MaxArray[big, 0] && y <=
                        FFTModel.MaxArray[0, 1] && y <= FFTModel.MaxArray[1, 1])
                    {
                        FFTModel.Points.Add(new DataPoint(x, y));
                    }
                }

                y = (int) FFTModel.MaxArray[small, 1];
                x = (int) FFTModel.MaxArray[small, 0];
                FFTModel.Points.Add(new DataPoint(x, y));

                // Bins after the second peak run up to 511, the last bin below the Nyquist
                // frequency of a 1024-point transform.
                for (var i = FFTModel.IndexMax[small] + 1; i < 512; i++)
                {
                    y = (int) FFTModel.MFft[i];
                    x = (int) FFTModel.ScaleWidth / 520 * i * FFTModel.SampleFrequency / 1000;
                    if (x > 0 && x > FFTModel.MaxArray[small, 0] && y <= FFTModel.MaxArray[0, 1] &&
                        y <= FFTModel.MaxArray[1, 1])
                    {
                        FFTModel.Points.Add(new DataPoint(x, y));
                    }
                }
            });
            FFTModel.Center();
        }

        /// <summary>
        /// Erase(true) runs only when there is something to clear; an empty plot is left untouched.
        /// </summary>
        private void Erase_Command_OnExecute()
        {
            if (FFTModel.Points.Count > 0)
            {
                FFTModel.Erase(true);
            }
        }

        /// <summary>
        /// Iterative radix-2 decimation-in-time FFT. The first 1024 entries of data are cast to
        /// int, so data must hold at least 1024 values, as MPlot does with its padding. The input
        /// is put in bit-reversed order, then m butterfly stages combine pairs.
        /// </summary>
        private Complex[] fft_1d(ref long[] data, int dataSize)
        {
            int n;
            int size = 1024;
            int[] udata = new int[size];
            var W = new Complex[512];
            var X = new Complex[size];
            Complex t;
            t.Real = t.Image = 0;
            CalcW(ref W, dataSize / 2);
            int m = LogN(dataSize);
            for (int i = 0; i < size; i++)
            {
                // Values are cast to int, so long values outside the int range do not survive
                // unchanged.
                udata[i] = (int) data[i];
            }

            Displace(ref udata, dataSize, m);
            for (int i = 0; i < dataSize; i++)
            {
                X[i].Real = udata[i];
                X[i].Image = 0;
            }

            n = dataSize / 2;
            int h = 1;
            // At stage l, h = 2^l is the distance between butterfly partners and n the number of
            // groups, and the twiddle index steps by n. Stage 0 has h = 1, n = 512 and uses only
            // W[0]; stage 9 has h = 512, n = 1 and uses W[0] to W[511].
            for (var l = 0; l <= (m - 1); l++)
            {
                for (var j = 0; j <= (n - 1); j++)
                {
                    for (var k = 0; k <= (h - 1); k++)
                    {
                        int ll = j * h * 2 + k;
                        int lh = ll + h;
                        // Butterfly: t = X[lh] * W, then X[lh] = X[ll] - t and X[ll] = X[ll] + t;
                        // the subtraction must come first because the addition overwrites X[ll].
                        t = ComMul(ref X[lh], ref W[k * n]);
                        X[lh] = ComSub(ref X[ll], ref t);
                        X[ll] = ComAdd(ref X[ll], ref t);
                    }
                }

                n /= 2;
                h *= 2;
            }

            return X;
        }

        /// <summary>
        /// Managed analysis path used by serial reads and .fft files: transform, magnitudes, peak
        /// correction, axis range, plot and peak properties, in that order.
        /// </summary>
        private void FftAlgorithm(long[] mPlot)
        {
            int t1;
            var fft = fft_1d(ref mPlot, 1024);
            for (t1 = 0; t1 <= 511; t1++)
            {
                // Magnitude of each bin below Nyquist scaled by 2/N (divided by 512) and truncated
                // to long; this is done before SpectrumCorret zeroes the bins around the peaks.
                FFTModel.MFft[t1] = (long) (Math.Sqrt(fft[t1].Image * fft[t1].Image +
                                                      fft[t1].Real * fft[t1].Real) / (1024 / 2));
            }

            SpectrumCorret(ref fft, 1024);
            CalculateMaxMin();
            DrawFft();
            UpdatePropertyUi();
        }

        /// <summary>
        ///     Offline analysis using old Priradex's sampled data
        /// </summary>
        /// <param name="fileName">Specify the name of the file</param>
        private void OfflineAnalysByOldPriradexDatFile(string fileName)
        {
            // The .fft format is one line with the sample frequency followed by 1000 sample lines;
            // a shorter file throws, and the caller reports it. The 24 zeros pad the data to 1024
            // points for fft_1d.
            var strData = File.ReadAllLines(fileName);
            var data = new List<long>();
            FFTModel.SampleFrequency = (int) Convert.ToInt64(strData[0]);
            for (int i = 1; i < 1001; i++)
            {
                data.Add(Convert.ToInt64(strData[i]));
            }

            for (int i = 0; i < 24; i++)
            {
                data.Add(0);
            }

            FFTModel.MPlot = data.ToArray();
            FftAlgorithm(FFTModel.MPlot);
        }

        /// <summary>
        ///     Offline analysis using Priradex's sampled data
        /// </summary>
        /// <param name="fileName">Specify the name of the file</param>
        private void OfflineAnalysByOlliscopeDataFile(string fileName)
        {
            // Loads an oscilloscope saved-lines file and lists, for each series, a data type the
            // user can pick. A series is listed when its Title names a known parameter and is not
            // yet listed; because && binds before ||, an Author gets every series, duplicates
            // included.
            FFTModel.OffLineFileDataTypes.Items.Clear();
            FFTModel.SavedLines = Methods.DeserializeXmlFileToObject<SavedLines>(fileName);
            FFTModel.SavedLines.EsLineSeries.ForEach(line =>
            {
                if (FFTModel.Parameters.Items.FirstOrDefault(p => p.Name == line.Title) != null &&
                    FFTModel.OffLineFileDataTypes.Items.All(item =>
                        item.SpecifyDataType.ToString() != line.Title) ||
                    _servo.CurrentAuthority == Authority.Author)
                {
                    FFTModel.OffLineFileDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                    {
                        SpecifyDataType = line.Title
                    });
                }
            });
            FFTModel.OffLineFileDataTypes.SelectedItem = FFTModel.OffLineFileDataTypes.Items.FirstOrDefault();
            // No usable series means nothing is analysed; the user is told and the previous
            // results stay.
            if (FFTModel.OffLineFileDataTypes.SelectedItem == null)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NoDataNeedToAnalysis")
                });
                return;
            }

            foreach (var property in FFTModel.SavedLines.EsProperties)
            {
                // The sample frequency is 1,000,000 divided by Unit times Value of the
                // SamplePeriod property: Unit 10 and Value 5 give 20000. The raw Value is also
                // kept as the native call's sampleRate.
                if (property.Name == "SamplePeriod")
                {
                    sampleRateFromFile = (int) property.Value;
                    FFTModel.FreqFs = (int) (1000000 / (property.Unit * (int) property.Value));

                    break;
                }
            }

            udata = ExtractUdata();
            ArithmeticProcess(udata);
        }

        /// <summary>
        /// Allocates fresh output buffers and calls the native FFT with 1000 samples and order 10
        /// (2^10 = 1024 points, as the labels in SaveFftData call it), then plots the result.
        /// </summary>
        private void ArithmeticProcess(int[] udata)
        {
            dataAver = new double[1024];
            mag = new double[513];
            freqs = new double[513];
            pStructMaxAmp = new PStructMaxAmp();
            FFT(udata, dataAver, 1000, 10, FFTModel.FreqFs, sampleRateFromFile,
                mag, freqs, ref pStructMaxAmp);
            DispalyFftGraph();
        }

        /// <summary>
        /// Offline analysis from a chosen file: .fft goes to the managed path, .esvos to the native
        /// path. Read or parse errors are logged and shown as a notification.
        /// </summary>
        private void OfflineAnalysCommand_OnExecute()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Data Files|*.esvos|Old PriraDex Data Files|*.fft|All Files|*.*";
            if ((bool) dialog.ShowDialog())
            {
                try
                {
                    if (dialog.FileName.EndsWith(".fft"))
                    {
                        OfflineAnalysByOldPriradexDatFile(dialog.FileName);
                    }
                    else if (dialog.FileName.EndsWith(".esvos"))
                    {
                        OfflineAnalysByOlliscopeDataFile(dialog.FileName);
                    }
                    else
                    {
                        _interactionRequest.Raise(new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = "OfflineAnalysNoIqrData"
                        });
                    }

                    FFTModel.Center();
                }
                catch (Exception msg)
                {
                    _logger.Error(msg, "Failed to open saved lines data file.");
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = "OfflineAnalysNoIqrData"
                    });
                }
            }
        }

        /// <summary>
        /// Checks a text layout: line index 2 must parse as an integer, index 3 may be a colour
        /// string of '#' followed by four pairs of letters or digits, then 1024 lines must parse as
        /// longs. With startIndex 3, indices 3 to 1026 are checked; any exception returns false.
        /// </summary>
        private bool CheckIfOfflineDataIsCorrect(string[] strData)
        {
            try
            {
                Convert.ToInt32(strData[2]);
                int startIndex = 3;
                if (Regex.IsMatch(strData[3], "#(([0-9]|[a-z]|[A-Z]){2}){4}"))
                {
                    Methods.StringToColor(strData[3]);
                    startIndex++;
                }

                for (int index = startIndex; index < 1025 + startIndex - 1; index++)
                {
                    Convert.ToInt64(strData[index]);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Open fft data failed: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads stored data by extension. The offline flags are set first so a later close does
        /// not offer to save this data; every error is logged, and for most formats nothing is
        /// shown to the user.
        /// </summary>
        private void OpenData()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter =
                "Data Files|*.esvfft;*.esvos|Old PriraDex Data Files|*.xls;*.fft|All Files|*.*";
            if ((bool) dialog.ShowDialog())
            {
                try
                {
                    FFTModel.IsOfflineData = true;
                    FFTModel.IsFFTCurrentIntensityData = false;
                    var strFileName = dialog.FileName;
                    if (strFileName.EndsWith(".fft"))
                    {
                        OfflineAnalysByOldPriradexDatFile(dialog.FileName);
                        _bSavedData = false;
                    }
                    else if (strFileName.EndsWith(".esvos"))
                    {
                        FFTModel.TogglePropertyBrowsability("OffLineFileDataTypes", true);
                        OfflineAnalysByOlliscopeDataFile(dialog.FileName);
                        _bSavedData = false;
                    }
                    else
                    {
                        // The .xls branch reads 512 already computed spectrum magnitudes rather
                        // than time samples, so no transform runs and the peaks are taken straight
                        // from the values.
                        var strDataFFT = new List<long>();
                        FFTModel.MaxArray[0, 0] = FFTModel.MaxArray[0, 1] = FFTModel.MaxArray[1, 0] =
                            FFTModel.MaxArray[1, 1] = 0;
                        if (strFileName.EndsWith(".xls"))
                        {
                            string[] strData = File.ReadAllLines(strFileName);
                            for (int k = 0; k < 512; k++)
                            {
                                strDataFFT.Add(Convert.ToInt64(strData[k]));
                            }

                            // The largest value and the index of its first occurrence become the
                            // first peak.
                            FFTModel.MaxArray[0, 1] = strDataFFT.Max();
                            FFTModel.MaxArray[0, 0] = strDataFFT.IndexOf(strDataFFT.Max());
                            FFTModel.IndexMax[0] = (int)FFTModel.MaxArray[0, 0];

                            // The second peak comes from a sorted copy: index 511 holds the
                            // maximum, so the search starts at 510. It steps down while the
                            // value's first occurrence in the data is bin 0, so a DC value is not
                            // chosen; a value equal to the maximum resolves to the maximum's own
                            // index.
                            List<long> lstTemp = new List<long>();
                            foreach (var ttt in strDataFFT) lstTemp.Add(ttt);

                            lstTemp.Sort();
                            int n = 510;
                            for (; strDataFFT.IndexOf(lstTemp[n]) == 0; n--)
                            {
                            }

                            FFTModel.MaxArray[1, 0] = strDataFFT.IndexOf(lstTemp[n]);
                            FFTModel.IndexMax[1] = (int)FFTModel.MaxArray[1, 0];
                            FFTModel.MaxArray[1, 1] = lstTemp[n];

                            FFTModel.MFft = strDataFFT.ToArray();
                            CalculateMaxMin();
                            DrawFft();
                            UpdatePropertyUi();
                            // Puts the model back into its stopped state after showing the loaded
                            // spectrum.
                            FFTModel.Stop();
                            _bSavedData = false;
                        }
                        else if (strFileName.EndsWith(".esvfft"))
                        {
                            // Reads the XML written by SaveData; XmlResolver is null so no
                            // external DTDs or entities are fetched while loading.
                            var document = new XmlDocument();
                            document.XmlResolver = null;
                            document.Load(strFileName);
                            var parameterName = document.GetElementsByTagName("Parameters").Item(0)?.InnerText;
                            // These two parameter names mark the data as current intensity, which
                            // makes DispalyFftGraph scale the peak amplitude by 0.1.
                            if (parameterName == "Oscilloscope_2_ID_18_Name" ||
                                parameterName == "Oscilloscope_2_ID_19_Name")
                            {
                                FFTModel.IsFFTCurrentIntensityData = true;
                            }

                            FFTModel.ServoName = document.GetElementsByTagName("ServoName").Item(0)?.InnerText;
                            // FreqFs, SamplingRate and CurveColor must be present, since int.Parse
                            // and Item(0) throw on a missing element; the error is caught and
                            // logged below.
                            FFTModel.FreqFs = int.Parse(document.GetElementsByTagName("FreqFs").Item(0).InnerText);
                            FFTModel.SamplingRate =
                                int.Parse(document.GetElementsByTagName("SamplingRate").Item(0).InnerText);
                            FFTModel.CurveColor =
                                Methods.StringToColor(document.GetElementsByTagName("CurveColor").Item(0).InnerText);
                            var collectedData = document.GetElementsByTagName("data").Cast<XmlNode>()
                                .Select(node => int.Parse(node.InnerText)).ToList();
                            // The stored samples are padded with zeros or cut to 1024 values, as
                            // ExtractUdata does.
                            var udata = new int[1024];
                            for (int i = 0; i < 1024; i++)
                            {
                                if (collectedData.Count > i)
                                {
                                    udata[i] = collectedData[i];
                                }
                                else
                                {
                                    udata[i] = 0;
                                }
                            }

                            // The file's parameter becomes the only selectable data type so the
                            // property grid shows what was loaded.
                            FFTModel.OffLineFileDataTypes.Items.Clear();
                            FFTModel.OffLineFileDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = parameterName
                            });
                            FFTModel.OffLineFileDataTypes.SelectedItem =
                                FFTModel.OffLineFileDataTypes.Items.FirstOrDefault();
                            FFTModel.TogglePropertyBrowsability("OffLineFileDataTypes", true);
                            sampleRateFromFile = FFTModel.SamplingRate;
                            ArithmeticProcess(udata);
                            _bSavedData = false;
                        }
                        else
                        {
                            _interactionRequest.Raise(new Notification()
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                            });
                        }
                    }
                }
                catch (Exception msg)
                {
                    _logger.Error(msg, "Failed to open fft data file.");
                }
            }
        }

        /// <summary>
        /// Serial read path: reads the sample buffer in chunks, tracks progress and remaining time,
        /// reduces the words to samples, then stops the device and runs the managed FFT. The loop
        /// returns early on cancellation without stopping or plotting.
        /// </summary>
        private async Task ReadData(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                try
                {
                    FFTModel.ProgressValue = 0;
                    FFTModel.LeftSeconds = null;
                    // bufferCount is the same address as startAddress, so i - bufferCount is the
                    // offset of the current chunk from the buffer start.
                    var bufferCount =
                        _servo.ServoConfig.OldServoCommands.Fft_SampleBufferCommand.Address;
                    var stopwatch = Stopwatch.StartNew();
                    var queue = new Queue<int>(_servo.ServoConfig.OldServoCommands.Fft_SampleDataCountFft);
                    var startAddress = _servo.ServoConfig.OldServoCommands.Fft_SampleBufferCommand.Address;
                    // Four words are read per sample except on S3 and S4, where one word per
                    // sample is read. With a count of 1000, other series read 4000 words and S3/S4
                    // read 1000.
                    var sampleDataCount
                        = _servo.ServoConfig.OldServoCommands.Fft_SampleDataCountFft * 4;
                    if (_servo.ServoConfig.ServoSeries == ServoSeries.S3 ||
                        _servo.ServoConfig.ServoSeries == ServoSeries.S4)
                    {
                        sampleDataCount /= 4;
                    }

                    var endAddress = startAddress
                                     + sampleDataCount;
                    var count = 0;
                    for (uint i = (uint) startAddress; i < endAddress; i = i + (uint) _servo.ServoConfig.OldServoCommands
                            .MechanicalFeatures_PointsCountOneTime)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // The last chunk is shortened to what remains, so no read goes past
                        // endAddress.
                        var pointsCount =
                            endAddress - i > _servo.ServoConfig.OldServoCommands.MechanicalFeatures_PointsCountOneTime
                                ? _servo.ServoConfig.OldServoCommands.MechanicalFeatures_PointsCountOneTime
                                : endAddress - i;
                        IEnumerable<int> values;
                        if (!_servo.SupportMultiAxies)
                        {
                            values =
                                await _servo.ReadRangeAsync(i,
                                    (uint) pointsCount);
                        }
                        else
                        {
                            values =
                                await _servo.MultiAxisProvider.ReadRangeAsync(i,
                                    (uint) pointsCount, CurAxis);
                        }

                        values.ForEach(x => queue.Enqueue(x));
                        var nowAddress = i - bufferCount;
                        // The first chunk has offset 0; forcing 1 keeps the progress and time
                        // estimate from dividing by zero.
                        if (nowAddress <= 0)
                        {
                            nowAddress = 1;
                        }

                        var leftAddress = endAddress - i;
                        var elapsed = stopwatch.Elapsed;
                        FFTModel.ProgressValue =
                            nowAddress * 1.0 /
                            (endAddress - _servo.ServoConfig.OldServoCommands.Fft_SampleBufferCommand.Address);
                        // No estimate is shown in the first 500 ms. The first estimate is taken as
                        // is, and later ones only replace it when smaller, so the countdown never
                        // goes up.
                        if (elapsed > TimeSpan.FromMilliseconds(500))
                        {
                            var leftMsByComputed = leftAddress * (elapsed.TotalMilliseconds / nowAddress);
                            if (count == 0)
                            {
                                FFTModel.LeftSeconds = FFTModel.LeftSeconds =
                                    (int) TimeSpan.FromMilliseconds(leftMsByComputed)
                                        .TotalSeconds;
                            }
                            else
                            {
                                if (FFTModel.LeftSeconds > (int) TimeSpan.FromMilliseconds(leftMsByComputed)
                                        .TotalSeconds)
                                {
                                    FFTModel.LeftSeconds = FFTModel.LeftSeconds =
                                        (int) TimeSpan.FromMilliseconds(leftMsByComputed)
                                            .TotalSeconds;
                                }
                            }

                            FFTModel.StringTipSwitch = string.Format(_sampleTip, FFTModel.LeftSeconds);
                            count++;
                        }
                    }

                    var count2 = 0;
                    var specifyDatas = new List<long>();
                    if (_servo.ServoConfig.ServoSeries == ServoSeries.S3 ||
                        _servo.ServoConfig.ServoSeries == ServoSeries.S4)
                    {
                        // S3 and S4 keep every word as a sample; other series keep words 0, 4, 8,
                        // and so on, giving one sample per four words. Each word is cast to short,
                        // so values are taken as signed 16-bit.
                        foreach (var i in queue)
                        {
                            specifyDatas.Add((short) i);
                            count2++;
                        }
                    }
                    else
                    {
                        foreach (var i in queue)
                        {
                            if (count2 % 4 == 0)
                            {
                                specifyDatas.Add((short) i);
                            }

                            count2++;
                        }
                    }

                    // Pads the samples so fft_1d gets 1024 values when 1000 were read.
                    for (int m = 0; m < 24; m++)
                    {
                        specifyDatas.Add(0);
                    }

                    FFTModel.ProgressValue = 1;
                    // Stop cancels _cts, which also ends the CheckIfDataAvailable loop that called
                    // this method.
                    await Stop();
                    FFTModel.MPlot = specifyDatas.ToArray();
                    FftAlgorithm(FFTModel.MPlot);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to read data in FFT.");
                    throw e;
                }
            }, token);
        }

        /// <summary>
        /// USB read path: reads the device's sample frequency first, then pages the oscilloscope
        /// data out in small blocks. Each block writes an offset and a count, waits until the
        /// device reports that many values, then reads them. The samples go to the native FFT.
        /// </summary>
        private async Task ReadDataUsbAsync(CancellationToken token)
        {
            //after sampling done , read sampling frequency
            if (!_servo.SupportMultiAxies)
            {
                FFTModel.FreqFs =
                    await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleFrequencyCommand);
            }
            else
            {
                FFTModel.FreqFs =
                    await _servo.MultiAxisProvider.ReadAsync(
                        _servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleFrequencyCommand,
                        CurAxis);
            }

            await Task.Run(async () =>
            {
                try
                {
                    FFTModel.ProgressValue = 0;
                    FFTModel.LeftSeconds = null;
                    var sampleDataCount
                        = _servo.ServoConfig.OldServoCommands.Fft_SampleDataCountFft;
                    var startAddress = (int) _servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand.Address;
                    var sampleSunDataCount = sampleDataCount;
                    var endAddress = startAddress + sampleSunDataCount;
                    var queue = new Queue<long>(sampleDataCount);
                    var timer = Stopwatch.StartNew();
                    // Blocks hold at most 13 values: a count of 1000 gives 76 blocks of 13 and a
                    // last block of 12, 77 reads in all.
                    for (int i = startAddress; i < endAddress; i += 13)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        int readOnceCount = endAddress - i >= 13 ? 13 : endAddress - i;
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address,
                                i - startAddress);
                            await _servo.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address,
                                readOnceCount);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address,
                                i - startAddress, CurAxis);
                            await _servo.MultiAxisProvider.WriteAsync(
                                _servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address,
                                readOnceCount, CurAxis);
                        }

                        var realDataCount = 0;
                        var w1 = Stopwatch.StartNew();
                        // Polls the real-data-count register until it equals the requested count;
                        // after 4 seconds a TimeoutException ends the read and reaches StartSample
                        // through CheckIfDataAvailable.
                        do
                        {
                            if (w1.ElapsedMilliseconds > 4000)
                            {
                                throw new TimeoutException("Wait FFT data out of time.");
                            }

                            if (!_servo.SupportMultiAxies)
                            {
                                realDataCount =
                                    await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands
                                        .Oscilloscope_RealDataCountCommand);
                            }
                            else
                            {
                                realDataCount =
                                    await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands
                                        .Oscilloscope_RealDataCountCommand, CurAxis);
                            }
                        } while (realDataCount != readOnceCount);

                        IEnumerable<int> values;
                        if (!_servo.SupportMultiAxies)
                        {
                            values =
                                await _servo.ReadRangeAsync(
                                    _servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand,
                                    (uint) readOnceCount);
                        }
                        else
                        {
                            values =
                                await _servo.MultiAxisProvider.ReadRangeAsync(
                                    _servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand,
                                    (uint) readOnceCount, CurAxis);
                        }

                        // Each value is narrowed to short before queueing, so the Uint16 branch
                        // below reinterprets it: a stored -1 becomes 65535.
                        values.ForEach(x => queue.Enqueue((short) x));
                        // Progress is the fraction of words already requested. The remaining time
                        // scales elapsed milliseconds by remaining over done words; the +1 avoids
                        // a zero divisor on the first block.
                        FFTModel.ProgressValue = (i - startAddress) * 1.0 / sampleSunDataCount;
                        FFTModel.LeftSeconds = (int) ((endAddress - i) * timer.ElapsedMilliseconds /
                                                      (i - startAddress + 1) / 1000);
                        FFTModel.StringTipSwitch = string.Format(_sampleTip, FFTModel.LeftSeconds);
                    }

                    var specifyDatas = new List<long>();
                    // Exactly 1000 samples are dequeued, so Fft_SampleDataCountFft must be at
                    // least 1000. If the data type is neither Int16 nor Uint16, nothing is added,
                    // and the read is reported as failed below.
                    for (int i = 0; i < 1000; i++)
                    {
                        if ((SpecifyDataType) FFTModel.SelecteSpecifyDataType.SpecifyDataType ==
                            SpecifyDataType.ValueInt16)
                        {
                            specifyDatas.Add((short) queue.Dequeue());
                        }

                        if ((SpecifyDataType) FFTModel.SelecteSpecifyDataType.SpecifyDataType ==
                            SpecifyDataType.ValueUint16)
                        {
                            specifyDatas.Add((ushort) queue.Dequeue());
                        }
                    }

                    FFTModel.ProgressValue = 1;
                    await Stop();
                    // The native FFT reads 1000 samples; without them it would read past udata.
                    if (specifyDatas.Count < 1000)
                    {
                        throw new NotSupportedException();
                    }
                    // udata is sized to the sample count (1000 here), not 1024, and the native
                    // call is told to use 1000.
                    udata = new int[specifyDatas.Count];
                    for (var i = 0; i < specifyDatas.Count; i++)
                    {
                        udata[i] = (int) specifyDatas[i];
                    }

                    dataAver = new double[1024];
                    mag = new double[513];
                    freqs = new double[513];
                    pStructMaxAmp = new PStructMaxAmp();
                    FFT(udata, dataAver, 1000, 10, FFTModel.FreqFs, FFTModel.SamplingRate,
                        mag, freqs, ref pStructMaxAmp);
                    DispalyFftGraph();
                    // The samples are copied into MPlot so an .esvfft save can store them.
                    FFTModel.MPlot = new long[udata.Length];
                    for (var i = 0; i < udata.Length; i++)
                    {
                        FFTModel.MPlot[i] = udata[i];
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to read data in FFT.");
                    throw e;
                }
            }, token);
        }

        /// <summary>
        /// Writes a labelled text dump of the last native call: inputs, outputs and the peak. The
        /// constants 1000 and 10 repeat the count and order passed to the native FFT; a write
        /// failure is logged and shown to the user.
        /// </summary>
        private void SaveFftData(string fileName, int[] udata, double[] dataAver, int freq, int sampleRate,
            double[] mag,
            double[] freqs, PStructMaxAmp structAmp)
        {
            try
            {
                using (var fs = File.Create(fileName))
                {
                    using (var stream = new StreamWriter(fs))
                    {
                        stream.WriteLine("[input] udata:");
                        udata.ForEach(d => stream.WriteLine(d));
                        stream.WriteLine();
                        stream.WriteLine("[output] dataAver:");
                        dataAver.ForEach(d => stream.WriteLine(d));
                        stream.WriteLine();
                        stream.WriteLine("[input] UData Count:");
                        stream.WriteLine(1000);
                        stream.WriteLine();
                        stream.WriteLine("[input] FFT order:");
                        stream.WriteLine(10);
                        stream.WriteLine();
                        stream.WriteLine("[intput] SampleFrequency:");
                        stream.WriteLine(freq);
                        stream.WriteLine();
                        stream.WriteLine("[intput] SampleRate:");
                        stream.WriteLine(sampleRate);
                        stream.WriteLine();
                        stream.WriteLine("[output] mag:");
                        mag.ForEach(m => stream.WriteLine(m));
                        stream.WriteLine();
                        stream.WriteLine("[output] freqs:");
                        freqs.ForEach(f => stream.WriteLine(f));
                        stream.WriteLine();
                        stream.WriteLine("[output] PStructMaxAmp - MaxFrequency:");
                        stream.WriteLine(structAmp.MaxFrequency);
                        stream.WriteLine("[output] PStructMaxAmp - MaxAmplitu:");
                        stream.WriteLine(structAmp.MaxAmplitu);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to save data.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToSaveFile")
                });
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread and replaces the curve with the native FFT output
        /// rounded to two decimals. For current-intensity data it scales pStructMaxAmp.MaxAmplitu
        /// by 0.1 in the field itself, so a later text save writes the scaled value.
        /// </summary>
        private void DispalyFftGraph()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                FFTModel.Erase(false);
                for (var i = 0; i < freqs.Length; i++)
                {
                    FFTModel.Points.Add(new DataPoint(Math.Round(freqs[i], 2),
                        Math.Round(mag[i], 2)));
                }

                FFTModel.BackUpLinesData();
                if (FFTModel.IsFFTCurrentIntensityData)
                {
                    pStructMaxAmp.MaxAmplitu *= 0.1;
                }

                FFTModel.MaxFrequency =
                    Math.Round(pStructMaxAmp.MaxFrequency, 2);
                FFTModel.MaxAmplitude =
                    Math.Round(pStructMaxAmp.MaxAmplitu, 2);
            });
        }

        /// <summary>
        /// Saves the current result: .esvfft is written as XML with the element names OpenData
        /// reads back, and any other extension as the text dump of the last native call. Only a
        /// successful .esvfft save marks the data as saved.
        /// </summary>
        private void SaveData()
        {
            if (FFTModel.Points.Count == 0)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NoDataToBeSaved")
                });
                return;
            }

            var dialog = new SaveFileDialog();
            dialog.Filter = "Data Files|*.esvfft|Text|*.txt|All Files|*.*";
            dialog.FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("Advance_FFT_FFTData")
                , FFTModel.MotorName, FFTModel.ServoName);
            if ((bool) dialog.ShowDialog())
            {
                if (dialog.FileName.EndsWith("esvfft"))
                {
                    try
                    {
                        var setting = new XmlWriterSettings()
                        {
                            Indent = true,
                            IndentChars = " "
                        };
                        var writer = XmlWriter.Create(dialog.FileName, setting);
                        writer.WriteStartElement("FFTData");
                        // Parameters.SelectedItem must be set, because its Name is read directly;
                        // an exception here is caught and logged and nothing is marked saved.
                        writer.WriteElementString("Parameters", FFTModel.Parameters.SelectedItem.Name);
                        writer.WriteElementString("ServoName", FFTModel.ServoName);
                        writer.WriteElementString("FreqFs", FFTModel.FreqFs.ToString());
                        writer.WriteElementString("SamplingRate", FFTModel.SamplingRate.ToString());
                        writer.WriteElementString("CurveColor", FFTModel.CurveColor.ToString());
                        writer.WriteStartElement("DataCollection");
                        // MPlot holds the samples of the last live or loaded run, which an .esvfft
                        // load pads or cuts to 1024 values.
                        foreach (var value in FFTModel.MPlot)
                        {
                            writer.WriteElementString("data", value.ToString());
                        }

                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.Flush();
                        writer.Close();
                        _bSavedData = true;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Failed to save esvfft data.");
                    }
                }
                else
                {
                    SaveFftData(dialog.FileName, udata, dataAver, FFTModel.FreqFs, FFTModel.SamplingRate,
                        mag, freqs, pStructMaxAmp);
                }
            }
        }

        /// <summary>
        /// Returns the largest Value from SampleFrequencyItemsSource, converted to int.
        /// </summary>
        private int GetMaxFrequency()
        {
            var itemsSource = new SampleFrequencyItemsSource();
            return Convert.ToInt32(itemsSource.GetValues().Max(f => f.Value));
        }

        /// <summary>
        /// Configures the oscilloscope for one FFT capture and starts it: sample period, sampled
        /// object address and data type, clearing parameters 1 to 7, trigger mode and threshold at
        /// 0, and finally the start flag. The start write comes last so sampling begins with the
        /// full configuration; any error is logged and rethrown to StartSample.
        /// </summary>
        private async Task SendSampleFrequencyCommand()
        {
            try
            {
                GetMaxFrequency();
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address,
                        FFTModel.SamplingRate);
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                        (int) FFTModel.SpecifyAddress);
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscillscope_SampleObjectDataTypeAddress,
                        (int) FFTModel.SelecteSpecifyDataType.SpecifyDataType);
                    await ShieldSampleParameters();
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address, 0);
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address, 0);
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 1);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address,
                        FFTModel.SamplingRate, CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                        (int) FFTModel.SpecifyAddress, CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscillscope_SampleObjectDataTypeAddress,
                        (int) FFTModel.SelecteSpecifyDataType.SpecifyDataType, CurAxis);
                    await ShieldSampleParameters();
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address, 0,
                        CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address, 0,
                        CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 1, CurAxis);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send sampling command.");
                throw e;
            }
        }

        /// <summary>
        /// Writes 0 to the start/stop register. Errors are logged and not rethrown, so stopping and
        /// closing go ahead even when the device cannot be reached.
        /// </summary>
        private async Task SendStopCommandAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 0);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(
                        _servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 0, CurAxis);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send stop command.");
            }
        }

        /// <summary>
        /// Normalized sinc, sin(pi*x)/(pi*x). SpectrumCorret calls it only when |f| is at least
        /// TOLERANCE; below that it returns 0.
        /// </summary>
        private double Sinc(double df)
        {
            if (Math.Abs(df) < TOLERANCE) return 0;
            return Math.Sin(Math.PI * df) / (Math.PI * df);
        }

        /// <summary>
        /// Finds the two strongest bins among 1 to 511 and refines each peak's frequency and
        /// amplitude from its neighbours. After each pass the peak and its two neighbours are
        /// zeroed so the second pass finds the next peak; dd is changed in place.
        /// </summary>
        private void SpectrumCorret(ref Complex[] dd, float dataSize)
        {
            int Indexmax1 = 1;
            for (int n = 1; n <= 2; n++)
            {
                double fm = 0;
                for (int i = 1; i <= 511; i++)
                {
                    var temp = dd[i].Real * dd[i].Real + dd[i].Image * dd[i].Image;
                    if (temp > fm)
                    {
                        Indexmax1 = i;
                        fm = temp;
                    }
                }

                FFTModel.IndexMax[n - 1] = Indexmax1;
                double fm0 = Math.Sqrt(fm);
                double fm1 = Math.Sqrt(dd[Indexmax1 - 1].Real * dd[Indexmax1 - 1].Real +
                                       dd[Indexmax1 - 1].Image * dd[Indexmax1 - 1].Image);
                double fm2 = Math.Sqrt(dd[Indexmax1 + 1].Real * dd[Indexmax1 + 1].Real +
                                       dd[Indexmax1 + 1].Image * dd[Indexmax1 + 1].Image);
                // loc picks the larger neighbour: 1 for the left bin, 0 for the right. f is then
                // the fractional offset toward it. With fm0 = 10000, fm1 = 2000 and fm2 = 5000,
                // loc = 0 and f = -5000/15000 = -1/3.
                var loc = fm1 > fm2 ? 1 : 0;
                var t1 = fm0 + fm1;
                var t2 = fm0 + fm2;
                double f;
                // At bin 1 the left neighbour is the DC bin, so only the right neighbour is used,
                // and only when it is more than half the peak.
                if (Indexmax1 == 1)
                {
                    if ((fm2 * 2) > fm0)
                        f = -fm2 / (fm0 + fm2);
                    else
                        f = 0;
                }
                else if (Math.Abs(t2) < TOLERANCE || Math.Abs(t1) < TOLERANCE)
                {
                    f = 0;
                }
                else
                {
                    f = ((loc) * fm1 / (fm0 + fm1)) - (((1) - loc) * fm2 / (fm0 + fm2));
                }

                // Refined frequency is (index - f) * SampleFrequency / dataSize. In the example,
                // bin 100 with SampleFrequency 3072 gives (100 + 1/3) * 3072 / 1024 = 301.
                FFTModel.MaxArray[n - 1, 0] =
                    (long) Math.Round(((Indexmax1 - f) * FFTModel.SampleFrequency / dataSize));
                if (Math.Abs(f) < TOLERANCE)
                {
                    FFTModel.MaxArray[n - 1, 1] = (long) (fm0 / 1024 * 2);
                }
                else
                {
                    // The amplitude divides out the sinc loss of an off-bin peak and scales by
                    // 2/1024. In the example, sinc(-1/3) is about 0.827, so 10000 / 0.827 / 1024 *
                    // 2 is about 23.6, stored as 23.
                    FFTModel.MaxArray[n - 1, 1] = (long) (fm0 / Sinc(f) / 1024 * 2);
                }

                // When the peak is at bin 1 this also zeroes bin 0; at bin 511 it zeroes bin 512,
                // which exists in the 1024-entry array.
                for (int i = Indexmax1 - 1; i <= Indexmax1 + 1; i++)
                {
                    dd[i].Real = 0;
                    dd[i].Image = 0;
                }
            }
        }

        /// <summary>
        /// Ignores clicks while a start is in progress. ExecuteSampling runs ExecuteStart; a false
        /// result means the device is already sampling, and the user is told so.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            if (_isDoubleClick)
            {
                return;
            }

            _isDoubleClick = true;
            if (!await _servo.ExecuteSampling(ExecuteStart))
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DeviceIsSampling")
                });
            }

            _isDoubleClick = false;
        }

        /// <summary>
        /// Cancels any earlier run, hides the offline data-type selector and sends a stop before
        /// starting, so each run starts from a stopped oscilloscope. _started stays set until
        /// StartSample returns.
        /// </summary>
        private async Task ExecuteStart()
        {
            if (_started)
            {
                return;
            }

            _started = true;
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            FFTModel.TogglePropertyBrowsability("OffLineFileDataTypes", false);
            FFTModel.OffLineFileDataTypes.Items.Clear();
            await SendStopCommandAsync();
            await StartSample();
            _started = false;
        }

        /// <summary>
        /// Resets the saved flag, names and progress, then configures sampling and waits in the
        /// polling loop until data is read, cancelled or fails.
        /// </summary>
        private async Task StartSample()
        {
            try
            {
                _bSavedData = false;
                FFTModel.ServoName = _servo.Name;
                FFTModel.MotorName = _servo.Motors.Count() > 1 ? FFTModel.Motor?.ToString() : FFTModel.Motor?.Name;
                FFTModel.Start();
                FFTModel.ProgressValue = 0;
                FFTModel.LeftSeconds = null;
                _prepSample = _localizationManager.GetString("PreparingForSample");
                _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");
                FFTModel.StringTipSwitch = _prepSample;
                FFTModel.IsOfflineData = false;
                // The current-intensity flag follows the Velocity flag of the selected parameter
                // and controls the 0.1 amplitude scaling in DispalyFftGraph.
                FFTModel.IsFFTCurrentIntensityData =
                    FFTModel.SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.Velocity);
                await SendSampleFrequencyCommand();
                await CheckIfDataAvailable(_cts.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                _logger.Error("Cannot start FFT, with error message {0}", e.Message);
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToReadSampleData")
                });
                // On failure the device is stopped and the model reset so a new Start can run.
                await Stop();
            }
        }

        private async void Stop_Command_OnExecute()
        {
            await Stop();
        }

        /// <summary>
        /// Resets progress and the model, then cancels the token and sends the device stop. The
        /// read methods also call this, which is how a finished read ends the polling loop.
        /// </summary>
        private async Task Stop()
        {
            FFTModel.ProgressValue = 0;
            FFTModel.LeftSeconds = null;
            FFTModel.Stop();
            await StopAsync();
        }

        private async Task StopAsync()
        {
            _cts?.Cancel();
            await SendStopCommandAsync();
        }

        /// <summary>
        /// Copies the two peaks from MaxArray, where column 0 is frequency and column 1 amplitude,
        /// into the displayed properties.
        /// </summary>
        private void UpdatePropertyUi()
        {
            FFTModel.FirstFrequency = FFTModel.MaxArray[0, 0];
            FFTModel.FirstAmplitude = FFTModel.MaxArray[0, 1];
            FFTModel.SecondFrequency = FFTModel.MaxArray[1, 0];
            FFTModel.SecondAmplitude = FFTModel.MaxArray[1, 1];
        }

        #endregion FFT Alogrithm Method

        #region Overrides of DocumentViewModel

        /// <summary>
        /// Method will run when view model loaded in shell
        /// </summary>
        public void OnLoaded(Motor motor = null)
        {
            // Uses the first motor, so a servo without motors throws here. With more than one
            // motor the name comes from ToString, otherwise from Name.
            FFTModel.Motor = _servo.Motors.First();
            FFTModel.ServoName = _servo.Name;
            FFTModel.MotorName = _servo.Motors.Count() > 1 ? FFTModel.Motor?.ToString() : FFTModel.Motor?.Name;
        }

        /// <summary>When document closing and send request to close.</summary>
        /// <remarks>Triggered when the document is allow to close.</remarks>
        public override bool OnClosing(IRegion region)
        {
            // Closing goes ahead only when PreviewClose allows it; only then are the handlers
            // removed, any running capture stopped and the offline selector hidden.
            var closeFlag = PreviewClose();
            if (closeFlag)
            {
                _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
                _eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(OnAuthorityChanged);
                _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
                Dispose();
                FFTModel.TogglePropertyBrowsability("OffLineFileDataTypes", false);
            }

            return closeFlag;
        }

        /// <summary>
        /// Reloads the cached status strings and model texts, then raises UpdateProGridEvent so the
        /// property grid shows the new language.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            _prepSample = _localizationManager.GetString("PreparingForSample");
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");
            FFTModel.OnLocalized();
            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        #endregion Overrides of DocumentViewModel

        #region Implementation of IUpdatePropertiesGrid

        public event EventHandler UpdateProGridEvent;

        #endregion Implementation of IUpdatePropertiesGrid

        #region Structs

        /// <summary>
        /// Plain value type with public fields, so elements of a Complex array are updated in place
        /// through indexing, as fft_1d and SpectrumCorret do.
        /// </summary>
        private struct Complex
        {
            public double Image;
            public double Real;
        }

        /// <summary>
        /// Filled by the native FFT through ref. Its fields use the default sequential struct
        /// layout, so their order matches what the native side writes; reordering them would swap
        /// the values read back.
        /// </summary>
        private struct PStructMaxAmp
        {
            public double MaxAmplitu;
            public double MaxFrequency;
        }

        #endregion Structs
    }
}
