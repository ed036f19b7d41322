/*
 * Drives a servo drive's recorded "black box" capture. It reads the capture settings from drive
 * registers into Model, writes changed settings back, checks that the channel addresses stored on
 * the drive match the selected channels, waits for the record to be ready, and then reads it on a
 * pool thread, decoding the words into plot series while a UI-thread loop redraws the plot and
 * copies progress. Shared fields connect the two threads: _cts ends the refresh loop, _progress
 * and _updatingPlot carry state between the reader and the redraw, and _samplePeriodInMillisecond
 * sets the X spacing. Results can be saved as an image, a clipboard bitmap, a text table or XML,
 * and closing asks about unsaved points.
 */
using IXDELIA.PriraDex.Advance.DataModels.Enumerations;
using IXDELIA.PriraDex.Advance.DataModels.Models;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.Extensions;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Localization;
using Microsoft.Win32;
using NLog;
using OxyPlot.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EsConnectEventArgs = IXDELIA.PriraDex.Models.Connection.ConnectEventArgs;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public class BlackBoxViewModel : BlackBoxViewModelBase, INavigationAware
    {
        /// <summary>
        /// Re-entry guard used only by BlackBoxParaSetAsync. It is raised before the first await
        /// there and lowered in that method's finally block, so a second click during the register
        /// writes returns at once.
        /// </summary>
        private bool _buttonClicked;
        /// <summary>
        /// Read fraction written by UpdateProgress on the reader's pool thread and copied into
        /// Model.ProgressValue by RefreshPlot on the UI thread. It is reset to 0 at the start of
        /// each read. While reading it stays below 1, because the loop index never reaches the end
        /// address.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Estimated seconds remaining, written by UpdateProgress only after more than one second
        /// of reading has passed.
        /// </summary>
        private int _leftTime;
        private string _prepSample;
        private string _sampleTip;
        /// <summary>
        /// Raised by RefreshPlot on the UI thread for the duration of InvalidatePlot. The reader
        /// checks it before dequeuing, so new points are not appended while a redraw is in
        /// progress.
        /// </summary>
        private bool _updatingPlot;
        /// <summary>
        /// Milliseconds between two plotted samples. ReadBlackBoxDataAsync sets it before the read
        /// starts, and every decoded point multiplies its index by it to get its X value.
        /// </summary>
        private double _samplePeriodInMillisecond;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region Command
        public ICommand ReadBlackBoxDataCommand { get; }
        public ICommand BlackBoxParaSetCommand { get; }
        public ICommand BlackBoxOffCommand { get; }
        public ICommand BlackBoxOnOffCommand { get; }
        public ICommand SaveImageToClipboardCommand { get; }

        public ICommand SaveImageCommand { get; }

        public ICommand CenterCommand { get; }

        public ICommand SaveDataCommand { get; }

        public ICommand OpenDataCommand { get; }

        public ICommand ClearBlackBoxScopeCommand { get; }
        public ICommand ClearBlackBoxDataCommand { get; }
        #endregion 

        #region AlarmNo

        /// <summary>
        /// "None" is the text shown when there is no alarm. ReadBlackBoxAlarmNoAsync maps a zero
        /// register to it, and both clearing the drive data and applying new settings set it back
        /// to this value.
        /// </summary>
        private string _alarmNo = "None";
        public string AlarmNo
        {
            get => _alarmNo;
            set
            {
                _alarmNo = value;
                // The change notification uses a literal property name, so the string must be
                // updated if the property is renamed.
                OnPropertyChanged("AlarmNo");
            }
        }
        #endregion

        /// <summary>
        /// Builds the model around the base class's _servo, wires the commands and subscribes to
        /// connect events. Settings are read from the drive during construction only when the
        /// current drive qualifies. Otherwise they are left until later calls.
        /// </summary>
        public BlackBoxViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {

            TitleKey = "Advance_BlackBox";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.crsh_27;
            // The provider's current servo, compared below with the _servo held by the base class.
            // Settings are loaded only when the two are equal and non-null.
            IServo s = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();

            // The model receives _servo, not s, so the plot and its helper reads refer to the
            // drive the base class holds.
            Model = new BlackBoxOscilloscopeModel(_servo);

            // OnConnected is called for every ConnectEvent. Events about other drives are ignored
            // there by the Equals check.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);

            // ObservesProperty makes the command re-query its CanExecute whenever Model.IsBusy
            // changes, so reading is disabled from the moment a read sets IsBusy until it clears
            // it again.
            ReadBlackBoxDataCommand = new DelegateCommand(ReadBlackBoxDataAsync, () => !Model.IsBusy)
                .ObservesProperty(() => Model.IsBusy);
            // Applies the edited capture settings to the drive after a confirmation.
            // BlackBoxParaSetAsync guards against repeated clicks itself, so this command has no
            // CanExecute.
            BlackBoxParaSetCommand = new DelegateCommand(BlackBoxParaSetAsync);
            BlackBoxOnOffCommand = new DelegateCommand(BlackBoxOnOffAsync);

            SaveImageCommand = new DelegateCommand(SaveImageCommand_OnExecute);


            // Clearing the scope only erases the plotted points. Clearing the data below also
            // clears the drive's record and resets AlarmNo.
            ClearBlackBoxScopeCommand = new DelegateCommand(BlackBoxClearScopeAsync);
            ClearBlackBoxDataCommand = new DelegateCommand(BlackBoxClearDataAsync);

            SaveImageToClipboardCommand = new RelayCommand(SaveImageToClipboardCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
            SaveDataCommand = new RelayCommand(SaveDataCommand_OnExecute);

            OpenDataCommand = new RelayCommand(OpenDataCommand_OnExecute);

            // Settings are loaded on construction only for a connected current servo whose number
            // contains "10_2_1". The same conditions drive Enabled at 187.
            if ((_servo.Status != ServoStatus.UnableToConnect && _servo.Status != ServoStatus.NoConnection && _servo.Status != ServoStatus.Init) && Equals(_servo, s) && s != null)
            {
                if (_servo.ServoNumber.ToString().Contains("10_2_1"))
                {
                    // OnLoaded runs first so the model's property display and the channel list
                    // exist before OnEnterBlackBox fills in the register values. OnEnterBlackBox
                    // is async void, so the constructor returns before its register reads
                    // complete.
                    OnLoaded();
                    OnEnterBlackBox();
                }
            }
        }

        private void OpenDataCommand_OnExecute()
        {
            OpenData();
        }

        private void OpenData()
        {
            // The saved-lines viewer is reached through this filter. The XML files written by
            // SaveData can be picked under the same filter when they were saved with the .esvos
            // extension.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Oscilloscope Data Files|*.esvos|All Files|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                // Files that are not saved line data are rejected before the viewer is opened.
                if (!dialog.FileName.JudgeIfAvaliableSavedLinesData())
                {
                    // 当打开的文件不是点线坐标文件时，进行提示。
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                    });
                    return;
                }
                // The chosen path is passed to the viewer under the "SavedCurveFilePath" key, and
                // the panel type decides which view the region shows.
                var naviParam = new NavigationParameter()
                {
                    TargetType = typeof(SavedLinesViewerPanel),
                    Parameters = new NavigationParameters() { { "SavedCurveFilePath", dialog.FileName } },
                };
                Navigate(naviParam);
            }
        }

        private void Navigate(NavigationParameter naviParam)
        {
            // The region comes from the parameter's default, and the view is picked by the target
            // type's class name.
            string region = naviParam.RegionName;
            // The region manager is resolved from the container on every call instead of being
            // kept in a field.
            IRegionManager regionManager = _containerProvider.Resolve<IRegionManager>();
            string viewName;
            viewName = naviParam.TargetType.Name;
            regionManager.RequestNavigate(region, viewName, naviParam.Parameters);
        }

        /// <summary>
        /// Only Enabled is recomputed when the drive reconnects. The capture settings shown in
        /// Model are not re-read here.
        /// </summary>
        private void OnConnected(EsConnectEventArgs args)
        {
            // The drive is matched by Equals and then the new instance is stored, because the
            // status may have changed after reconnecting.
            if (Equals(args.ConnectedServo, _servo))
            {
                _servo = args.ConnectedServo;
                // 重新链接之后 伺服状态可能发生变化 所以 需要 重新修改使能状态
                SetBlackBoxNoneSonEnabled(args);
            }
        }
        /// <summary>
        /// 检查伺服状态, 刷新使能状态
        /// </summary>
        /// <param name="args"></param>
        protected void SetBlackBoxNoneSonEnabled(EsConnectEventArgs args)
        {

            // The current servo is fetched on every call. Enabled is true only when the status is
            // none of the three excluded values, the connected drive equals the current one, the
            // current one is non-null and the servo number text contains "10_2_1". For example, a
            // matching drive whose status is Init gives false.
            IServo currentServo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            Enabled = args.ConnectedServo.Status != ServoStatus.UnableToConnect &&
                      args.ConnectedServo.Status != ServoStatus.NoConnection && args.ConnectedServo.Status != ServoStatus.Init &&
                      Equals(args.ConnectedServo, currentServo) &&
                      currentServo != null&& args.ConnectedServo.ServoNumber.ToString().Contains("10_2_1");
        }

        /// <summary>
        /// Loads the drive's capture settings into Model in a fixed order of four register reads,
        /// each awaited before the next. The mode and the way are stored as enum member names,
        /// which SetTriggerModeAsync and SetTriggerWayAsync later turn back into integers with
        /// Enum.Parse.
        /// </summary>
        public async void OnEnterBlackBox()
        {
            // SamplePeriod is kept in raw drive units. SetBlackBoxSamplingPeriodAsync writes it
            // back to the same register unchanged.
            Model.SamplePeriod = await _servo.ReadAsync(8465);//数据采样周期 address:8465
            // The drive value is divided by 5 using integer division, so 502 shows as 100.
            Model.PreTriggerPP = (await _servo.ReadAsync(8466))/5;//预触发点数 address:8466
            // The mode read here is the value BlackBoxParaSetAsync reads again to decide whether
            // the mode register must be rewritten.
            Model.BlackBoxTriggerMode=Enum.ToObject(typeof(BlackBoxTriggerMode), await _servo.ReadAsync(8468)).ToString();//触发模式 address:8468
            int blackBoxTriggerWAy= await _servo.ReadAsync(8225);
            // The trigger way comes from the same register that SetTriggerWayAsync writes and
            // BlackBoxParaSetAsync reads back.
            Model.BlackBoxTriggerWay = Enum.ToObject(typeof(BlackBoxTriggerWay), blackBoxTriggerWAy).ToString();
            // Any plotted data is erased after the settings are reloaded, so it does not appear
            // against parameters that no longer match.
            OnEnterChannellistCheck();
            if (Model.HasDataPoint)
            {
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }
        }

        /// <summary>
        /// Overrides the base sampling setup with a fixed order: trigger mode, trigger way, current
        /// ratios for serial drives, channel 0 data type, threshold and finally the period. A
        /// failure in an earlier step stops the later ones. The period goes through the configured
        /// oscilloscope command address, not the black box period register.
        /// </summary>
        public override async Task SetSampleParametersAsync()
        {
            try 
            {
                // The mode is written before the way. Both run inside the try so that an
                // IOException from either one is reported under the trigger mode message.
                await SetTriggerModeAsync();
                await SetTriggerWayAsync();
            }
            catch (Exception ex)
            {
               
                // I/O failures are reported as NotSupportedException naming the trigger mode.
                // Other exceptions are rethrown unchanged.
                if (ex is IOException)
                {
                    throw new NotSupportedException($"Failed to set trigger mode: {Model.BlackBoxTriggerMode}.");
                }
                throw;
            }
            // Current ratios are read only for serial drives. SaveData reads
            // _currentIntensityPercentageRatios only on that same condition.
            if (_servo is SerialServo)
            {
                await GetCurrentIntensityPercentageRatioAsync();
            }
            await SetChannel0SampleObjectDataType();
            await SetTriggerThresdholdAsync();
            await SetSamplingPeriodAsync();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the async lambda on the UI thread and returns the lambda's Task
        /// once the lambda first awaits. Awaiting that Task is what makes the caller wait for the
        /// whole loop, so ReadBlackBoxDataAsync continues only after cancellation.
        /// </summary>
        private async Task RefreshPlot(CancellationTokenSource token)
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                // This loop runs on the UI thread and yields every 100 ms. It ends only when the
                // token is cancelled.
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        // The X axis is reset before leaving the loop, and then the progress bar
                        // is forced to full after the loop.
                        Model.ResetXAxis();
                        break;
                    }
                    // The plot is redrawn only when progress moves by more than 1e-6.
                    // _updatingPlot is raised around the redraw so the reader leaves the queue
                    // alone.
                    if (Math.Abs(_progress - Model.ProgressValue) > Math.Pow(10, -6))
                    {
                        // Progress is copied only when it changes. This also skips the redraw when
                        // no new chunk was read during the last 100 ms.
                        Model.ProgressValue = _progress;
                        _updatingPlot = true;
                        Model.PlotModel.InvalidatePlot(true);
                        _updatingPlot = false;
                    }
                    // The delay yields the UI thread between checks, so the loop costs at most
                    // about ten redraws per second and the UI stays responsive.
                    await Task.Delay(100);
                }
                // When the loop is cancelled, the progress bar is forced to full.
                Model.ProgressValue = 1;
            });
        }

        /// <summary>
        /// Writes 1 to the drive's configured start/stop command address. Failures are logged and
        /// then rethrown to the caller.
        /// </summary>
        public override async Task SendStartCommandAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand, 1);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Failed to send start command.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes 0 to the same start/stop address that the start command sets to 1. Failures are
        /// only logged, so SampleStopAsync finishes even when the drive does not answer.
        /// </summary>
        public override async Task SendStopAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand, 0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send stop command.");
            }
        }
        /// <summary>
        /// 图形数据清除
        /// </summary>
        private async void BlackBoxClearScopeAsync()
        {
            if (Model.HasDataPoint)
            {
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }
        }
        /// <summary>
        /// Asks for confirmation and then clears both the plot and the drive's record. Confirmed is
        /// read right after Raise, so this depends on Raise returning only after the user has
        /// answered.
        /// </summary>
        private async void BlackBoxClearDataAsync()
        {
            var confirmation = new Confirmation
            {
                Title = _localizationManager.GetString(TitleKey),
                Content = _localizationManager.GetString("AreYouSureToClearBlackBoxData")
            };

            _interactionRequest.Raise(confirmation);

            if (confirmation.Confirmed)
            {
                try
                {
                    // BlackBoxClearIsBusy stays true for the whole clear, including the polling
                    // loop, and the finally block lowers it on success and on failure alike.
                    BlackBoxClearIsBusy = true;
                    if (Model.HasDataPoint)
                    {
                        Model.Erase();
                        ShowAlarmPositionEnable = false;
                    }
                    // The plot is erased first and the drive is cleared after it. The delays here
                    // and at 319 space the register traffic around the clear.
                    await Task.Delay(200);
                    // Writing 1 asks the drive to clear its data area. The register polled next is
                    // the same one ReadBlackBoxAlarmNoAsync reads as the alarm number, so it
                    // reaching 0 matches the "None" set afterwards.
                    await _servo.WriteAsync(8227, 1);//清数据区
                    int curCount = await _servo.ReadAsync(8706);
                    // This loop exits only when the register reads 0. Because 65535 is not 0, that
                    // value keeps it polling too.
                    while(curCount == ushort.MaxValue||curCount!=0)
                    {
                        curCount = await _servo.ReadAsync(8706);
                    }
                    // A pause after the drive reports the clear, before the alarm text is reset.
                    await Task.Delay(300);
                    AlarmNo = "None";
                    // On an exception, AlarmNo keeps its old value.
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to clear BlackBox Data.");
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToResetParameters")
                    });
                }
                finally
                {
                    BlackBoxClearIsBusy = false;
                }
            }
        }

        private async void BlackBoxOnOffAsync()
        {
        }

        /// <summary>
        /// Writes Model.SamplePeriod to the configured oscilloscope period command, not to the
        /// black box period register that SetBlackBoxSamplingPeriodAsync uses. Errors are logged
        /// with the value and then rethrown.
        /// </summary>
        public override async Task SetSamplingPeriodAsync()
        {
            try
            {
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand, Model.SamplePeriod);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Failed to set sample period to {0}.", Model.SamplePeriod);
                throw ex;
            }
        }

        /// <summary>
        /// Writes the raw period back to the register OnEnterBlackBox reads it from.
        /// BlackBoxParaSetAsync calls it first among its writes.
        /// </summary>
        protected async Task SetBlackBoxSamplingPeriodAsync()
        {
            try
            {
                await _servo.WriteAsync(8465, Model.SamplePeriod);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set sample period to {0}.", Model.SamplePeriod);
                throw ex;
            }
        }
        /// <summary>
        /// 触发方式
        /// </summary>
        /// <returns></returns>
        protected async Task SetTriggerWayAsync()
        {
            try
            {
                // The name is parsed once for the log line and again for the value that is
                // written.
                _logger.Info($"触发方式:{Model.BlackBoxTriggerWay}____{(int)Enum.Parse(typeof(BlackBoxTriggerWay), Model.BlackBoxTriggerWay)}");
                int triggerWay = (int)Enum.Parse(typeof(BlackBoxTriggerWay), Model.BlackBoxTriggerWay);             
                await _servo.WriteAsync(8225, triggerWay);//黑匣子触发方式
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set trigger mode to {0}.", Model.BlackBoxTriggerWay);
                throw ex;
            }
        }

        /// <summary>
        /// 触发模式
        /// </summary>
        /// <returns></returns>
        protected async Task SetTriggerModeAsync()
        {
            try
            {
                _logger.Info($"触发方式:{Model.BlackBoxTriggerMode}____{(int)Enum.Parse(typeof(BlackBoxTriggerMode), Model.BlackBoxTriggerMode)}");
                int intTriggerMode = (int)Enum.Parse(typeof(BlackBoxTriggerMode), Model.BlackBoxTriggerMode);

                await _servo.WriteAsync(8468, intTriggerMode);//黑匣子触发模式
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set trigger mode to {0}.", Model.BlackBoxTriggerMode);
                throw ex;
            }
        }


        /// <summary>
        /// Writes the pre-trigger count times 5, the reverse of the integer division in
        /// OnEnterBlackBox. For example, 100 is written as 500. A drive value of 502 is shown as
        /// 100 and then goes back to the drive as 500, so the remainder is lost on a round trip.
        /// </summary>
        protected async Task SetBlackBoxPreTriggerPP()
        {
            try
            {
                await _servo.WriteAsync(8466, Model.PreTriggerPP * 5);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set PretriggerPP to {0}.", Model.PreTriggerPP);
                throw ex;
            }
        }
   
        /// <summary>
        /// Writes the selected channel addresses to consecutive registers: entry k goes to 8449 +
        /// k. At most 16 entries are written, and any further entries are ignored. An empty list
        /// writes nothing, and a failure stops the remaining writes while the ones before it stay
        /// applied.
        /// </summary>
        protected async Task WriteBlackBoxSampleParametersAsync()
        {
            // The addresses come from the model's current channel selection. BlackBoxParaCheck
            // later compares what the drive reports with the same channels' selected addresses.
            IReadOnlyList<int> addresses = Model.SampleParametersAddresses;
            try
            {
                if (addresses.Count > 0)
                {
                    await _servo.WriteAsync(8449, addresses[0]);
                }
                if (addresses.Count > 1)
                {
                    await _servo.WriteAsync(8450, addresses[1]);
                }
                if (addresses.Count > 2)
                {
                    await _servo.WriteAsync(8451, addresses[2]);
                }
                if (addresses.Count > 3)
                {
                    await _servo.WriteAsync(8452, addresses[3]);
                }
                if (addresses.Count > 4)
                {
                    await _servo.WriteAsync(8453, addresses[4]);
                }
                if (addresses.Count > 5)
                {
                    await _servo.WriteAsync(8454, addresses[5]);
                }
                if (addresses.Count > 6)
                {
                    await _servo.WriteAsync(8455, addresses[6]);
                }
                if (addresses.Count > 7)
                {
                    await _servo.WriteAsync(8456, addresses[7]);
                }
                if (addresses.Count > 8)
                {
                    await _servo.WriteAsync(8457, addresses[8]);
                }
                if (addresses.Count > 9)
                {
                    await _servo.WriteAsync(8458, addresses[9]);
                }
                if (addresses.Count > 10)
                {
                    await _servo.WriteAsync(8459, addresses[10]);
                }
                if (addresses.Count > 11)
                {
                    await _servo.WriteAsync(8460, addresses[11]);
                }
                if (addresses.Count > 12)
                {
                    await _servo.WriteAsync(8461, addresses[12]);
                }
                if (addresses.Count > 13)
                {
                    await _servo.WriteAsync(8462, addresses[13]);
                }
                if (addresses.Count > 14)
                {
                    await _servo.WriteAsync(8463, addresses[14]);
                }
                if (addresses.Count > 15)
                {
                    await _servo.WriteAsync(8464, addresses[15]);
                }            
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set sample parameters.");
                throw ex;
            }
        }
        /// <summary>
        /// Applies edited capture settings to the drive after the user confirms. Nothing happens
        /// when the static BlackBoxParaSet flag is false, and no prompt is shown in that case.
        /// </summary>
        private async void BlackBoxParaSetAsync()
        {
            // This guard blocks a second click while the awaits below are still running. It is
            // reset in the finally block on every path that reaches it.
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            try
            {
            var confirmation = new Confirmation
            {
                Title = _localizationManager.GetString(TitleKey),
                Content = _localizationManager.GetString("AreYouSureToSetBlackBoxData")
            };
            // BlackBoxParaSet is static on the base class, so its value is shared by every
            // instance of the view model.
            if(BlackBoxViewModelBase.BlackBoxParaSet)
            {
                _interactionRequest.Raise(confirmation);
                if (confirmation.Confirmed)
                {
                    // The alarm text and the plotted points are cleared before any register is
                    // written, so the old record's results are gone even if a write then fails.
                    AlarmNo = "None";//伺服系统参数重置后 先将之前的伺服报警清除;
                    if (Model.HasDataPoint)
                    {
                        Model.Erase();
                        ShowAlarmPositionEnable = false;
                    }
                    // The current drive mode is read so that 8468 is written only when the user
                    // changed it. The trigger way at 527 is always written.
                    int oldblackBoxTriggerMode = await _servo.ReadAsync(8468);
                    // The mode is compared as a member name on both sides, in the same form that
                    // OnEnterBlackBox stores in Model.
                    string oldBlackBoxTriggerModet = Enum.ToObject(typeof(BlackBoxTriggerMode), oldblackBoxTriggerMode).ToString();
                    int oldblackBoxTriggerWayValue = await _servo.ReadAsync(8225);
                    string oldblackBoxTriggerWay = Enum.ToObject(typeof(BlackBoxTriggerWay), oldblackBoxTriggerWayValue).ToString();
                    // The period and pre-trigger count are written before the channel addresses
                    // and the trigger way. The 400 ms delay afterwards gives the drive time before
                    // the next command.
                    await SetBlackBoxSamplingPeriodAsync();
                    await SetBlackBoxPreTriggerPP();
                    // The names are compared as strings. A case difference or a numeric name would
                    // count as a change and cause a write.
                    if(oldBlackBoxTriggerModet != Model.BlackBoxTriggerMode)
                    {
                        await SetTriggerModeAsync();
                    }
                    // The channel addresses are written after the period, the pre-trigger count
                    // and the mode, and before the trigger way.
                    await WriteBlackBoxSampleParametersAsync();
                    await SetTriggerWayAsync();
                    await Task.Delay(400);
                }
                else
                {
                    // Declining clears the static flag, so the settings are not applied until it
                    // is set again.
                    BlackBoxParaSet = false;
                }
            }
            }
            catch (Exception ex)
            {
                // Failures are only logged and no notice is shown. Any writes that finished before
                // the failure stay on the drive.
                _logger.Error(ex, "Failed to set BlackBox parameters.");
            }
            finally
            {
                _buttonClicked =false;
            }
        }
        /// <summary>
        /// 读取黑匣子错误码
        /// </summary>
        /// <returns></returns>
        private async Task ReadBlackBoxAlarmNoAsync()
        {
            if (_servo.Status != ServoStatus.NoConnection)
            {
                int tmepValue = await _servo.ReadAsync(8706);
                // 65535 is treated as not ready and retried with no limit.
                while (tmepValue == ushort.MaxValue)
                {
                    tmepValue = await _servo.ReadAsync(8706);
                }
                // For example, 26 becomes "A.1A" and 5 becomes "A.05". Zero becomes "A.00" and is
                // shown as "None".
                string tempAlarmNo = "A." + GetHexString(tmepValue);//报警号
                if (tempAlarmNo == "A.00")
                {
                    tempAlarmNo = "None";
                }
                AlarmNo = tempAlarmNo;
            }
        }

        /// <summary>
        /// Converts an integer to a hexadecimal string.
        /// </summary>
        /// <param name="val">The integer to convert.</param>
        /// <returns>The hexadecimal string representation of the integer.</returns>
        private string GetHexString(int val)
        {
            // This is uppercase hex padded to at least two digits: 10 gives "0A" and 300 gives
            // "12C".
            return Convert.ToString(val, 16).ToUpper().PadLeft(2, '0');
        }

        /// <summary>
        /// 校验黑匣子配置数据
        /// </summary>
        /// <returns></returns>
        public async Task<bool> BlackBoxParaCheck()
        {
            // The selection is matched against the entries of BlackBoxAreaSelect. Any other text
            // writes nothing to 8226.
            if(BlackBoxAreaSelected == BlackBoxAreaSelect[0])
            {
                await _servo.WriteAsync(8226, 1);
            }
            if (BlackBoxAreaSelected == BlackBoxAreaSelect[1])
            {
                await _servo.WriteAsync(8226, 2);
            }
            // The drive reports its stored channel addresses as one 16-word block, matching the 16
            // registers WriteBlackBoxSampleParametersAsync writes.
            List<int> driveChannelAddresses = (await _servo.ReadRangeAsync(8720, 16)).ToList();
            // A first word of 65535 is treated as not ready, and the whole block of 16 is read
            // again with no retry limit.
            while(driveChannelAddresses[0] == ushort.MaxValue)
            {
                driveChannelAddresses = (await _servo.ReadRangeAsync(8720, 16)).ToList();
            }
            List<int> driveAddresses = new List<int> { };
            List<int> selectedAddresses = new List<int> { };
            // Only Browsable channels are compared, and they are paired by position with the first
            // drive addresses. The check assumes the collection holds no more than 16 channels.
            for (int i = 0; i < Model.BlackBoxChannelCollection.Count; i++)
            {
                // Only browsable channels take part. Hidden channels are skipped in this check and
                // are not decoded during the read.
                if (Model.BlackBoxChannelCollection[i].Browsable)
                {
                    driveAddresses.Add(driveChannelAddresses[i]);
                    selectedAddresses.Add(Model.BlackBoxChannelCollection[i].Parameters.SelectedItem.Address);
                }
            }
            if (driveAddresses.Count != selectedAddresses.Count)
            {
                return false;
            }
            // The branches by count below all amount to "every compared position matches". A count
            // of 0 or more than 16 returns false.
            if (driveAddresses.Count == 16)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    && driveAddresses[5] == selectedAddresses[5]
                    && driveAddresses[6] == selectedAddresses[6]
                    && driveAddresses[7] == selectedAddresses[7]
                    && driveAddresses[8] == selectedAddresses[8]
                    && driveAddresses[9] == selectedAddresses[9]
                    && driveAddresses[10] == selectedAddresses[10]
                    && driveAddresses[11] == selectedAddresses[11]
                    && driveAddresses[12] == selectedAddresses[12]
                    && driveAddresses[13] == selectedAddresses[13]
                    && driveAddresses[14] == selectedAddresses[14]
                    && driveAddresses[15] == selectedAddresses[15]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 15)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    && driveAddresses[5] == selectedAddresses[5]
                    && driveAddresses[6] == selectedAddresses[6]
                    && driveAddresses[7] == selectedAddresses[7]
                    && driveAddresses[8] == selectedAddresses[8]
                    && driveAddresses[9] == selectedAddresses[9]
                    && driveAddresses[10] == selectedAddresses[10]
                    && driveAddresses[11] == selectedAddresses[11]
                    && driveAddresses[12] == selectedAddresses[12]
                    && driveAddresses[13] == selectedAddresses[13]
                    && driveAddresses[14] == selectedAddresses[14]                  
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 14)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    && driveAddresses[5] == selectedAddresses[5]
                    && driveAddresses[6] == selectedAddresses[6]
                    && driveAddresses[7] == selectedAddresses[7]
                    && driveAddresses[8] == selectedAddresses[8]
                    && driveAddresses[9] == selectedAddresses[9]
                    && driveAddresses[10] == selectedAddresses[10]
                    && driveAddresses[11] == selectedAddresses[11]
                    && driveAddresses[12] == selectedAddresses[12]
                    && driveAddresses[13] == selectedAddresses[13]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 13)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    && driveAddresses[5] == selectedAddresses[5]
                    && driveAddresses[6] == selectedAddresses[6]
                    && driveAddresses[7] == selectedAddresses[7]
                    && driveAddresses[8] == selectedAddresses[8]
                    && driveAddresses[9] == selectedAddresses[9]
                    && driveAddresses[10] == selectedAddresses[10]
                    && driveAddresses[11] == selectedAddresses[11]
                    && driveAddresses[12] == selectedAddresses[12]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 12)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    && driveAddresses[5] == selectedAddresses[5]
                    && driveAddresses[6] == selectedAddresses[6]
                    && driveAddresses[7] == selectedAddresses[7]
                    && driveAddresses[8] == selectedAddresses[8]
                    && driveAddresses[9] == selectedAddresses[9]
                    && driveAddresses[10] == selectedAddresses[10]
                    && driveAddresses[11] == selectedAddresses[11]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 11)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   && driveAddresses[6] == selectedAddresses[6]
                   && driveAddresses[7] == selectedAddresses[7]
                   && driveAddresses[8] == selectedAddresses[8]
                   && driveAddresses[9] == selectedAddresses[9]
                   && driveAddresses[10] == selectedAddresses[10]
                   )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 10)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   && driveAddresses[6] == selectedAddresses[6]
                   && driveAddresses[7] == selectedAddresses[7]
                   && driveAddresses[8] == selectedAddresses[8]
                   && driveAddresses[9] == selectedAddresses[9]
                   )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 9)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   && driveAddresses[6] == selectedAddresses[6]
                   && driveAddresses[7] == selectedAddresses[7]
                   && driveAddresses[8] == selectedAddresses[8]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 8)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   && driveAddresses[6] == selectedAddresses[6]
                   && driveAddresses[7] == selectedAddresses[7]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 7)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   && driveAddresses[6] == selectedAddresses[6]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 6)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   && driveAddresses[1] == selectedAddresses[1]
                   && driveAddresses[2] == selectedAddresses[2]
                   && driveAddresses[3] == selectedAddresses[3]
                   && driveAddresses[4] == selectedAddresses[4]
                   && driveAddresses[5] == selectedAddresses[5]
                   )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 5)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    && driveAddresses[4] == selectedAddresses[4]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 4)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    && driveAddresses[3] == selectedAddresses[3]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 3)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    && driveAddresses[2] == selectedAddresses[2]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 2)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                    && driveAddresses[1] == selectedAddresses[1]
                    )
                {
                    return true;
                }
                return false;
            }
            else if (driveAddresses.Count == 1)
            {
                if (driveAddresses[0] == selectedAddresses[0]
                   )
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Reached when no channel is browsable, so a read with nothing selected stops at
                // the check with the notice.
                return false;
            }
        }
        /// <summary>
        /// 读伺服黑匣子数据
        /// </summary>
        private async void ReadBlackBoxDataAsync()
        {
            //清除电机当前波形，用当前黑匣子参数读新数据替代
            if(Model.HasDataPoint)
            {
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }      
            // _showYAxis is static, so clearing it affects every BlackBoxChannel instance, not
            // just this model's channels.
            BlackBoxChannel._showYAxis = false;
            // Setting IsBusy disables the read command through its observed CanExecute. It also
            // makes SampleStopAsync act instead of returning early.
            Model.IsBusy = true;
            // This waits half of (62.5 × SamplePeriod, rounded, plus 20000) ms. For example, a
            // SamplePeriod of 4 gives (250 + 20000) / 2 = 10125 ms.
            await Task.Delay((int)(Math.Round(62.5 * Model.SamplePeriod) + 20000) / 2);
            // The area is written here and again inside BlackBoxParaCheck, so the drive has the
            // selection both before the period read and before the address readback.
            if (BlackBoxAreaSelected == BlackBoxAreaSelect[0])
            {
                await _servo.WriteAsync(8226, 1);
            }
            if (BlackBoxAreaSelected == BlackBoxAreaSelect[1])
            {
                await _servo.WriteAsync(8226, 2);
            }
            // The actual period is read from the drive, not taken from Model.SamplePeriod, so the
            // X spacing follows what the drive really used.
            int samplePeriod = await _servo.ReadAsync(8705);//实际采样周期
            double intTime = await Model.GetSampleInterruptTimeAsync();
            // This converts the raw period into milliseconds between points. For example, a raw 8
            // with an interrupt time of 62.5 gives 8 / 1000 × 62.5 = 0.5.
            _samplePeriodInMillisecond = samplePeriod / 1000.0 * intTime;
            
            // The channel list is brought up to date before BlackBoxParaCheck compares its
            // browsable entries with the drive.
            ChannellistCheck();
            // If the channel addresses stored on the drive differ from the ones selected here,
            // reading stops before any data is fetched and busy is cleared.
            if (!await BlackBoxParaCheck())
            {
                Model.IsBusy = false;                
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("BlackBoxParaCheck")
                });
                return;
            }
            // Busy is set again and old points are erased, because the earlier awaits let other
            // actions run in between.
            Model.IsBusy = true;
            if (Model.HasDataPoint)
            {
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }
            
            // A one-second pause before polling the ready register.
            await Task.Delay(1000);
            // Each read gets a new source, so a cancellation left over from an earlier read or
            // stop cannot end this one.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            //等信号
            int blackBoxDataCompleted = await _servo.ReadAsync(8704);
            // This polls with no delay and no timeout until the register holds anything other than
            // 0 or 1.
            while (blackBoxDataCompleted == 0|| blackBoxDataCompleted == 1)
            {
                // Each poll is logged to the console along with the value that was read.
                System.Console.WriteLine(blackBoxDataCompleted.ToString() + "数据准备还没准备好！");
                blackBoxDataCompleted = await _servo.ReadAsync(8704);
            }
            System.Console.WriteLine(blackBoxDataCompleted.ToString() + "数据已经准备好了！");
            // The alarm number is read once the record is ready and before any data words are
            // fetched.
            await ReadBlackBoxAlarmNoAsync();
            await Task.Delay(400);
            // This is not awaited. The read runs beside the refresh loop on the next line, and
            // that loop returns only after the read cancels _cts.
            ReadBlackBoxDataPlantAsync(_cts);
            await RefreshPlot(_cts);
            // Centering runs after RefreshPlot returns, that is, after the read has been cancelled
            // and the progress bar forced to full. Clearing IsBusy then re-enables the read
            // command.
            Model.Center();
            Model.IsBusy = false;
            return;
        }
        /// <summary>
        /// Switches on AutoGenerateField for the trigger mode, threshold and period properties of
        /// the model type through reflection. This changes the attribute for the type, not just
        /// this model instance. The channel count is fixed at 16 before OnRender, matching the 16
        /// address registers written and read back elsewhere in this class.
        /// </summary>
        public override void OnLoaded()
        {
            Type oscilloscopeModelType = typeof(BlackBoxOscilloscopeModel);
            Models.Methods.SetPropertyAttribute<DisplayAttribute>(oscilloscopeModelType, "BlackBoxTriggerMode", "AutoGenerateField", true); //黑匣子触发模式
            Models.Methods.SetPropertyAttribute<DisplayAttribute>(oscilloscopeModelType, "TriggerThreshold", "AutoGenerateField", true);
            Models.Methods.SetPropertyAttribute<DisplayAttribute>(oscilloscopeModelType, "SamplePeriod", "AutoGenerateField", true);           
            _channelsCount = 16;
            OnRender();
            Model.SetSamplePeriodDescription();            
        }

        /// <summary>
        /// The method updates the progress of the data reading.
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="endAddress"></param>
        /// <param name="stopwatch"></param>
        /// <param name="i"></param>
        private void UpdateProgress(int startAddress, int endAddress, Stopwatch stopwatch, int i)
        {
            // The numerator is clamped to 1 so that the time-per-word division at 965 never
            // divides by zero.
            int a = i - startAddress;
            if (a <= 0)
            {
                a = 1;
            }
            // The words still to read from this index. It is used only for the time estimate.
            int b = endAddress - i;
            TimeSpan timeSpan = stopwatch.Elapsed;
            // For example, with start 8736, end 10736 and i 9736, progress is 1000 / 2000 = 0.5.
            _progress = (double)a / (endAddress - startAddress);

            // Remaining time is estimated only after one second has passed. For example, 1000
            // words done in 4 s with 1000 left gives 4 s.
            if (timeSpan > TimeSpan.FromSeconds(1))
            {
                // Remaining time is the remaining words times the average milliseconds per word so
                // far, truncated to whole seconds.
                int timeLeft = (int)TimeSpan.FromMilliseconds(b * (timeSpan.TotalMilliseconds / a)).TotalSeconds;
                _leftTime = timeLeft;
            }
        }

        /// <summary>
        /// 读取伺服黑匣子数据
        /// </summary>
        /// <param name="token">The cancellation token source.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task ReadBlackBoxDataPlantAsync(CancellationTokenSource token)
        {
            // Progress is reset before the pool task starts, so RefreshPlot does not see the
            // previous read's value.
            _progress = 0;

            await Task.Run(async () =>
            {
                try
                {
                    // The channel count sets both the record length and how many queued words make
                    // up one sample for decoding.
                    int channelCount = CalculateChannelCount();
                    // The capacity is an initial size. The queue still grows if more words are
                    // buffered while redraws delay decoding.
                    var queue=new Queue<int>(500 * channelCount);
                    int address = 8736;
                    // The record covers 500 samples for each channel word. For example, with
                    // channelCount 4, the end is 8736 + 2000 = 10736.
                    int endAddress = address + 500 * channelCount;

                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // A counter of reads. It is used only in the console output of the USB branch.
                    int timePoint = 0;
                    // The index advances at the bottom of the loop, by a step that depends on the
                    // kind of drive.
                    for (int i = address; i < endAddress; )
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        // This tells the drive which word of the record to expose next, as an
                        // offset from the base. The first pass writes 0.
                        await _servo.WriteAsync(8467, i - address);
                        Stopwatch sw = Stopwatch.StartNew();
                        int str = 13;
                        // Each read takes at most 13 words, and the last read takes only what is
                        // left. For example, with 2000 words left at 1990 done, it reads 10.
                        str = (endAddress - i >= str ? str : endAddress - i);
                        timePoint++;
                        IEnumerable<int> data;
                        if (_servo is USBServo)//原始协议
                        { 
                            // On USB devices the read window always starts at the same base
                            // register. The offset written at 996 selects which slice of the
                            // record appears there, so that write must come before this read.
                            data = await _servo.ReadRangeAsync(8736, (uint)str);
                            foreach (int d in data)
                            {
                                System.Console.WriteLine($"{timePoint}:{Convert.ToString(d, 10)}");
                            }
                        }
                        else
                        {                          
                            // Non-USB drives are read directly at the current word address. The
                            // offset is written before this branch for both kinds of drive.
                            data = await _servo.ReadRangeAsync((uint)i, (uint)str);
                        }
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        // When a read returns null, nothing is queued and progress is not updated,
                        // but the index still advances, so that chunk is skipped.
                        if (data != null)
                        {
                            List<int> data1 =data.ToList();
                            data1.ForEach(x => queue.Enqueue(x));

                            // Decoding starts only once a full sample, one word per channel count,
                            // is queued. A partial sample stays queued until the next read
                            // completes it.
                            if (queue.Count >= channelCount)// 缓冲区中必须存在足够数据
                            {
                                // While the UI thread is invalidating the plot, nothing is
                                // dequeued. The words stay buffered and are decoded on a later
                                // pass, so no data is dropped.
                                if (!_updatingPlot)// 正在更新绘图时，不提取进行数据更新绘图的任务出队列
                                {
                                    // Points are added under the plot model's SyncRoot, which
                                    // OxyPlot also locks while updating and rendering the model,
                                    // so the series are not changed mid-draw.
                                    lock (Model.PlotModel.SyncRoot)
                                    while (queue.Count >= channelCount)
                                    {
                                        foreach (BlackBoxChannel channel in Model.BlackBoxChannelCollection)
                                        {
                                            // Hidden or invalid channels take no words from the
                                            // queue, so the queued words must be laid out only for
                                            // the channels that pass this test.
                                            if (channel.Browsable && channel.IsValid)
                                            {
                                                double value = 0;

                                                // A data type that matches none of the cases
                                                // dequeues nothing and leaves value at 0, and that 0
                                                // is still plotted.
                                                switch (channel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum())
                                                {
                                                    #region 切换到 点表参数 后 参数类型
                                                    case SpecifyDataType.Int16:
                                                        {
                                                            // The cast to short sign-extends the word, so 65535
                                                            // becomes -1. UInt16 below keeps 65535.
                                                            value = (short)queue.Dequeue();
                                                            break;
                                                        }
                                                    case SpecifyDataType.UInt16:
                                                        {
                                                            // The word is kept as it arrived, so 65535 stays
                                                            // 65535.
                                                            value = queue.Dequeue();
                                                            break;
                                                        }
                                                    case SpecifyDataType.Int32:
                                                        {
                                                            // The drive sends the high word first. The second
                                                            // dequeued word is the low half and is passed first.
                                                            int valueHigh = queue.Dequeue();
                                                            value = Models.Methods.CombineTwo16Bits((ushort)queue.Dequeue(), (ushort)valueHigh);
                                                            break;
                                                        }
                                                    case SpecifyDataType.UInt32:
                                                        {
                                                            int valueHigh = queue.Dequeue();
                                                            // Same word order as Int32, with the result read as
                                                            // unsigned.
                                                            value = Models.Methods.CombineTwo16BitsToUInt32((ushort)queue.Dequeue(), (ushort)valueHigh);
                                                            break;
                                                        }
                                                    case SpecifyDataType.Int64:
                                                        {
                                                            // 64-bit values arrive highest word first, so the
                                                            // dequeue order here is the reverse of the argument
                                                            // order.
                                                            int value48 = queue.Dequeue();
                                                            int value32 = queue.Dequeue();
                                                            int valueHigh = queue.Dequeue();
                                                            value = Models.Methods.CombineFour16Bits((ushort)queue.Dequeue(), (ushort)valueHigh, (ushort)value32, (ushort)value48);
                                                            break;
                                                        }
                                                    case SpecifyDataType.UInt64:
                                                        {
                                                            int value48 = queue.Dequeue();
                                                            int value32 = queue.Dequeue();
                                                            int valueHigh = queue.Dequeue();
                                                            value = Models.Methods.CombineFour16BitsToUInt64((ushort)queue.Dequeue(), (ushort)valueHigh, (ushort)value32, (ushort)value48);
                                                            break;
                                                        }
                                                    case SpecifyDataType.Float:
                                                        {
                                                            int valueHigh = queue.Dequeue();
                                                            // A float also takes two words with the high word
                                                            // first, and its bits are combined into a 32-bit
                                                            // floating value.
                                                            value = Models.Methods.CombineTwo16BitsToFloat32((ushort)queue.Dequeue(), (ushort)valueHigh);
                                                            break;
                                                        }
                                                        #endregion
                                                }

                                                // Parameters flagged Ten are stored in tenths. For
                                                // example, a raw 123 is plotted as 12.3.
                                                if (channel.SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.Ten))
                                                {
                                                    value = value * 0.1;
                                                }

                                                // X is the sample index times the period in
                                                // milliseconds. With a 0.5 ms period, the 10th point
                                                // (index 9) sits at 4.5.
                                                channel.Series.Points.Add(new OxyPlot.DataPoint(channel.Series.Points.Count * _samplePeriodInMillisecond, value));

                                            }
                                        }
                                    }
                                }
                            }
                            // Progress is updated for each non-null read, whether or not any
                            // sample was decoded on this pass.
                            UpdateProgress(address, endAddress, stopwatch, i);
                        }
                        if(_servo is USBServo)
                        {
                            // USB drives advance by the number of words actually read, so the last
                            // short chunk ends exactly at the end address.
                            i = i + str;
                        }
                        else
                        {
                            // Other drives advance by the configured per-read count, whatever
                            // number of words this chunk actually read.
                            i = _servo.ServoConfig.OldServoCommands.Oscilloscope_PointsCountOneTime + i;
                        }
                                                
                    }
                    // Stopping cancels _cts, and that is the only thing that ends the RefreshPlot
                    // loop awaited at 929. It only does so while Model.IsBusy is still true.
                    SampleStopAsync();
                }
                catch (Exception)
                {
                    // The stop also runs on failure so that the refresh loop still exits. The
                    // notice is raised through the dispatcher because this runs on a pool thread.
                    SampleStopAsync();
                    // Application.Current may be null while the application shuts down. In that
                    // case no notice is shown.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSampleData") });
                    });
                }
            });
            // The alarm marker is enabled once reading ends, whether it ended normally, by
            // cancellation or by error.
            ShowAlarmPositionEnable = true;
        }
        /// <summary>
        /// Cancels the current read, stops the model and writes 0 to the start/stop address, in
        /// that order.
        /// </summary>
        public override async Task SampleStopAsync()
        {
            // Stop does nothing unless busy, so a stop sent when no read is running neither
            // cancels nor writes.
            if (!Model.IsBusy)
            {
                return;
            }

            // _cts is null until the first read creates it.
            _cts?.Cancel();

            // Model.Stop runs before the stop command is sent, so the model has stopped even if
            // the write to the drive fails.
            Model.Stop();
            await SendStopAsync();
        }

        /// <summary>
        /// The base class's stop path goes through the same busy check as SampleStopAsync.
        /// </summary>
        protected override async Task StopSample()
        {
            await SampleStopAsync();
        }
        #region Command callbacks
        /// <summary>
        /// An image is saved only when there are points and at least one channel is visible.
        /// Otherwise a notice is shown instead of the dialog.
        /// </summary>
        public void SaveImageCommand_OnExecute()
        {
            bool isHasVisiableChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !isHasVisiableChannel)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NoImageToBeSaved")
                });
                return;
            }

            // The default name is built from the localized label, the selected motor names and the
            // drive name.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Image Files|*.png|All Files|*.*",
                FileName = Models.Methods.GenerateDefaultDataFileName(_localizationManager.GetString("BlackBoxImage"), GetSelectedMotorNames(), _servo.Name)
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                (Model.PlotModel.PlotView as OxyPlot.Wpf.PlotBase)?.SaveBitmap(saveFileDialog.FileName);
                // The containing folder is opened after saving. This also happens when the view is
                // not a PlotBase and no bitmap was written.
                Models.Methods.OpenContainingFolder(saveFileDialog.FileName);
            }
        }

        private void SaveImageToClipboardCommand_OnExecute()
        {
            bool isHasVisiableChannel = CheckIfHasVisiableChannel();
            if (!Model.HasDataPoint || !isHasVisiableChannel)
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoImageToBeSaved") });
                return;
            }
            // The view is taken from the plot model at the moment of the click, so it reflects
            // whatever the plot currently shows.
            PlotBase plot = Model.PlotModel.PlotView as PlotBase;
            BitmapSource bitmapSource = plot?.ToBitmap();
            // ToBitmap can yield null when the view is not a PlotBase. In that case the clipboard
            // is left unchanged.
            if (bitmapSource != null)
            {
                Clipboard.SetImage(bitmapSource);
            }
        }

        /// <summary>
        /// Centers the plot on demand. The same call runs automatically at the end of each read.
        /// </summary>
        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }

        /// <summary>
        /// Saving is refused with a notice when there are no points. Unlike the image commands,
        /// channel visibility is not checked here.
        /// </summary>
        private void SaveDataCommand_OnExecute(object e)
        {
            if (!Model.HasDataPoint)
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoDataToBeSaved") });
                return;
            }
            SaveData();
        }
        #endregion

        #region IDestructible
        /// <summary>
        /// When the view is disabled, closing is allowed without any prompt or cleanup.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            // Closing is refused only when PreviewClose declines. Unsubscribing and unregistering happen only when
            // the view was enabled.
            if (Enabled)
            {
                if (!PreviewClose())
                {
                    return false;
                }
                // The localized-event handler and the stop command registered with the disconnect
                // composite command are released only on this path.
                _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
                _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopCommand);
                return true;
            }

            return true;
        }

        /// <summary>
        /// The plot is erased whichever answer is given. When the user confirms, SaveData is called
        /// before the erase.
        /// </summary>
        private void AskForSaveData()
        {
            Confirmation con = new Confirmation
            {
                Title = _localizationManager.GetString(TitleKey),
                Content = _localizationManager.GetString("AskForSavingDataBeforeClose")
            };

            _interactionRequest.Raise(con);
            if (con.Confirmed)
            {
                SaveData();
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }
            else
            {
                Model.Erase();
                ShowAlarmPositionEnable = false;
            }
        }

        /// <summary>
        /// Returns false only when the user declines to close during a read. Every other path ends
        /// with the Y-range monitoring turned off on every channel and returns true.
        /// </summary>
        protected bool PreviewClose()
        {
            // The save prompt appears only for unsaved points. Declining the close while reading
            // returns false and skips the cleanup below.
            if (Model.HasDataPoint && !_dataHasBeenSaved)
            {
                // 关闭窗口前，还有数据需要保存，而且数据还没有进行保存的情况
                if (Model.IsBusy)
                {
                    Confirmation con = new Confirmation
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CloseWindowWhenReadingData")
                    };

                    _interactionRequest.Raise(con);
                    if (con.Confirmed)
                    {
                        // The stop is started without awaiting it. The save prompt and Dispose
                        // follow at once, and their result decides the return value.
                        SampleStopAsync();
                        AskForSaveData();
                        Dispose();
                    }
                    return con.Confirmed;
                }
                AskForSaveData();
            }
            // A read still running after the prompt is stopped and disposed before closing.
            if (Model.IsBusy)
            {
                SampleStopAsync();
                Dispose();
            }
            // Y-range monitoring is switched off on every channel, whatever the answers to the
            // prompts above.
            Model.BlackBoxChannelCollection.ForEach(c => c.StartOrStopMonitorYRange(false));

            return true;
        }
        #endregion

        /// <summary>
        /// Builds a SavedLines record of the settings and every channel that has points, then asks
        /// for a path. A name ending in "txt" is written as a comma-separated table, and any other
        /// name is written as XML. _dataHasBeenSaved is set only after a write succeeds.
        /// </summary>
        protected async void SaveData()
        {
            string TriggerModeName = Models.Methods.GetAttribute<DisplayAttribute>(Models.Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "BlackBoxTriggerMode")).Name;
            string pretriggerPPName = Models.Methods.GetAttribute<DisplayAttribute>(Models.Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "PreTriggerPP")).Name;
            string samplePeroidName = Models.Methods.GetAttribute<DisplayAttribute>(Models.Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "SamplePeriod")).Name;
            string motorNames = GetSelectedMotorNames();
            // The record holds the drive name, the motor names, the trigger mode, the threshold,
            // the period and a hidden first current ratio, followed by the axes and series added
            // below.
            SavedLines data = new SavedLines()
            {
                ServoName = _servo.Name,
                MotorNames = motorNames,
                Type = SavedLinesType.Oscilloscope,
                Title = "OscilloscopeData",
                EsProperties = new System.Collections.Generic.List<EsProperty>
                {
                    new EsProperty
                    {
                        // The mode is stored as the enum type name, an underscore and the member
                        // name, both as its id and as its value.
                        Name = "BlackBoxTriggerMode",
                        ValueId =typeof(BlackBoxTriggerMode).Name+"_"+Model.BlackBoxTriggerMode,
                        Value = typeof(BlackBoxTriggerMode).Name+"_"+Model.BlackBoxTriggerMode
                    },
                    new EsProperty
                    {
                        Name = "TriggerThreshold",
                        ValueId = "TriggerThreshold",
                        Value = Model.TriggerThreshold
                    },
                    new EsProperty
                    {
                        Name="SamplePeriod",
                        ValueId="SamplePeriod",
                        Value=Model.SamplePeriod
                    },
                    new EsProperty
                    {
                        Value=_servo is SerialServo ? _currentIntensityPercentageRatios.First(): 1,
                        IsVisible=false
                    },
                },
            };

            // X轴始终保存，避免 X 轴数量为 0 导致轴信息丢失。
            data.EsLinearAxises.Add(new EsLinearAxis()
            {
                Key = Model.XAxis.Key,
                Angle = Model.XAxis.Angle,
                Title = "Time",
                Unit = "Millisecond",
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle,
            });

            // An axis and a series are written only for channels with points. The time axis above
            // is always written.
            foreach (BlackBoxChannel item in Model.BlackBoxChannelCollection)
            {
                // Each channel with points gets its own Y axis, titled with the selected
                // parameter's name.
                if (item.Series.Points.Count > 0)
                {
                    data.EsLinearAxises.Add(new EsLinearAxis()
                    {
                        Key = item.YAxis.Key,
                        Angle = item.YAxis.Angle,
                        Title = item.SelectedParameter.Name,
                        Unit = item.YAxis.Unit,
                        Position = item.YAxis.Position,
                        PositionTier = item.YAxis.PositionTier,
                        MajorGridlineStyle = item.YAxis.MajorGridlineStyle,
                    });
                }
                if (item.Series.Points.Count > 0)
                {
                    // The series stores its colour, its axis keys, its sample address, the current
                    // ratio for its axis index on serial drives, and a copy of its points.
                    EsLineSeries series = new EsLineSeries()
                    {
                        Color = System.Windows.Media.Color.FromArgb(item.Series.Color.A, item.Series.Color.R, item.Series.Color.G, item.Series.Color.B),
                        LineStyle = item.Series.LineStyle,
                        Title = item.SelectedParameter.Name,
                        XAxisKey = item.Series.XAxisKey,
                        YAxisKey = item.Series.YAxisKey,
                        AxislIndex = (uint)item.SelectedParameter.AxisIndex,
                        CurrentIntensityPercentageRatio = _servo is SerialServo ? _currentIntensityPercentageRatios[item.SelectedParameter.AxisIndex] : 1,
                        SampleParameterAddress = item.SpecifyAddress,
                        Points = item.Series.Points.Select(p => new Point { X = p.X, Y = p.Y }).ToArray(),
                        TrackerFormatString = item.Series.TrackerFormatString,
                    };
                    // For engineer authority, the parameter name in the series title is replaced
                    // by the hex address. The axis title above keeps the name.
                    if (_servo.CurrentAuthority == Authority.Engineer)
                    {
                        // Engineers see the raw address in hex as the series title. For example,
                        // 31 becomes "0x001F".
                        series.Title = "0x" + Convert.ToString(item.SelectedParameter.Address, 16).PadLeft(4, '0').ToUpper();
                    }
                    data.EsLineSeries.Add(series);
                }
            }
            // The text format is listed first in the filter, so it is the default choice in the
            // dialog.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Text File(*.txt)|*.txt|Oscilloscope Data File|*.esvos|All Files|*.*",
                FileName = Models.Methods.GenerateDefaultDataFileName(_localizationManager.GetString("BlackBoxData"), motorNames, _servo.Name),
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // The check is case-sensitive, so "data.TXT" takes the XML branch.
                if (saveFileDialog.FileName.EndsWith("txt"))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                        {
                            // Title
                            double intTime = await Model.GetSampleInterruptTimeAsync();

                            // The first row is the local save time and the second row is the
                            // sample time in microseconds.
                            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // The header gives the sample time as the interrupt time times
                            // SamplePeriod. For example, 62.5 × 4 = 250μs.
                            sw.WriteLine($"Sample time: {intTime * Model.SamplePeriod}μs");

                            // Axis name
                            sw.Write("\"No.\"");
                            // Column headers are written only for channels with points. They are
                            // numbered from one and use the localized display name.
                            foreach (BlackBoxChannel item in Model.BlackBoxChannelCollection)
                            {
                                if (item.Series.Points.Count > 0)
                                {
                                    sw.Write($",\"Channel{item.Index + 1}-{_localizationManager.GetString(item.DisplayName)}\"");
                                }
                            }
                            sw.WriteLine();

                            // data               
                            int maxPointsNum = 0;
                            // The longest series decides which rows get an index in the first
                            // column.
                            Model.BlackBoxChannelCollection.ForEach(c => { if (c.Series.Points.Count > maxPointsNum) { maxPointsNum = c.Series.Points.Count; } });

                            // This always writes 1000 rows. Rows at or past the longest channel
                            // are empty lines, and a channel that has run out leaves its column
                            // out of that row.
                            for (int i = 0; i < 1000; i++)
                            {
                                if (i < maxPointsNum)
                                {
                                    sw.Write(i);
                                }
                                foreach (BlackBoxChannel item in Model.BlackBoxChannelCollection)
                                {
                                    if (item.Series.Points.Count > 0 && i < item.Series.Points.Count)
                                    {
                                        // Each value is the point's Y only. X is not written,
                                        // since the sample time in the header and the row index
                                        // together determine it.
                                        sw.Write($",{item.Series.Points[i].Y}");
                                    }
                                }
                                sw.WriteLine();
                            }
                        }
                        // The saved flag is set only when writing completes, so a failed write
                        // still prompts again on close.
                        _dataHasBeenSaved = true;
                    }
                    catch
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToSaveFile") });
                    }
                }
                else
                {
                    // XML save failures are reported the same way as in the text branch.
                    try
                    {
                        // In the XML branch the containing folder is opened after a successful
                        // save, which the text branch does not do.
                        Models.Methods.SerializeObjectToXml(data, saveFileDialog.FileName);
                        _dataHasBeenSaved = true;
                        Models.Methods.OpenContainingFolder(saveFileDialog.FileName);
                    }
                    catch
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToSaveFile") });
                    }
                }
            }
        }

        #region INavigationAware
        /// <summary>
        /// Explicit interface implementation that hands the decision to the base class's
        /// IsNavigationTarget.
        /// </summary>
        bool INavigationAware.IsNavigationTarget(NavigationContext navigationContext)
        {
            return IsNavigationTarget(navigationContext);
        }
        #endregion
    }
}
