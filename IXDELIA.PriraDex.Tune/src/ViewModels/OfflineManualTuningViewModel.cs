/*
 * Drives a manual servo tuning test and plots its result. The user sets parameters and switches
 * the servo on, then starts a run: the drive is put into a test mode, the code waits while it
 * samples, then reads the sampled words in chunks and adds them to left and right pairs of line
 * series. Start runs these steps in order on one CancellationTokenSource (_cts), which Stop,
 * OnClosing and the reading task can all cancel. The reading task writes _progress and
 * _leftSeconds, and RefreshPlot copies them to the model on the UI thread. Every servo access has
 * a single-axis branch and a multi-axis branch that passes CurAxis. Plotted data can be saved as
 * XML, as column text or as an image, and a saved file can be reopened in a viewer panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.Extensions;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Tune.DataModels;
using IXDELIA.PriraDex.Tune.Enumerations;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Utility.Mutex;
using Microsoft.Win32;
using OxyPlot;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using HorizontalAlignment = OxyPlot.HorizontalAlignment;
using NavigationParameters = Prism.Regions.NavigationParameters;
using OxyColor = OxyPlot.OxyColor;
using OxyColors = OxyPlot.OxyColors;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using LineSeries = OxyPlot.Series.LineSeries;
using OxyPlot.Wpf;

namespace IXDELIA.PriraDex.Tune.ViewModels
{
    /// <summary>
    /// View model behind the manual tuning document. It implements INavigationAware for its
    /// first-load checks and IDocumentCloseRequest for closing, and through INeedServoON it lets a
    /// caller ask CanToggleServoONStatus before switching the servo.
    /// </summary>
    public class OfflineManualTuningViewModel : DocumentViewModel, INavigationAware, IUpdatePropertiesGrid, IDocumentCloseRequest, IXDELIA.PriraDex.Models.Interfaces.INeedServoON
    {
        #region Fields

        private const string AssemblyId = "ManualParametersTuning";

        /// <summary>
        /// Token source for the current run. Start cancels the old one and then replaces it. Stop,
        /// OnClosing and a failing ReadSampleDataUsbAsync can cancel it, which ends
        /// WaitForSamplingDoneAsync, the read loop and RefreshPlot together.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Cleared by each Start and set after an XML save; OnClosing offers to save only while it
        /// is false and the plot has points.
        /// </summary>
        private bool _dataHasBeenSaved;
        /// <summary>
        /// The drive that every read and write targets; multi-axis drives are reached through
        /// MultiAxisProvider with CurAxis.
        /// </summary>
        private IXDELIA.PriraDex.Models.Device.IServo _servo;
        /// <summary>
        /// Samples per channel, read from the drive after sampling finishes. Multiplied by the
        /// channel count it gives the total words to read, e.g. 500 samples with 4 channels give
        /// 2000 words.
        /// </summary>
        private int _sampleCountPerChannel;
        /// <summary>
        /// The drive's sample-time reading multiplied by the period from GetServoSamplePeriod (100
        /// or 125), e.g. 40 × 125 = 5000. WaitForSamplingDoneAsync treats this as milliseconds, and
        /// the plots use it to space X values.
        /// </summary>
        private int _sampleTime;
        /// <summary>
        /// Re-entry guard for ExecuteStart. It stays set for the whole of Start and is cleared in a
        /// finally block, so a failed run doesn't block the next one.
        /// </summary>
        private bool _started;
        /// <summary>
        /// _leftSeconds and _progress are written by the reading task off the UI thread and copied
        /// into the model by RefreshPlot every 100 ms.
        /// </summary>
        private int _leftSeconds;
        private double _progress;
        /// <summary>
        /// Format strings for the busy header; OnLocalized and Start reload them so the shown text
        /// follows the current language.
        /// </summary>
        private string _waitDataTip;
        private string _collectDataTip;

        public OfflineManualTuningViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is fixed at construction from ServoProvider; OnConnect later swaps in the
            // event's instance only when it equals this one.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            TitleKey = "Tuning_OfflinePara_Manual_Title";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.Tune;
            Model = new OfflineManualTuningModel(_localizationManager)
            {
                Servo = _servo
            };

            ToggleServoStatusCommand = new DelegateCommand(ToggleServoStatus);
            StartCommand = new RelayCommand(StartCommand_OnExecute);
            StopCommand = new RelayCommand(Stop);

            // Registering StopCommand lets a disconnect run Stop. Stop returns early when given a
            // servo that isn't this one, and UnSubscribeEvent removes the registration again.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopCommand);
            OpenDataCommand = new RelayCommand(OpenData);
            SaveDataCommand = new RelayCommand(SaveDataCommand_OnExecute);
            SaveImageCommand = new RelayCommand(SaveImageCommand_OnExecute);
            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            ShowMoreParametersCommand = new RelayCommand(ShowMoreParametersDialog);
            SetServoParametersCommand = new RelayCommand(SetServoParametersCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
         
            // Needs _servo set above; the recorded name feeds the default file names and the saved
            // data's MotorNames.
            RecordCurrentMotorName();
            // Removed again in UnSubscribeEvent, which both OnClosing and the first-navigation
            // abort path call.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        /// <summary>
        /// Keeps the two connect flags in step with the servo's state. When Enabled is false, both
        /// flags are cleared and a running test is stopped if the model says the servo is on. When
        /// Enabled is true and the page wasn't marked connected, both flags are set, so the next
        /// servo-on in ToggleServoStatus first writes an off.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            // Events for any other servo are ignored.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                // SetSonEnabled updates Enabled from the event, so the checks below see the new
                // state.
                SetSonEnabled(args);
                if (!Enabled)
                {
                    // This block and the one further down cover the Busy and the non-Busy status
                    // with the same resets, so together they run whenever Enabled is false.
                    if (_servo.Status == ServoStatus.Busy)
                    {
                        _isOnConnected = false;
                        _canSOffBeforeSOn = false;
                        if (Model.IsServoOn) //如果之前 SON，但是通讯断开后，取消正在采集信号
                        {
                            Stop();
                        }
                    }
                }
                if (Enabled)
                {
                    // Setting both flags only on the first enabled event after a disconnect means
                    // repeated connect events don't re-arm the extra servo-off once
                    // ToggleServoStatus has cleared it.
                    if (!_isOnConnected)
                    {
                        _isOnConnected = true;
                        _canSOffBeforeSOn = true;
                    }

                }
                if (!Enabled)
                {
                    if (_servo.Status != ServoStatus.Busy)
                    {
                        _isOnConnected = false;
                        _canSOffBeforeSOn = false;
                        if (Model.IsServoOn) //离线状态下，伺服在测试模式被意外打断
                        {
                            Stop();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// After a language change this refreshes the cached tips and the model's localized texts,
        /// then raises UpdateProGridEvent.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            _waitDataTip = _localizationManager.GetString("WaitingForServoPrepared");
            _collectDataTip = _localizationManager.GetString("CollectingDataAndShowTime");
            Model.OnLocalized();
            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        private string _currentMotorName = "";
        /// <summary>
        /// Reads the first motor's name only while the servo is Online. With no motors, First
        /// throws, the empty catch swallows it and the name stays empty.
        /// </summary>
        private void RecordCurrentMotorName()
        {
            if (_servo.Status == ServoStatus.Online)
            {
                try
                {
                    _currentMotorName = _servo.Motors.First().Name;
                }
                catch
                {
                    //going to do nothing.
                }
            }
        }

        /// <summary>
        /// Three separate requests: _popupRequest opens the more-parameters dialog,
        /// _interactionRequest carries errors and confirmations, and _interactionNormalRequest
        /// carries the download-success notice.
        /// </summary>
        private InteractionRequest<INotification> _popupRequest = new InteractionRequest<INotification>();

        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        private InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();

        /// <summary>
        /// Saves the plot view through PlotBase.SaveBitmap to a chosen file and opens its folder;
        /// with no data points it shows a notice instead of a dialog.
        /// </summary>
        private void SaveImageCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Image Files|*.png|All Files|*.*",
                    FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("ManualTurningImage"), _currentMotorName, _servo.Name)
                };
                var result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    (Model.PlotModel.PlotView as PlotBase)?.SaveBitmap(saveFileDialog.FileName);
                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                }
            }
            else
            {
                _interactionRequest.Raise(
                     new Notification
                     {
                         Title = _localizationManager.GetString(TitleKey),
                         Content = _localizationManager.GetString("NoImageToBeSaved")
                     });
            }
        }

        private void SaveImageToClipboardCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                // ToBitmap is reached only when the plot view is a PlotBase; otherwise bitmap is
                // null and the clipboard is left untouched.
                var bitmap = (Model.PlotModel.PlotView as PlotBase)?.ToBitmap();
                if (bitmap != null)
                {
                    Clipboard.SetImage(bitmap);
                }
            }
            else
            {
                _interactionRequest.Raise(
                     new Notification
                     {
                         Title = _localizationManager.GetString(TitleKey),
                         Content = _localizationManager.GetString("NoImageToBeSaved")
                     });
            }
        }

        #endregion Fields
        #region Properties

        public IInteractionRequest PopupRequest
        {
            get { return _popupRequest; }
        }

        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public InteractionRequest<Notification> InteractionNormalRequest
        {
            get { return _interactionNormalRequest; }
        }

        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }
        /// <summary>
        /// Owns the plot, series, parameters and busy state that almost every method here reads or
        /// writes.
        /// </summary>
        public OfflineManualTuningModel Model { get; }

        /// <summary>
        /// Open data file command.
        /// </summary>
        public ICommand OpenDataCommand { get; }

        /// <summary>
        /// Save data file command.
        /// </summary>
        public ICommand SaveDataCommand { get; }

        /// <summary>
        /// Save image file command.
        /// </summary>
        public ICommand SaveImageCommand { get; }

        /// <summary>
        /// Save image to clipboard command.
        /// </summary>
        public ICommand SaveImageToClipboardCommand { get; }

        public ICommand ShowMoreParametersCommand { get; }


        /// <summary>
        /// Set servo parameter values command.
        /// </summary>
        public ICommand SetServoParametersCommand { get; }

        public ICommand StartCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand ToggleServoStatusCommand { get; }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Loads parameters in three guarded stages. First it resets and initializes them, and a
        /// DataException there aborts the load. Next it reads the values from the drive; failures
        /// are logged or ignored and loading goes on. Finally it marks the parameters ready.
        /// OnNavigatedTo starts it without waiting for it.
        /// </summary>
        private async void OnLoaded()
        {
            try
            {
                Model.Reset();
                Model.InitializeParameters();
            }
            catch (DataException ex)
            {
                _logger.Error(ex, "Failed to initialize parameters.");
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("DatabaseError")
                    });

                return;
            }
            try
            {
                await Model.ReadParametersAsync();
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to read parameters.");
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToReadParameters")
                    });
            }
            catch
            {
                // ignored
            }
            try
            {
                Model.IsParametersReady = true;
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to enter test mode.");
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToEnterTestMode")
                    });
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// 退出测试模式
        /// </summary>
        private async void ExitTestModeHelperAsync()
        {
            // Writes only while the servo is Online or Busy. Failures are logged, never rethrown,
            // because every caller fires this without awaiting.
            if (_servo.Status == ServoStatus.Online || _servo.Status == ServoStatus.Busy)
            {
                try
                {
                    await ExitTestModeAsync();
                    _logger.Info("Exit test mode successfully.");
                }
                catch (Exception ex)
                {
                    _logger.Error("Exit test mode failed: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// 进入测试模式
        /// </summary>
        private async Task CheckIfInTestModeAsync(CancellationToken token)
        {
            // Polls the enter/exit test-mode register until Methods.GetNumberBit, called with 0
            // and 2, yields 1. After each miss it writes 1 again and waits 100 ms. There is no
            // retry limit: the loop ends on that value, on cancellation of the token, or on a read
            // or write exception.
            await Task.Run(async () =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                while (true)
                {
                    int result;

                    if (_servo.SupportMultiAxies)
                    {
                        result = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, CurAxis);
                    }
                    else
                    {
                        result = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address);
                    }

                    if (Methods.GetNumberBit((uint)result, 0, 2) == 1)
                    {
                        return;
                    }

                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 1);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 1, CurAxis);
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                }
            }, token);
        }

        /// <summary>
        /// Writes 1 to the register that CheckIfInTestModeAsync polls; ToggleServoStatus calls it
        /// just before ServoOnAsync. An IOException is logged and rethrown.
        /// </summary>
        private async Task EnterTestModeAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 1);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 1, CurAxis);
                }
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to enter test mode.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes 0 to the test-mode register and is called only through ExitTestModeHelperAsync,
        /// which swallows its errors.
        /// </summary>
        private async Task ExitTestModeAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 0);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_EnterOrExitTestModeCommand.Address, 0, CurAxis);
                }
               
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to exit test mode.");
                throw ex;
            }
        }

        /// <summary>
        /// Start reads this per-channel count only after WaitForSamplingDoneAsync has returned.
        /// </summary>
        private async Task<int> ReadSampleCountAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    return await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleCountCommand.Address);
                }
                else
                {
                    return await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleCountCommand.Address, CurAxis);
                }
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to read sample count.");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the raw sample-time value that Start multiplies by the result of
        /// GetServoSamplePeriod.
        /// </summary>
        private async Task<int> ReadSampleTimeAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    return await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleTimeCommand.Address);
                }
                else
                {
                    return await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleTimeCommand.Address, CurAxis);
                }
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to read sample time.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes 1 to the start/stop test register; StopTestAsync writes 0 to the same address.
        /// </summary>
        private async Task StartTestAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_StartOrStopTestCommand.Address, 1);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_StartOrStopTestCommand.Address, 1, CurAxis);
                }
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to start test.");
                throw ex;
            }
        }

        /// <summary>
        /// Waits for the drive to report sampled data and shows a countdown meanwhile. Each pass
        /// sets BusyHeader to the whole seconds left and ProgressValue to elapsed time over total
        /// time. It then reads the data-available register and returns once
        /// Methods.JudgeIfDataIsReady accepts the value. With _sampleTime 5000, after 2 s the
        /// header shows 3 and progress is 0.4.
        /// </summary>
        private async Task WaitForSamplingDoneAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                Stopwatch stopWatch = Stopwatch.StartNew();

                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    var totalSampleTime = TimeSpan.FromMilliseconds(_sampleTime);
                    var leftSampleTime = totalSampleTime - stopWatch.Elapsed;
                    var leftSampleMilliseconds = leftSampleTime.TotalSeconds;
                    // Once the expected time has passed, the absolute value makes the header count
                    // the overrun seconds upward rather than show a negative number. The uint cast
                    // drops the fraction, so 0.5 s shows as 0.
                    if (leftSampleMilliseconds < 0)
                    {
                        leftSampleMilliseconds = Math.Abs(leftSampleTime.TotalSeconds);
                    }

                    Model.BusyHeader = string.Format(_waitDataTip, (uint)leftSampleMilliseconds);
                    Model.ProgressValue = stopWatch.ElapsedMilliseconds / totalSampleTime.TotalMilliseconds;

                    int readValue;
                    if (_servo.SupportMultiAxies)
                    {
                        readValue = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address, CurAxis);
                    }
                    else
                    {
                        readValue = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address);
                    }
                    if (Methods.JudgeIfDataIsReady((uint)readValue))
                    {
                        return;
                    }

                    // While more than one second remains it polls once a second; in the last
                    // second, and after the expected time, it polls with no delay.
                    if (leftSampleTime > TimeSpan.FromSeconds(1))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1), token);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Re-centres the plot through the model; Stop calls Model.Center too, so every stopped run
        /// is re-centred.
        /// </summary>
        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }

        private void EraseCommand_OnExecute(object e)
        {
            // Erasing is skipped when the plot has no points.
            if (Model.HasDataPoint)
            {
                Model.Erase();
            }
        }
        /// <summary>
        /// 打开波形文件
        /// </summary>
        private void OpenData()
        {
            var openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "Manual Tuning Data Files|*.esvmp|All Files|*.*";
            var result = openFileDlg.ShowDialog();

            //判断是否成功读取出文件，进行下一步的工作获取文件的路径等参数
            if (result == true)
            {
                // A file that JudgeIfAvaliableSavedLinesData rejects only raises a notice. An
                // accepted one is opened by navigating to SavedLinesViewerPanel, with its path
                // under the SavedCurveFilePath key.
                if (!openFileDlg.FileName.JudgeIfAvaliableSavedLinesData())
                {
                    _interactionRequest.Raise(
                        new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                        });
                    return;
                }
                var naviParam = new NavigationParameter
                {
                    TargetType = typeof(SavedLinesViewerPanel),
                    Parameters = new NavigationParameters { { "SavedCurveFilePath", openFileDlg.FileName } }
                };
                Navigate(naviParam);
            }

        }

        /// <summary>
        /// Asks Prism's region manager to navigate the request's region to the view named by the
        /// target type's Name, passing the parameters along.
        /// </summary>
        private void Navigate(NavigationParameter naviParam)
        {
            var regionName = naviParam.RegionName;
            var targetType = naviParam.TargetType;
            var parameters = naviParam.Parameters;

            _containerProvider.Resolve<IRegionManager>().RequestNavigate(regionName, targetType.Name, parameters);
        }

        private async Task ReadSampleDataAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                Model.ProgressValue = 0;
                Model.BusyHeader = _localizationManager.GetString("CollectingDataAndEstimateTime");

                var sampleTimer = Stopwatch.StartNew();
                var channelsCount = Model.CalculateChannelsCount(new int[] { (int)Model.LeftSampleType, (int)Model.RightSampleType });
                uint startAddress = _servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand.Address;
                var endAddress = startAddress + _sampleCountPerChannel * channelsCount;
                uint readCount = (uint)_servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleCountOneTime;
                var sampleCount = 1000;

                for (var i = startAddress; i < endAddress; i += readCount)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (i + readCount > endAddress)
                    {
                        readCount = (uint)endAddress - i;
                    }

                    try
                    {
                        List<short> values;
                        if (_servo.SupportMultiAxies)
                        {
                            values = (await _servo.MultiAxisProvider.ReadRangeAsync(i, readCount, CurAxis)).Select(x => (short)((ushort)x)).ToList();
                        }
                        else
                        {
                            values = (await _servo.ReadRangeAsync(i, readCount)).Select(x => (short)((ushort)x)).ToList();
                        }

                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            for (int j = 0; j < values.Count; j += channelsCount)
                            {
                                if (j + channelsCount < values.Count + 1)
                                {
                                    switch (Model.LeftSampleType)
                                    {
                                        case SampleType.Velocity:
                                            {
                                                var firstX = Model.LeftFirstLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var firstY = values[j];
                                                Model.LeftFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                                var secondX = Model.LeftSecondLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var secondY = values[j + 1];
                                                Model.LeftSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                                break;
                                            }
                                        case SampleType.Position:
                                            {
                                                var firstX = Model.LeftFirstLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var firstY = Methods.CombineTwo16Bits((ushort)values[j + 1], (ushort)values[j]);

                                                Model.LeftFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                                var secondX = Model.LeftSecondLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var secondY = Methods.CombineTwo16Bits((ushort)values[j + 3], (ushort)values[j + 2]);
                                                Model.LeftSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                                break;
                                            }
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }

                                    var columns = Model.CalculateChannelsCount(new int[] { (int)Model.LeftSampleType });
                                    switch (Model.RightSampleType)
                                    {
                                        case SampleType.None:
                                            continue;
                                        case SampleType.Velocity:
                                            {
                                                var firstX = Model.RightFirstLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var firstY = values[j + columns];
                                                Model.RightFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                                var secondX = Model.RightSecondLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var secondY = values[j + columns + 1];
                                                Model.RightSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                                break;
                                            }
                                        case SampleType.Position:
                                            {
                                                var firstX = Model.RightFirstLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var firstY = Methods.CombineTwo16Bits((ushort)values[j + columns + 1], (ushort)values[j + columns]);

                                                Model.RightFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                                var secondX = Model.RightSecondLineSeries.Points.Count * _sampleTime / (double)sampleCount;
                                                var secondY = Methods.CombineTwo16Bits((ushort)values[j + columns + 3], (ushort)values[j + columns + 2]);
                                                Model.RightSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                                break;
                                            }
                                        case SampleType.Offset:
                                            {
                                                var x = Model.LeftFirstLineSeries.Points.Last().X;
                                                var y = Model.LeftSecondLineSeries.Points.Last().Y - Model.LeftFirstLineSeries.Points.Last().Y;
                                                Model.RightFirstLineSeries.Points.Add(new DataPoint(x, y));
                                                break;
                                            }
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }

                                }
                            }

                            Model.PlotModel.InvalidatePlot(true);
                        });

                        var progress = i - startAddress;
                        if (progress <= 0)
                        {
                            progress = 1;
                        }

                        Model.ProgressValue = (double)progress / (endAddress - startAddress);

                        //估算剩余时间
                        var leftCount = endAddress - i;                 //剩余数据量
                        var elapsed = sampleTimer.Elapsed;   //当前所用时间
                        if (elapsed > TimeSpan.FromSeconds(1))
                        {
                            var leftTime = leftCount * (elapsed.TotalMilliseconds / progress);  //(剩余数据量/已知数据量)*已知数据量所用时间 即  剩余数据量需要时间
                            Model.BusyHeader = string.Format(_localizationManager.GetString("CollectingDataAndShowTime"), (int)TimeSpan.FromMilliseconds(leftTime).TotalSeconds);
                        }

                    }
                    catch (IOException ex)
                    {
                        _logger.Error(ex, "Failed to read sample data.");
                        throw ex;
                    }
                }
                Stop();
            }, token);
        }

        /// <summary>
        /// Reads the sampled words from the drive in windows of at most 12 and plots them. For each
        /// window it writes the start offset and the count, polls the real-count register until it
        /// equals the requested count, then reads that many words from the data-start address. For
        /// 30 words it reads 12, 12 and 6. This is async void, so Start waits through RefreshPlot
        /// instead, and both end when _cts is cancelled.
        /// </summary>
        private async void ReadSampleDataUsbAsync(CancellationToken token)
        {

            await Task.Run(async () =>
            {
                try
                {

                    var channelsCount = Model.CalculateChannelsCount(new int[] { (int)Model.LeftSampleType, (int)Model.RightSampleType });

                    // channelsCount is used as the stride of one sample row below, so the total is
                    // rows times words per row.
                    var sampleDataCount = _sampleCountPerChannel * channelsCount;  //需要读取的总数据量

                    int obtainedDataCounts = 0;

                    Stopwatch sampleTimer = Stopwatch.StartNew();
                    for (int i = 0; obtainedDataCounts < sampleDataCount; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Window size is 12 words, or whatever remains when fewer are left, so
                        // only the last window can be short.
                        int readOnceCount = sampleDataCount - obtainedDataCounts >= 12 ? 12 : (sampleDataCount - obtainedDataCounts);
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address, obtainedDataCounts);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address, readOnceCount);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address, obtainedDataCounts, CurAxis);
                            await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address, readOnceCount, CurAxis);
                        }

                        int result;
                        // Busy-polls with no delay until the drive reports exactly readOnceCount
                        // words; any other value keeps it looping.
                        do
                        {
                            if (_servo.SupportMultiAxies)
                            {
                                result = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RealDataCountCommand, CurAxis);
                            }
                            else
                            {
                                result = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RealDataCountCommand);
                            }
                        } while (result != readOnceCount);


                        IEnumerable<int> ss;
                        if (_servo.SupportMultiAxies)
                        {
                            ss = await _servo.MultiAxisProvider.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand.Address, (uint)readOnceCount, CurAxis);
                        }
                        else
                        {
                            ss = await _servo.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand.Address, (uint)readOnceCount);
                        }

                        List<short> values = new List<short>();
                        foreach (int s in ss)
                        {
                            // Casting through ushort to short reinterprets the low 16 bits as a
                            // signed word, so 0xFFFF becomes -1.
                            values.Add((short)((ushort)s));
                        }

                        // The offset advances by the requested count, which the poll above
                        // guaranteed matches what the drive prepared.
                        obtainedDataCounts = obtainedDataCounts + readOnceCount;

                        // Invoke is synchronous, so a window's points are on the series before
                        // progress is updated. The series are only touched here, on the dispatcher
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                        // Walks the window one row at a time. The check below admits only rows
                        // that fit entirely: with 4 channels and 12 words, rows start at 0, 4 and
                        // 8, and a trailing partial row is not plotted.
                        for (int j = 0; j < values.Count; j += channelsCount)
                        {
                            if (j + channelsCount < values.Count + 1)
                            {
                                switch (Model.LeftSampleType)
                                {
                                    // Velocity rows hold one word per line: values[j] goes to the
                                    // first left series and values[j+1] to the second. X is the
                                    // point index times _sampleTime / 1000, so with _sampleTime
                                    // 5000 the point at index 3 lands at 15.
                                    case SampleType.Velocity:
                                        {
                                            var firstX = Model.LeftFirstLineSeries.Points.Count * _sampleTime / 1000d;
                                            var firstY = values[j];
                                            Model.LeftFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                            var secondX = Model.LeftSecondLineSeries.Points.Count * _sampleTime / 1000d;
                                            var secondY = values[j + 1];
                                            Model.LeftSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                            break;
                                        }
                                    // Position rows hold two words per line, passed to
                                    // Methods.CombineTwo16Bits with the later word first. Words
                                    // j+1 and j form the first value; words j+3 and j+2 form the
                                    // second.
                                    case SampleType.Position:
                                        {
                                            var firstX = Model.LeftFirstLineSeries.Points.Count * _sampleTime / 1000d;
                                            var firstY = Methods.CombineTwo16Bits((ushort)values[j + 1], (ushort)values[j]);

                                            Model.LeftFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                            var secondX = Model.LeftSecondLineSeries.Points.Count * _sampleTime / 1000d;
                                            var secondY = Methods.CombineTwo16Bits((ushort)values[j + 3], (ushort)values[j + 2]);
                                            Model.LeftSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                            break;
                                        }
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }

                                // columns is the width of the left part of the row, so the
                                // right-side words start at values[j + columns].
                                var columns = Model.CalculateChannelsCount(new int[] { (int)Model.LeftSampleType });
                                switch (Model.RightSampleType)
                                {
                                    case SampleType.None:
                                        // This continue belongs to the enclosing for loop, so with
                                        // no right channel the next row begins at once.
                                        continue;
                                    case SampleType.Velocity:
                                        {
                                            var firstX = Model.RightFirstLineSeries.Points.Count * _sampleTime / 1000d;
                                            var firstY = values[j + columns];
                                            Model.RightFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                            var secondX = Model.RightSecondLineSeries.Points.Count * _sampleTime / 1000d;
                                            var secondY = values[j + columns + 1];
                                            Model.RightSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                            break;
                                        }
                                    case SampleType.Position:
                                        {
                                            var firstX = Model.RightFirstLineSeries.Points.Count * _sampleTime / 1000d;
                                            var firstY = Methods.CombineTwo16Bits((ushort)values[j + columns + 1], (ushort)values[j + columns]);
                                            Model.RightFirstLineSeries.Points.Add(new DataPoint(firstX, firstY));

                                            var secondX = Model.RightSecondLineSeries.Points.Count * _sampleTime / 1000d;
                                            var secondY = Methods.CombineTwo16Bits((ushort)values[j + columns + 3], (ushort)values[j + columns + 2]);
                                            Model.RightSecondLineSeries.Points.Add(new DataPoint(secondX, secondY));
                                            break;
                                        }
                                    // Offset reads no words. It plots the second left line minus
                                    // the first, at the X of the left point just added; left
                                    // values of 100 and 120 give 20.
                                    case SampleType.Offset:
                                        {
                                            var x = Model.LeftFirstLineSeries.Points.Last().X;
                                            var y = Model.LeftSecondLineSeries.Points.Last().Y - Model.LeftFirstLineSeries.Points.Last().Y;
                                            Model.RightFirstLineSeries.Points.Add(new DataPoint(x, y));
                                            break;
                                        }
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                        });

                        // Progress is a fraction from 0 to 1, e.g. 24 of 30 words gives 0.8;
                        // RefreshPlot copies it to the model.
                        _progress = obtainedDataCounts / (sampleDataCount * 1d);

                        //估算剩余时间
                        var leftSamples = sampleDataCount - obtainedDataCounts;
                        // Remaining time scales the average time per word so far by the words
                        // left: 24 words in 2000 ms with 6 left gives 500 ms, shown as 0 whole
                        // seconds.
                        var totalEstimatedSampleTime = leftSamples * (sampleTimer.Elapsed.TotalMilliseconds / obtainedDataCounts);

                        _leftSeconds = (int)TimeSpan.FromMilliseconds(totalEstimatedSampleTime).TotalSeconds;

                    }

                    // Stop cancels _cts, which also ends RefreshPlot, switches the servo off if it
                    // is on and stops the test. Test mode is then exited without waiting.
                    Stop();
                    ExitTestModeHelperAsync();

                }
                catch (Exception ex)
                {
                    // Any failure is logged and cancels the run, so Start leaves RefreshPlot and
                    // switches the servo off in its finally block.
                    _logger.Error(ex, "Failed to read sample data.");
                    _cts?.Cancel();
                }

            });

        }

        /// <summary>
        /// Builds a SavedLines record from the model's browsable property values, its axes and its
        /// visible line series. It then asks for a file and writes either column text or XML.
        /// </summary>
        private void SaveData()
        {
            var properties = TypeDescriptor.GetProperties(typeof(OfflineManualTuningModel));
            var testCommandWaveProperties = new List<PropertyDescriptor>();
            var testParameterProperties = new List<PropertyDescriptor>();
            var servoParameterProperties = new List<PropertyDescriptor>();

            for (var i = 0; i < properties.Count; i++)
            {
                // Properties are grouped by comparing their category with localized category
                // names. A property whose category doesn't equal one of the three strings in the
                // current language is not saved.
                if (properties[i].GetAttribute<BrowsableAttribute>().Browsable)
                {
                    var category = properties[i].GetAttribute<CategoryAttribute>()?.Category;
                    if (category == _localizationManager.GetString("TestCommandWave"))
                    {
                        testCommandWaveProperties.Add(properties[i]);
                        continue;
                    }
                    else if (category == _localizationManager.GetString("TestParameters"))
                    {
                        testParameterProperties.Add(properties[i]);
                        continue;
                    }
                    else if (category == _localizationManager.GetString("ServoParameters"))
                    {
                        servoParameterProperties.Add(properties[i]);
                        continue;
                    }
                }
            }

            // Only servo parameters are ordered, by PropertyOrderAttribute; a pair where either
            // side lacks the attribute compares as equal.
            servoParameterProperties.Sort((property1, property2) =>
            {
                var index1 = property1.GetAttribute<PropertyOrderAttribute>()?.Order;
                var index2 = property2.GetAttribute<PropertyOrderAttribute>()?.Order;

                if (index1.HasValue && index2.HasValue)
                    return index1.Value - index2.Value;

                return 0;
            });

            var savedLines = new SavedLines
            {
                ServoName = _servo.Name,
                MotorNames = _currentMotorName,
                Type = SavedLinesType.SerialData,
                Title = "ManualTurningData",
                EsProperties = new List<EsProperty>()
            };

            var allProperties = new List<PropertyDescriptor>();
            allProperties.AddRange(testCommandWaveProperties);
            allProperties.AddRange(testParameterProperties);
            allProperties.AddRange(servoParameterProperties);

            foreach (var property in allProperties)
            {
                // A Parameter object is saved as its Value, not as the object itself.
                var value = property.GetValue(Model);
                if (property.GetValue(Model) is IXDELIA.PriraDex.Models.DataModels.Parameter)
                {
                    value = (property.GetValue(Model) as IXDELIA.PriraDex.Models.DataModels.Parameter)?.Value;
                }

                // For a property with an ItemsSource, a new source is created, and the item whose
                // int value equals the saved value supplies its display name. If nothing matches
                // or the name is empty, the raw value stays. The casts need both values to be
                // boxed ints.
                var attribute = property.GetAttribute<ItemsSourceAttribute>();
                if (attribute != null)
                {
                    var dd = Activator.CreateInstance(attribute.Type);
                    if (dd is IItemsSource source)
                    {
                        var comboBoxItemDisplayName = source.GetValues().FirstOrDefault(x => value != null && (int)x.Value == (int)value)?.DisplayName;
                        if (!string.IsNullOrEmpty(comboBoxItemDisplayName))
                        {
                            value = comboBoxItemDisplayName;
                        }
                    }
                }

                // ValueId is the property name behind the fixed prefix, as in
                // ManualParametersTuning.<name>, while Name carries the display name.
                savedLines.EsProperties.Add(new EsProperty
                {
                    Name = property.DisplayName,
                    ValueId = $"ManualParametersTuning.{property.Name}",
                    Value = value
                });
            }

            //X坐标轴
            savedLines.EsLinearAxises.Add(new EsLinearAxis
            {
                Key = Model.XAxis.Key,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle,
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                Title = "Time", //XAxis has no title from inside.
                Unit = "Millisecond",
                Angle = Model.XAxis.Angle
            });

            // A Y axis is saved only when the first series on its side is visible. Its Title is a
            // localization key from the helpers below, not translated text.
            if (Model.LeftFirstLineSeries.IsVisible)
            {
                savedLines.EsLinearAxises.Add(new EsLinearAxis
                {
                    Key = Model.LeftYAxis.Key,
                    MajorGridlineStyle = Model.LeftYAxis.MajorGridlineStyle,
                    Position = Model.LeftYAxis.Position,
                    PositionTier = Model.LeftYAxis.PositionTier,
                    Title = GetLeftYAxisTitleKey(),
                    Unit = Model.LeftYAxis.Unit,
                    Angle = Model.LeftYAxis.Angle
                });
            }

            if (Model.RightFirstLineSeries.IsVisible)
            {
                savedLines.EsLinearAxises.Add(new EsLinearAxis
                {
                    Key = Model.RightYAxis.Key,
                    MajorGridlineStyle = Model.RightYAxis.MajorGridlineStyle,
                    Position = Model.RightYAxis.Position,
                    PositionTier = Model.RightYAxis.PositionTier,
                    Title = GetRightYAxisTitleKey(),
                    Unit = Model.RightYAxis.Unit,
                    Angle = Model.RightYAxis.Angle
                });
            }

            // Only visible line series are saved. Each is titled with the TitleDictionary key
            // whose value equals the shown title, and First throws if no entry matches.
            foreach (var series in Model.PlotModel.Series)
            {
                if (series is LineSeries lineSeries && lineSeries.IsVisible)
                {
                    savedLines.EsLineSeries.Add(new EsLineSeries
                    {
                        Color = Color.FromArgb(lineSeries.Color.A, lineSeries.Color.R, lineSeries.Color.G, lineSeries.Color.B),
                        LineStyle = lineSeries.LineStyle,
                        Title = Model.TitleDictionary.First(d => d.Value == lineSeries.Title).Key,
                        XAxisKey = lineSeries.XAxisKey,
                        YAxisKey = lineSeries.YAxisKey,
                        Points = lineSeries.Points.Select(p => new Point(p.X, p.Y)).ToArray()
                    });
                }
            }

            // The default file name combines the localized data label, the motor name recorded at
            // construction and the servo name.
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Manual Tuning Data Files|*.esvmp|Text Files|*.txt|All Files|*.*",
                FileName=Methods.GenerateDefaultDataFileName(_localizationManager.GetString("ManualTurningData"), _currentMotorName, _servo.Name)
            };
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                // The .txt branch writes a header of series titles separated by two spaces. It
                // then writes one row per point of the first series, each Y value in invariant
                // culture padded to 10 characters (1.5 becomes "1.5" followed by seven spaces).
                // Every series, hidden or not, gets a column, and one with fewer points than the
                // first gets blank cells. Any failure returns without a message. EndsWith is
                // case-sensitive, so ".TXT" goes to the XML branch.
                if (saveFileDialog.FileName.EndsWith(".txt"))
                {
                    List<List<double>> valueLists = new List<List<double>>();
                    foreach (var series in Model.PlotModel.Series)
                    {
                        var values = new List<double>();
                        if (series is LineSeries lineSeries)
                        {
                            lineSeries.Points.Select(p => p.Y).ForEach(values.Add);
                        }
                        valueLists.Add(values);
                    }
                    try
                    {
                        using (FileStream fs = File.Create(saveFileDialog.FileName))
                        {
                            using (StreamWriter streamWriter = new StreamWriter(fs))
                            {
                                Model.PlotModel.Series.Select(s => (s as LineSeries)?.Title).ForEach(n => { streamWriter.Write(n + "  "); });
                                streamWriter.Write("\r\n");

                                for (int i = 0; i < valueLists.First().Count; i++)
                                {
                                    for (int j = 0; j < valueLists.Count; j++)
                                    {
                                        streamWriter.Write((i < valueLists[j].Count ? valueLists[j][i].ToString(CultureInfo.InvariantCulture) : string.Empty).PadRight(10, ' '));
                                    }
                                    streamWriter.Write("\r\n");
                                }
                                streamWriter.Flush();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    savedLines.SerializeObjectToXml(saveFileDialog.FileName);
                    // Only the XML branch sets _dataHasBeenSaved and opens the folder.
                    _dataHasBeenSaved = true;
                    Methods.OpenContainingFolder(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Maps the sample types to an axis-title key. An Offset right axis takes its key from the
        /// left type; None or any other value throws NotSupportedException.
        /// </summary>
        private string GetRightYAxisTitleKey()
        {
            var left = Model.LeftSampleType;
            var right = Model.RightSampleType;

            switch (right)
            {
                case SampleType.Offset:
                    switch (left)
                    {
                        case SampleType.Velocity:
                            return "VelocityOffset";
                        case SampleType.Position:
                            return "PositionOffset";
                        default:
                            throw new NotSupportedException($"{left} is not support in left Y axis.");
                    }
                case SampleType.Velocity:
                    return "VelocityAxisTitle";
                case SampleType.Position:
                    return "PositionAxisTitle";
                default:
                    throw new NotSupportedException($"{right} is not support.");
            }
        }

        /// <summary>
        /// Left-axis keys exist only for Velocity and Position; any other left type throws.
        /// </summary>
        private string GetLeftYAxisTitleKey()
        {
            var left = Model.LeftSampleType;
            switch (left)
            {
                case SampleType.Velocity:
                    return "VelocityAxisTitle";
                case SampleType.Position:
                    return "PositionAxisTitle";
                default:
                    throw new NotSupportedException($"{left} is invalid in left y axis.");
            }
        }

        /// <summary>
        /// Saving needs data points; without them a notice is shown and no dialog opens.
        /// </summary>
        private void SaveDataCommand_OnExecute()
        {
            if (Model.HasDataPoint)
            {
                SaveData();
            }
            else
            {

                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NoDataToBeSaved")
                    });
                return;
            }

        }

        /// <summary>
        /// Fire-and-forget servo-off used on close and on a refused start. It writes only while the
        /// model says the servo is on, and it logs errors instead of throwing.
        /// </summary>
        private async void ServoOffHelperAsync()
        {
            try
            {
                if (Model.IsServoOn)
                {
                    await ServoOffAsync();
                    _logger.Info("Off servo successfully.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ManualParameterTuning servo off failed:{0}", ex.Message);
            }

        }

        /// <summary>
        /// Writes 0 to address 5384, the address ServoOnAsync writes 1 to. Model.IsServoOn is
        /// cleared only after the write, so a failed write leaves the flag as it was.
        /// </summary>
        private async Task ServoOffAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(5384u, 0);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(5384u, 0, CurAxis);
                }

                Model.IsServoOn = false;

            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to servo off.");
                throw ex;
            }
        }

        /// <summary>
        /// Refuses to write when the 4-bit field at bits 11 to 14 of address 3841 equals 3; it then
        /// shows a notice and resets Model.IsServoOn to false. A reading of 0x1800, for example,
        /// gives (0x1800 &gt;&gt; 11) &amp; 0xF = 3. The method never sets IsServoOn to true
        /// itself.
        /// </summary>
        private async Task ServoOnAsync()
        {
            try
            {
                bool servoIsRun;
                if (_servo.SupportMultiAxies)
                {
                    servoIsRun = (((await _servo.MultiAxisProvider.ReadAsync(3841u, CurAxis)) >> 11) & 0xf) == 3; //是否正在电机自整定中
                }
                else
                {
                    servoIsRun = (((await _servo.ReadAsync(3841u)) >> 11) & 0xf) == 3; //是否正在电机自整定中
                }

                if (servoIsRun)
                {
                    _interactionRequest.Raise(
                      new Notification
                      {
                          Title = _localizationManager.GetString(TitleKey),
                          Content = _localizationManager.GetString("CannotDothisAsServoOn")
                      });
                    Model.IsServoOn = false;
                    return;
                }

                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(5384u, 1);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(5384u, 1, CurAxis);
                }
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to servo on.");
                throw ex;
            }
        }

        /// <summary>
        /// Raising with null opens the popup bound to PopupRequest with no notification content.
        /// </summary>
        private void ShowMoreParametersDialog()
        {
            _popupRequest?.Raise(null);
        }

        /// <summary>
        /// Writes the model's servo parameters and reports the result; any exception is shown as a
        /// write failure.
        /// </summary>
        private async void SetServoParametersCommand_OnExecute()
        {
            try
            {
                await Model.WriteServoParametersAsync();
                _interactionNormalRequest.Raise(
                     new Notification
                     {
                         Title = _localizationManager.GetString(TitleKey),
                         Content = _localizationManager.GetString("DownloadSuccess")
                     });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to write servo parameters.");
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToWriteParameters")
                    });
            }
        }

        /// <summary>
        /// Runs one test. It cancels any previous run, resets the model and writes parameters,
        /// loops until the drive is in test mode, then starts the test. Next it computes
        /// _sampleTime, waits for sampling, reads the sample count, and reads and plots the data.
        /// Each IOException shows its own message and is rethrown to the outer catch, which ends
        /// the sequence silently. The finally block switches the servo off and stops the model
        /// after success as well.
        /// </summary>
        private async Task Start()
        {
            try
            {

                try
                {

                    Model.BusyHeader = _localizationManager.GetString("SettingParameters");

                    // Cancelling first ends a previous run's loops before its token source is
                    // replaced below.
                    _cts?.Cancel();

                    _waitDataTip = _localizationManager.GetString("WaitingForServoPrepared");
                    _collectDataTip = _localizationManager.GetString("CollectingDataAndShowTime");
                    Model.Start();
                    _dataHasBeenSaved = false;
                    _cts = new CancellationTokenSource();
                    // Zeroing the count keeps the previous run's size from being used before
                    // ReadSampleCountAsync returns.
                    _sampleCountPerChannel = 0;
                    Model.ProgressValue = 0;

                    try
                    {
                        await Model.WriteParametersAsync();
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to write parameters.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToWriteParameters")
                            });
                        throw ex;
                    }

                    try
                    {
                        // With _cts.Token, Stop can end this poll; the resulting cancellation
                        // falls to the outer catch and skips the remaining steps.
                        await CheckIfInTestModeAsync(_cts.Token);
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to enter test mode.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToEnterTestMode")
                            });
                        throw ex;
                    }


                    try
                    {
                        await StartTestAsync();
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to start test.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToStartTest")
                            });
                        throw ex;
                    }

                    try
                    {
                        var servoSamplePeriod = await GetServoSamplePeriod();
                        // The period is fetched before the reading; a reading of 40 with period
                        // 125 gives 5000.
                        _sampleTime = await ReadSampleTimeAsync() * servoSamplePeriod;
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to read sample time.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToReadSampleTime")
                            });
                        throw ex;
                    }

                    try
                    {
                        // A cancellation here is swallowed, and the sequence goes on to read the
                        // sample count.
                        await WaitForSamplingDoneAsync(_cts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // ignored
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to check sample data.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToCheckSampleData")
                            });
                        throw ex;
                    }

                    try
                    {
                        _sampleCountPerChannel = await ReadSampleCountAsync();
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to read sample count.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToReadSampleCount")
                            });
                        throw ex;
                    }

                    Model.ProgressValue = 0;
                    _progress = 0;
                    Model.BusyHeader = _localizationManager.GetString("CollectingDataAndEstimateTime");

                    try
                    {
                        // The reader is started without awaiting. RefreshPlot keeps Start here
                        // until _cts is cancelled, either by Stop at the end of reading or by a
                        // reading failure.
                        ReadSampleDataUsbAsync(_cts.Token);
                        await RefreshPlot(_cts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // ignored
                    }
                    catch (IOException ex)
                    {
                        Model.IsBusy = false;
                        _logger.Error(ex, "Failed to read sample data.");
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("FailedToReadSampleData")
                            });
                        throw ex;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            finally
            {
                // Runs after success, failure or cancellation. Stop may already have switched the
                // servo off, in which case 0 is written again.
                await ServoOffAsync();
                Model.Stop();
            }
        }

        /// <summary>
        /// Runs its loop on the UI thread. Every 100 ms it compares _progress with the model's
        /// value; when they differ by more than 1e-6, it redraws and copies progress and
        /// _leftSeconds into the model. It ends when the token is cancelled, either at the check or
        /// by Task.Delay throwing TaskCanceledException, which Start catches.
        /// </summary>
        private async Task RefreshPlot(CancellationToken token)
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    if (Math.Abs(Model.ProgressValue - _progress) > Math.Pow(10, -6))
                    {
                        Model.PlotModel.InvalidatePlot(true);
                        Model.ProgressValue = _progress;
                        Model.BusyHeader = string.Format(_collectDataTip, _leftSeconds);
                    }

                    await Task.Delay(100, token);
                }
            });
        }

        private async Task<int> GetServoSamplePeriod()
        {
            await _servo.WriteAsync(46u, 2008);
            //_servo.Parameters是所有电机的，得从中找出当前电机的采样周期
            var parameter = _servo.SupportMultiAxies
                ? _servo.Parameters.Where(s => s.AxisNo == (uint)CurAxis.AxisNumber).Single(p => p.PrimaryNo == 940)
                : _servo.Parameters.Single(p => p.PrimaryNo == 940);

            // Uploads the value of the parameter chosen above. With several axes only the current
            // axis' entries are searched, and Single throws when none or several have PrimaryNo
            // 940.
            int readValue;
            if (_servo.SupportMultiAxies)
            {
                readValue = await _servo.MultiAxisProvider.Upload(parameter, CurAxis);   //上传采样周期
            }
            else
            {
                readValue = await _servo.Upload(parameter);                              //上传采样周期
            }

            // Any reading other than 1 gives 100.
            return readValue == 1 ? 125 : 100;   //反馈1表示采样周期的实际值为125us
        }

        /// <summary>
        /// Hands ExecuteStart to the servo's ExecuteSampling. A false result shows the device-busy
        /// notice, switches the servo off without waiting and clears Model.IsServoOn.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            var checkResult = await _servo.ExecuteSampling(ExecuteStart);

            if (!checkResult)
            {
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("DeviceIsSampling")
                    });
                ServoOffHelperAsync();
                Model.IsServoOn = false;
            }
        }

        /// <summary>
        /// A second start while one is running returns at once, without waiting for the first.
        /// </summary>
        private async Task ExecuteStart()
        {
            if (_started)
            {
                return;
            }

            _started = true;
            try
            {
                await Start();
            }
            finally
            {
                _started = false;
            }
        }

        /// <summary>
        /// Serves both the stop command and the disconnect command, and a non-null parameter that
        /// isn't this servo is ignored. It first cancels the run and resets the plot, logging any
        /// failure. Then it switches the servo off if it is on and writes 0 to the test start/stop
        /// register. Only an IOException from this second part is shown to the user.
        /// </summary>
        private async void Stop(object obj = null)
        {
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }

            try
            {
                _cts?.Cancel();
                Model.Stop();
                Model.Center();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            try
            {
                if (Model.IsServoOn)
                {
                    await ServoOffAsync();
                }

                await StopTestAsync();
            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to servo off.");
                _interactionRequest.Raise(
                    new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToServoOff")
                    });
            }
        }

        /// <summary>
        /// Writes 0 to the start/stop test register; an IOException is logged and rethrown to Stop.
        /// </summary>
        private async Task StopTestAsync()
        {
            try
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_StartOrStopTestCommand.Address, 0);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.ManualParametersTuning_StartOrStopTestCommand.Address, 0, CurAxis);
                }

            }
            catch (IOException ex)
            {
                _logger.Error(ex, "Failed to stop test.");
                throw ex;
            }
        }

        /// <summary>
        /// Takes Model.IsServoOn as the requested state: true runs the servo-on path, false the
        /// servo-off path. Turning on first checks that the drive or axis allows it, and resets the
        /// flag otherwise. While both connect flags are set after a reconnect, it writes 0 to
        /// address 5384 and waits 20 ms once, then enters test mode and switches on.
        /// </summary>
        private async void ToggleServoStatus()
        {

            if (Model.IsServoOn)
            {
                if (!_servo.SupportMultiAxies)
                {
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                            });
                        Model.IsServoOn = false;
                        return;
                    }
                }
                else
                {
                    if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                    {
                        _interactionRequest.Raise(
                            new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                            });
                        Model.IsServoOn = false;
                        return;
                    }
                }

                try
                {
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(5384u, 0);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(5384u, 0, CurAxis);
                        }

                        // Cleared so that only the first servo-on after a connect does this extra
                        // write.
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }
                    await EnterTestModeAsync();
                    await ServoOnAsync();
                }
                catch (IOException ex)
                {
                    _logger.Error(ex, "Failed to servo off.");
                    _interactionRequest.Raise(
                        new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("FailedToServoOff")
                        });
                }
            }
            else
            {
                try
                {
                    await ServoOffAsync();
                    // Test mode is left without waiting; only a ServoOffAsync failure reaches the
                    // catch.
                    ExitTestModeHelperAsync();
                }
                catch (IOException ex)
                {
                    _logger.Error(ex, "Failed to servo on.");
                    _interactionRequest.Raise(
                        new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("FailedToServoOn")
                        });
                }
            }
        }

        #endregion Methods

        #region INavigationAware
        /// <summary>
        /// True from the first enabled connect event until a connect event with Enabled false.
        /// </summary>
        private bool _isOnConnected;
        /// <summary>
        /// Does its checks only on the first navigation, guarded by _loaded. It treats a value of 1
        /// at address 5391 as currentSON. If the field at bits 11 to 14 of address 3841 is 3 while
        /// currentSON is false, it shows a notice, unsubscribes and closes the document. Otherwise
        /// it copies currentSON into the model and starts OnLoaded without awaiting it; exceptions
        /// are only logged.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {

            if (!_loaded)
            {
                _loaded = true;
                try
                {
                    bool currentSON;
                    if (_servo.SupportMultiAxies)
                    {
                        currentSON = (await _servo.MultiAxisProvider.ReadAsync(5391u, CurAxis)) == 1;
                    }else
                    {
                        currentSON = (await _servo.ReadAsync(5391u)) == 1;
                    }

                    if (!_servo.SupportMultiAxies)
                    {
                        if ((((await _servo.ReadAsync(3841u)) >> 11) & 0xf) == 3 && !currentSON) //是否正在电机自整定中
                        {
                            _interactionRequest.Raise(
                                new Notification
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = _localizationManager.GetString("Advance_LoadInertiaID_Notice2")
                                });
                            UnSubscribeEvent();
                            OnCloseRequested();
                            return;
                        }
                    }
                    else
                    {
                        if ((((await _servo.MultiAxisProvider.ReadAsync(3841u, CurAxis)) >> 11) & 0xf) == 3 && !currentSON) //是否正在电机自整定中
                        {
                            _interactionRequest.Raise(
                                new Notification
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = _localizationManager.GetString("Advance_LoadInertiaID_Notice2")
                                });
                            UnSubscribeEvent();
                            OnCloseRequested();
                            return;
                        }
                    }
                    Model.IsServoOn = currentSON;
                    OnLoaded();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Leaving the region needs no cleanup here; teardown happens in OnClosing.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion INavigationAware

        #region IDocumentCloseRequest

        public event EventHandler CloseRequested;
        /// <summary>
        /// OnLocalized raises this after refreshing the model's texts.
        /// </summary>
        public event EventHandler UpdateProGridEvent;

        /// <summary>
        /// Returning false keeps the document open. If a run is busy, the user must confirm
        /// closing. The run is then cancelled, servo-off and test-mode exit start without waiting,
        /// and unsaved data may be saved. Finally, subscriptions are removed and the named mutex is
        /// released.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            if (Model.IsBusy)
            {
                var question = new Confirmation
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("CloseWindowWhenReadingData")
                };

                _interactionRequest.Raise(question);

                if (!question.Confirmed)
                {
                    return false;
                }
            }

            _cts?.Cancel();
            Model.IsBusy = false;
            ServoOffHelperAsync();
            ExitTestModeHelperAsync();
            if (Model.HasDataPoint && !_dataHasBeenSaved)
            {
                var question = new Confirmation
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("AskForSavingDataBeforeClose")
                };

                _interactionRequest.Raise(question);

                if (question.Confirmed)
                {
                    SaveData();
                }
            }
            UnSubscribeEvent();
            // The mutex name is the same string as TitleKey, and OnCloseRequested releases the
            // same one.
            MutexContainer.Close("Tuning_OfflinePara_Manual_Title");
            return true;
        }



        /// <summary>
        /// Used when first navigation refuses to open: it releases the mutex and asks the host to
        /// close through CloseRequested.
        /// </summary>
        private void OnCloseRequested()
        {
            MutexContainer.Close("Tuning_OfflinePara_Manual_Title");
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion IDocumentCloseRequest

        /// <summary>
        /// Undoes the constructor's command registration and ConnectEvent subscription, and also
        /// drops the LocalizedEvent handler.
        /// </summary>
        private void UnSubscribeEvent()
        {
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
        }
        /// <summary>
        /// Set together with _isOnConnected on a new connection, and cleared on a disconnect or
        /// after the first servo-on.
        /// </summary>
        private bool _canSOffBeforeSOn;
        /// <summary>
        /// Returns false, after a notice, only when the servo is off and the drive or current axis
        /// cannot be switched on; switching off is always allowed.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (!_servo.SupportMultiAxies)
            {
                if (!Model.IsServoOn && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(
                        new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });

                    return false;
                }
            }
            else
            {
                if (!Model.IsServoOn && !_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                {
                    _interactionRequest.Raise(
                        new Notification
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
