/*
 * Runs the mechanical-feature (frequency response) analysis of a servo axis and shows the result
 * as gain and phase plots. Pressing Start writes the test settings to the drive and starts
 * capture. A background loop then polls until the drive reports data ready, reads the samples in
 * blocks over the USB or serial path, and passes the U and Y sample arrays to the native
 * MecAnalyzer routine, which fills the gain, phase, frequency and cutoff results that are then
 * plotted. The same analysis can be rerun with a new smoothing value, or on data loaded from an
 * XML .esvmff file or an older binary .mff file. The view model and the background tasks share
 * state through Model, the _cts token source and the _started and _isDoubleClick flags. Every
 * register address that is per axis goes through OffsetAddress, so Model.Motor must be set before
 * any drive write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Microsoft.Win32;
using Prism.Regions;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using NLog;
using Math = System.Math;
using TimeSpan = System.TimeSpan;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public class MechanicalFeaturesAnalyseViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest, IUpdatePropertiesGrid, INeedServoON
    {
        #region private fields
        /// <summary>
        /// Address stride between axes, read once from the motor configuration; OffsetAddress
        /// multiplies it by the motor's axis number.
        /// </summary>
        private readonly uint _axisAddressOffset;
        /// <summary>
        /// Shared cancellation source for one capture run. StartSample cancels and replaces it,
        /// Stop, StopAsync and OffServo cancel it, and the read loops check its token between
        /// blocks.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Raises the notification and confirmation pop-ups; the view gets it through
        /// InteractionRequest.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// Resolved in the constructor as the current servo; OnConnect reassigns it only when the
        /// event names the same servo.
        /// </summary>
        private IServo _servo;

        /// <summary>
        /// True only after a successful XML save. Start, Smooth and OpenData reset it, and
        /// PreviewClose asks to save while it is false.
        /// </summary>
        private bool _bSavedData;
        /// <summary>
        /// Set while ExecuteStart is running so a second start does not overlap the first; Stop
        /// clears it as well.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Localized format string for the collecting-data tip; the read loops pass the estimated
        /// seconds left as {0}.
        /// </summary>
        private string _sampleTip;
        /// <summary>
        /// Localized tip shown while polling for data; assigned in StartSample and OnLocalized, so
        /// it is null before the first start.
        /// </summary>
        private string _prepSample;

        /// <summary>
        /// Blocks re-entry into StartCommand_OnExecute until the awaited ExecuteSampling call
        /// returns.
        /// </summary>
        private bool _isDoubleClick;
        #endregion private fields

        /// <summary>
        /// Mechanical Feauture will use this interface to generate data.
        /// 机械特性分析，依据该接口生成数据。
        /// </summary>
        /// <param name="amp">Amplitude幅值参数</param>
        /// <param name="offset">Offset偏置量</param>
        /// <param name="input1">Array of Torque column转矩输入参数数组1，位置模式下Input输入</param>
        /// <param name="input2">Array of Speed column 速度输入参数数组2，位置模式下Output输出</param>
        /// <param name="freqTn">FreqTn 额定转矩</param>
        /// <param name="etfeOrder">ETFE(13,14) 阶数</param>
        /// <param name="sampleRate">运动频率，用于后续抽点</param>
        /// <param name="mode">机械特性分析模式(0:Current,1:Speed,2:Position)</param>
        /// <param name="gainArray">
        /// <para>Gain Array,</para>
        /// <para>where X-axis is Frequency and Y-axis is Mag, 该数组的X轴是频率,Y轴是Mag结果数值</para>
        /// </param>
        /// <param name="phaseArray">
        /// <para> Phase Array, </para>
        /// <para> where X-axis is Frequency and Y-axis is Pha, 该数组的X轴是频率,Y轴是Pha结果数值 </para>
        /// </param>
        /// <param name="freqs">Freqs Array, Length of this array will equal to phaseArray's and magArray's.</param>
        /// <param name="maxMinStruct">Mag Max,Mag Min,Pha Max,Pha Min</param>
        /// <param name="smoothValue">平滑值,建议为5</param>
        /// <param name="filePath">dll自身路径</param>
        /// <param name="cutoffPoint">截止点</param>
        /// <param name="phaseMode">相位显示模式,position mode为1显示相位差，其余为0</param>
        /// <remarks>
        /// <para>通过传入波形数据，计算相应的基本参数，确定二阶系统描述函数。</para>
        /// </remarks>
        [DllImport("libraries\\MechanicalFeatures\\APcalc.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        private static extern short MecAnalyzer(int amp, int offset, int[] input1, int[] input2, float freqTn,
                int etfeOrder, int fs, int sampleRate, int mode, 
                double[] gainArray, double[] phaseArray, double[] freqs,
                ref Maxmin maxMinStruct, int smoothValue, string filePath,
                ref CutoffPoint cutoffPoint, int phaseMode);
        /// <summary>
        /// Raised from Model_PropertyChanged, but only for the Offset and ShowCutoffFrequency
        /// properties.
        /// </summary>
        public event Action OnPropertyChanged;
        public event EventHandler CloseRequested;
        /// <summary>
        /// Raised after a language change so the property grid can reload its localized labels.
        /// </summary>
        public event EventHandler UpdateProGridEvent;

        public MechanicalFeaturesModel Model { get; }

        public ICommand OpenDataCommand { get; }
        public ICommand SaveDataCommand { get; }
        public ICommand SmoothCommand { get; }
        public ICommand StartCommand { get; }
        public ICommand StopCommand { get; }
        public ICommand ToggleServoStatusCommand { get; }
        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }

        /// <summary>
        /// Bound by the view so that Raise calls here show dialogs; Confirmation results are read
        /// right after Raise returns.
        /// </summary>
        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;
        public string Title { get; }


        /// <summary>
        /// Wires the model, the commands and the event subscriptions to the servo that is current
        /// when this view opens. StopCommand is also registered with the disconnect composite
        /// command, so a disconnect stops sampling; UnSubscribeEvent removes that registration
        /// again.
        /// </summary>
        public MechanicalFeaturesAnalyseViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            // Copied to the base class's _servoName field so the document can show which servo it
            // belongs to.
            _servoName = _servo.Name;
            Model = new MechanicalFeaturesModel(_localizationManager, _servo);
            Model.PropertyChanged += Model_PropertyChanged;

            // Smoothing stays disabled until both data point models hold data; several methods
            // below recompute this flag from HasDataPointModel1 and HasDataPointModel2.
            Model.SmoothVailable = false;

            StartCommand = new RelayCommand(StartCommand_OnExecute);

            StopCommand = new RelayCommand(Stop_Command_OnExecute);
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopCommand);
            OpenDataCommand = new RelayCommand(OpenData);
            SaveDataCommand = new RelayCommand(SaveData);
            EraseCommand = new RelayCommand(Erase);

            ToggleServoStatusCommand = new DelegateCommand(ToggleServoStatus);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
            SmoothCommand = new RelayCommand(Smooth_Command_OnExecute);
            _bSavedData = false;
            // Read once here; a later change to the motor configuration is not seen by
            // OffsetAddress.
            _axisAddressOffset = _servo.ServoConfig.MotorConfiguration.AddressOffset;
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");

            TitleKey = "Advance_MechanicalAnalysis";
            Icon = Controls.XamlIcon.XamlEnum.pic_data;
            // PhaseChangeded triggers OnPhaseChanged, which reruns the analysis when a full
            // 8192-point U array is present.
            Model.PhaseChangeded += OnPhaseChanged;
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            Title = _localizationManager.GetString(TitleKey);

            // These reflection helpers change attribute values on the model's type:
            // CutoffFrequency gets AutoGenerateField set to false on its Display attribute, and
            // the Offset field's ReadOnly attribute is cleared so the grid lets the user edit it.
            Model.GetType().SetPropertyAttribute<DisplayAttribute>("CutoffFrequency", "AutoGenerateField", false);
            Model.GetType().SetFieldAttribute<ReadOnlyAttribute>("Offset", "isReadOnly", false);
        }

        /// <summary>
        /// Runs its body only on the first navigation (_loaded), because navigating to this
        /// document again must not re-read the drive. Any failure is logged, and the document then
        /// stays open without OnLoaded having run.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (!_loaded)
            {
                _loaded = true;
                try
                {
                    // Reads register 4908 of the current axis (or of the single-axis drive) and
                    // treats the value 1 as servo on. This must happen before CheckIfOuterIsSON,
                    // which uses Model.IsServoOn.
                    Model.IsServoOn = _servo.SupportMultiAxies ? (await _servo.MultiAxisProvider.ReadAsync(4908, CurAxis) == 1) : (await _servo.ReadAsync(4908) == 1);

                    // When the drive is busy in another mode, the user is told, event handlers are
                    // released first, and CloseRequested then asks the host to close the document.
                    if (await CheckIfOuterIsSON())
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = Title,
                            Content = _localizationManager.GetString("Advance_LoadInertiaID_Notice2")
                        });
                        UnSubscribeEvent();
                        CloseRequested?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        OnLoaded();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// 检测，如果正处于试运行中，则不允许加载
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckIfOuterIsSON()
        {
            // Reads register 0xF01, shifts it right 11 bits and keeps 4 bits (the mask 15). The
            // check returns true only when that field equals 3 and this module has not itself
            // switched the servo on. For example, a raw value of 0x1800 gives (0x1800 >> 11) & 15
            // = 3.
            if (_servo.SupportMultiAxies)
            {
                if (((await _servo.MultiAxisProvider.ReadAsync(0xF01U, CurAxis) >> 11) & 15) == 3 && !Model.IsServoOn)
                {
                    return true;
                }
            }
            else
            {
                if (((await _servo.ReadAsync(0xF01U) >> 11) & 15) == 3 && !Model.IsServoOn)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning false keeps the document open. Otherwise handlers are removed and the servo is
        /// switched off, in that order, before the document closes.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            //Do not close if user clicks cancel at confirmation window.
            if (!PreviewClose())
            {
                return false;
            }
            UnSubscribeEvent();
            OffServo();

            return true;
        }

        /// <summary>
        /// Undoes the subscriptions made in the constructor and base class, so a closed document no
        /// longer reacts to disconnects, connects or language changes.
        /// </summary>
        private void UnSubscribeEvent()
        {
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
        }

        /// <summary>
        /// Refreshes the cached localized tip strings as well as the model's own texts, so a
        /// capture started after the change uses the new language.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            _prepSample = _localizationManager.GetString("PreparingForSample");
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");

            Model.OnLocalized();

            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ignores connect events for other servos. Otherwise it updates the enabled state through
        /// the base class and, if the servo went offline or into alarm while this module had it
        /// switched on, runs the stop command.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (!args.ConnectedServo.Equals(_servo))
            {
                return;
            }

            _servo = args.ConnectedServo;

            // SetSonEnabled comes from the base class and updates Enabled, which the two checks
            // below depend on.
            SetSonEnabled(args);
            if (!Enabled && _servo.Status == ServoStatus.OffLine && Model.IsServoOn)
            {
                Stop_Command_OnExecute();//离线自动关闭
            }
            if (!Enabled && _servo.Status == ServoStatus.Alarm && Model.IsServoOn)
            {
                Stop_Command_OnExecute();
            }
        }

        /// <summary>
        /// Draw Figures
        /// </summary>
        private void DrawPlot()
        {
            // Draws gain, phase and the cutoff marker, then centers the axes; the model's series
            // must already be filled, which DataConvertToDraw does first.
            Model.DrawGraph(SeriesDataType.Gain);
            Model.DrawGraph(SeriesDataType.Phase);
            Model.DrawGraph(SeriesDataType.CutoffFrequencyPoint);
            Model.Center();
        }

        /// <summary>
        /// Loads the motor and servo names shown in the view and sets the Y-axis range; Model.Motor
        /// set here is later used by OffsetAddress.
        /// </summary>
        private void OnLoaded()
        {
            // Uses the servo's first motor; with no motors, Motor becomes null and any later
            // OffsetAddress call fails.
            Model.Motor = (Motor)_servo.Motors.FirstOrDefault();
            Model.ServoName = _servo.Name;
            // With more than one motor, the ToString form is used so the axis can be told apart;
            // with one motor, only its name is shown.
            Model.MotorName = _servo.Motors.Count() > 1 ? Model.Motor?.ToString() : Model.Motor?.Name;
            Model.SetYAxisRange();
        }

        /// <summary>
        /// Returns false only when the user rejects closing while the model is busy. The save
        /// prompt does not cancel closing: the data are erased whether or not the user chooses to
        /// save.
        /// </summary>
        private bool PreviewClose()
        {
            if (Model.IsBusy)
            {
                var busyConfirmation = new Confirmation
                {
                    Title = Title,
                    Content = _localizationManager.GetString("CloseWindowWhenReadingData")
                };
                _interactionRequest.Raise(busyConfirmation);
                if (!busyConfirmation.Confirmed)
                {
                    return false;
                }
            }

            // Asks only for data captured in this session (not loaded from file) that have not
            // been saved, and only when both data point models hold data.
            if (!_bSavedData && Model.HasDataPointModel1 && Model.HasDataPointModel2 && !Model.IsOfflineData)
            {
                var saveConfirmation = new Confirmation
                {
                    Title = Title,
                    Content = _localizationManager.GetString("AskForSavingDataBeforeClose")
                };
                _interactionRequest.Raise(saveConfirmation);
                if (saveConfirmation.Confirmed)
                {
                    SaveData();
                    Model.Erase();
                }
                else
                {
                    Model.Erase();
                }
            }

            // Closing always ends with smoothing disabled, so reopening starts without stale
            // smooth state.
            Model.SmoothVailable = false;
            return true;
        }

        /// <summary>
        /// Passes on only the two property changes that the view wires to OnPropertyChanged; other
        /// property changes stay inside the model.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Offset" || e.PropertyName == "ShowCutoffFrequency")
            {
                OnPropertyChanged?.Invoke();
            }
        }

        /// <summary>
        /// 两个数据点都设置完后会自动调用smooth方法，频谱图自动更新
        /// </summary>
        /// <param name="sender"></param>
        private async void OnPhaseChanged(object sender)
        {
            try
            {
                // Only a U array of exactly 8192 points, the length the 13th-order path produces,
                // is rerun here; any other length, including the empty array after Erase, does
                // nothing.
                if (Model.UArray.Length == 8192)
                {
                    Model.StringTipSwitch = _localizationManager.GetString("Smoothing");
                    Model.Start();//遮罩开始

                    // The erase and the native analysis run on a worker thread so the UI can show
                    // the busy mask started above.
                    await Task.Run(() =>
                    {
                        //Erase the Drawing area
                        Model.Erase();

                        MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                    });
                    // Clears the busy mask; the catch does the same so that a failure cannot leave
                    // the mask on.
                    Model.Stop();
                }
            }
            catch
            {
                Model.Stop();
            }
        }

        /// <summary>
        /// Used on closing. The writes are started without waiting, stopping the capture and then
        /// writing 0 to this axis's servo on/off register. The token is then cancelled so any read
        /// loop ends, and the mask and IsServoOn are reset. All of this happens only when this
        /// module has the servo on.
        /// </summary>
        private void OffServo()
        {
            try
            {
                if (Model.IsServoOn)
                {
                    if (_servo.SupportMultiAxies)
                    {
                        _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 0, CurAxis);
                        _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0, CurAxis);
                    }
                    else
                    {
                        _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 0);
                        _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0);
                    }
                    _cts?.Cancel();
                    Model.Stop();
                    Model.IsServoOn = false;
                    _logger.Info("MechanicalFeatures off servo successful!");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("MechanicalFeatures off servo failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Recenters the plots on the current data without recomputing anything.
        /// </summary>
        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }

        /// <summary>
        /// Wait for Servo responds.
        /// </summary>
        /// <returns></returns>
        private async Task CheckIfDataAvailable(CancellationToken token)
        {
            // Polls the data-status register without delay until the drive reports ready, then
            // reads the data. The loop has no normal exit: it returns only when the token is
            // cancelled. The read paths call Stop after reading, which cancels _cts and so ends
            // this loop. Errors are logged and rethrown to StartSample.
            await Task.Run(async () =>
            {
                while (true)
                {
                    // Checked at the top of every poll, so a stop or a new start ends the loop
                    // before the next read.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    try
                    {
                        // Shows the preparing text on each poll; the read methods overwrite it
                        // with the progress text once data transfer starts.
                        Model.StringTipSwitch = _prepSample;
                        var dataStatus = _servo.SupportMultiAxies ? await _servo.MultiAxisProvider.ReadAsync(
                            _servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address, CurAxis) :
                            await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_CheckIfDataAvailableCommand.Address);
                        //completed
                        if (((uint)dataStatus).JudgeIfDataIsReady())
                        {
                            #region 要求关闭伺服
                            // Once data are ready, this axis's servo on/off register is written 0
                            // before the data are read out.
                            if (_servo.SupportMultiAxies)
                            {
                                await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0, CurAxis);
                            }
                            else
                            {
                                await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0);
                            }

                            #endregion 要求关闭伺服

                            // Cleared here and set again by BackupData, so it names the mode of
                            // the data only once a new result has been drawn.
                            Model.HasDataMode = null;

                            // The USB path reads through the oscilloscope buffer registers, and
                            // the serial path reads the data block directly; any other servo type
                            // reads nothing.
                            if (_servo is USBServo)
                            {
                                await ReadDataUsbAsync(_cts.Token);
                            }
                            else if (_servo is SerialServo)
                            {
                                await ReadDataAsync(_cts.Token);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Cannot check data status.");
                        throw ex;
                    }
                }
            }, token);
        }

        /// <summary>
        /// Convert Data to drawable object Syncronously
        /// </summary>
        private void DataConvertToDraw()
        {
            // Runs synchronously on the UI thread because the point collections and plot series
            // are bound to the view.
            Application.Current?.Dispatcher.Invoke((Action)(() =>
            {
                // The 13th-order analysis yields 8192 result points; any other order uses the
                // sample count from the servo configuration. The result arrays must be at least
                // that long, or the loop throws.
                int sampleDataCount = Model.EtfeOrder == 13 ? 8192 : _servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleDataCount;

                for (int i = 0; i < sampleDataCount; i++)
                {
                    MechanicalFeaturesModel.AxisPoint gainPoint = new MechanicalFeaturesModel.AxisPoint();
                    MechanicalFeaturesModel.AxisPoint phasePoint = new MechanicalFeaturesModel.AxisPoint();
                    gainPoint.XValue = Model.FrequenceArray[i];
                    gainPoint.YValue = Model.GainArray[i];
                    phasePoint.XValue = Model.FrequenceArray[i];
                    phasePoint.YValue = Model.PhaseArray[i];
                    Model.GainPoints.Add(gainPoint);
                    Model.PhasePoints.Add(phasePoint);
                }

                // A cutoff frequency whose absolute value is below 1e-5 counts as none found and
                // shows "N/A". Otherwise it is formatted with two decimals, so 123.456 shows as
                // "123.46".
                Model.CutoffFrequency = Math.Abs(Model.CutoffPointStruct.CutFres) < Math.Pow(10, -5)
                    ? "N/A"
                    : Model.CutoffPointStruct.CutFres.ToString("0.00");
                Model.CutoffGain = Model.CutoffPointStruct.CutMag;
                // The results are copied to the backup lists before plotting, and
                // HaveDataNeedToSave is set to mark them as new.
                BackupData();
                Model.HaveDataNeedToSave = true;
                DrawPlot();
            }));
        }

        /// <summary>
        /// Copies the current gain and phase points and cutoff values into the backup fields.
        /// HasDataMode records the mode these results were computed in.
        /// </summary>
        private void BackupData()
        {
            Model.GainPointsBackup.Clear(); Model.PhasePointsBackup.Clear();
            Model.GainPoints.ForEach(Model.GainPointsBackup.Add);
            Model.PhasePoints.ForEach(Model.PhasePointsBackup.Add);
            Model.CutoffFrequencyBackup = Model.CutoffFrequency;
            Model.CutoffGainBackup = Model.CutoffGain;
            Model.HasDataMode = Model.MechanicalFeaturesMode;
        }

        /// <summary>
        /// Reads the older binary layout: 16384 little-endian Int32 raw samples followed by seven
        /// Int32 settings. The file must hold at least (16384 + 7) × 4 = 65564 bytes; a shorter
        /// file returns false and changes nothing. Only RawSampleDataArray and the scalar settings
        /// are filled; UArray and YArray are not touched here.
        /// </summary>
        private bool DisplayOldPriraDexBinaryFile(string fileName)
        {
            var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader binaryReader = new BinaryReader(fileStream);
            bool result = false;

            // The length check comes before any read, so a short file cannot leave the model
            // half-filled.
            if (binaryReader.BaseStream.Length >= (16384 + 7) * sizeof(int))
            {
                for (int i = 0; i < 16384; i++)
                {
                    Model.RawSampleDataArray[i] = binaryReader.ReadInt32();
                }
                // The seven trailing values are, in order: smoothing value, mode, amplitude,
                // offset, sampling period, rated current and one value that is read and dropped.
                Model.SmoothValue = binaryReader.ReadInt32();
                Model.MechanicalFeaturesMode = (MechanicalFeaturesMode)binaryReader.ReadInt32();
                Model.CurrentMode = Model.MechanicalFeaturesMode;
                Model.Amplitude = binaryReader.ReadInt32();
                Model.Offset = binaryReader.ReadInt32();
                Model.SamplingPeriod = binaryReader.ReadInt32();
                Model.RatedCurrent = binaryReader.ReadInt32();
                binaryReader.ReadInt32();
                result = true;
            }
            fileStream.Close();
            return result;
        }

        /// <summary>
        /// Clears results and input arrays only when both data point models hold data; otherwise
        /// the model is left as it is. In both cases smoothing availability and HasDataMode are
        /// reset afterwards.
        /// </summary>
        private void Erase()
        {
            if (Model.HasDataPointModel1 && Model.HasDataPointModel2)
            {
                Model.CutOffFrequencyPointsBackup.Clear();
                Model.CutoffFrequencyBackup = "N/A";
                Model.GainPointsBackup.Clear(); Model.PhasePointsBackup.Clear();
                Model.CutoffGainBackup = null;
                // Empty arrays make OnPhaseChanged skip its length-8192 check until new data
                // arrive.
                Model.UArray = new int[0]; Model.YArray = new int[0];
                Model.Erase();
            }

            // Recomputed after Model.Erase, since erasing can change both data point flags.
            Model.SmoothVailable = Model.HasDataPointModel1 && Model.HasDataPointModel2;
            Model.HasDataMode = null;
        }

        /// <summary>
        /// Sampling Mechanical Feature and Bode Diagram Ploting
        /// </summary>
        /// <param name="input1"></param>
        /// <param name="input2"></param>
        /// <param name="smoothValue"></param>
        private async void MechanicalFeatureAlgorithm(int[] input1, int[] input2, int smoothValue)
        {
            try
            {
            Model.GainPoints.Clear();
            Model.PhasePoints.Clear();

            Model.HaveDataNeedToSave = false;
            // Fs is 1,000,000 divided by the interrupt time read from the drive, cut to an int.
            // For example, an interrupt time of 125 gives an Fs of 8000.
            Model.Fs = (int)(1000000 / (await Model.GetSampleInterruptTimeAsync()));//默认插值0，算法不用
            // The native routine takes its own path as a parameter, built from the working
            // directory. The DllImport path is relative too, so the working directory must be the
            // application folder.
            string filePath = System.IO.Directory.GetCurrentDirectory();
            filePath += @"\libraries\MechanicalFeatures\APcalc.dll";
            // All four range values are preset to 1.0 because the struct is passed by ref and the
            // routine writes the computed ranges back into it.
            Model.MaxMinStruct.MaxAmp = Model.MaxMinStruct.MaxPha = Model.MaxMinStruct.MinAmp = Model.MaxMinStruct.MinPha = 1.0;

            try
            {
                // Passes the model's fields by ref, so the routine writes gain, phase and
                // frequency into the model arrays and the ranges and cutoff into the model's
                // structs. The arrays must be allocated at least as long as the routine writes.
                MecAnalyzer(Model.Amplitude, Model.Offset, input1, input2, Model.FreqTn,
                            Model.EtfeOrder, Model.FreqFs, Model.SamplingPeriod, (int)Model.CurrentMode, Model.GainArray, Model.PhaseArray, Model.FrequenceArray,
                            ref Model.MaxMinStruct,
                            smoothValue, filePath, ref Model.CutoffPointStruct, Model.PhaseMode
                           );
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to call mechanical feature analyse dll method.");
                throw new NotSupportedException(e.Message);
            }

            // SetLastError on the import makes this the error code left by the native call. Code 2
            // is turned into an IOException, which the outer catch logs.
            if (Marshal.GetLastWin32Error() == 2)
            {
                throw new IOException();
            }

            // Uses the ranges returned by the routine as the plot Y limits before the points are
            // added.
            Model.GainMaxY = Model.MaxMinStruct.MaxAmp;
            Model.GainMinY = Model.MaxMinStruct.MinAmp;
            Model.PhaseMaxY = Model.MaxMinStruct.MaxPha;
            Model.PhaseMinY = Model.MaxMinStruct.MinPha;
            Model.Center();//Auto center
            // Builds the plot points and draws; the mask is then removed. On any failure the catch
            // removes the mask as well, so the plot may then be empty.
            DataConvertToDraw();
            Model.Stop();//Erase mask
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Mechanical feature analysis failed.");
                Model.Stop();
            }
        }

        /// <summary>
        /// Save Temporay File as a Txt,for debug or analyse 
        /// 将临时数据存储为txt文件以供分析使用，包括幅值、偏移量及其他可变量
        ///</summary>
        private void SaveTmp(int amp, int offset, float FreqTn, int EtfeOrder, int fs, int sampleRate, int mode,
                double[] gainArray, double[] phaseArray, double[] freqs, ref Maxmin maxMinStruct,
                int smoothValue, string filePath, ref CutoffPoint cutoffPoint, int phraseMode, string savePath)
        {
            // Writes the analysis inputs and outputs as a labelled text dump, one value per line
            // and a blank line between sections. U and Y come from the model arrays, not from
            // parameters.
            using (var fileStream = System.IO.File.Create(savePath))
            {
                using (var writer = new System.IO.StreamWriter(fileStream))
                {
                    writer.WriteLine("[in] 幅值");
                    writer.WriteLine(amp);
                    writer.WriteLine();
                    writer.WriteLine("[in] 偏移量");
                    writer.WriteLine(offset);
                    writer.WriteLine();
                    writer.WriteLine("[in] UArray");

                    Model.UArray.ForEach((u) => { writer.WriteLine(u); });

                    writer.WriteLine();
                    writer.WriteLine("[in] YArray");

                    Model.YArray.ForEach(y => { writer.WriteLine(y); });

                    writer.WriteLine();
                    writer.WriteLine("[in] 额定转矩");
                    writer.WriteLine(FreqTn);

                    writer.WriteLine();
                    writer.WriteLine("[in] 阶数");
                    writer.WriteLine(EtfeOrder);
                    writer.WriteLine();
                    writer.WriteLine("[in] 采样频率");
                    writer.WriteLine(fs);
                    writer.WriteLine();
                    writer.WriteLine("[in] 采样率");
                    writer.WriteLine(sampleRate);
                    writer.WriteLine();
                    writer.WriteLine("[in] 机械特性分析模式");
                    // Writes the mode both as its number and as its enum name, for example
                    // "1(Speed)" if 1 maps to Speed.
                    writer.WriteLine(mode.ToString() + "(" + (MechanicalFeaturesMode)mode + ")");
                    writer.WriteLine();
                    writer.WriteLine("[in] GainArray");

                    gainArray.ForEach((g) => { writer.WriteLine(g); });

                    writer.WriteLine();
                    writer.WriteLine("[in] PhaseArray");

                    phaseArray.ForEach(p => { writer.WriteLine(p); });

                    writer.WriteLine();
                    writer.WriteLine("[in] FreqsArray");

                    freqs.ForEach(f => { writer.WriteLine(f); });

                    writer.WriteLine();
                    writer.WriteLine("[out] MaxMinStruct");
                    writer.WriteLine("MaxAmp: " + maxMinStruct.MaxAmp);
                    writer.WriteLine("MaxPha:" + maxMinStruct.MaxPha);
                    writer.WriteLine("MinAmp:" + maxMinStruct.MinAmp);
                    writer.WriteLine("MinPha:" + maxMinStruct.MinPha);
                    writer.WriteLine();
                    writer.WriteLine("[in] smoothValue");
                    writer.WriteLine(smoothValue);
                    writer.WriteLine();
                    writer.WriteLine("[in] Dll path");
                    writer.WriteLine(filePath);
                    writer.WriteLine();
                    writer.WriteLine("[out] Cutoff Point");
                    writer.WriteLine("CutMag :" + cutoffPoint.CutMag);
                    writer.WriteLine("CutPha :" + cutoffPoint.CutPha);
                    writer.WriteLine("CutFres:" + cutoffPoint.CutFres);
                    writer.WriteLine();
                    writer.WriteLine("[int] phraseMode");
                    writer.WriteLine(phraseMode);
                }
            }
        }

        /// <summary>
        /// Lets the user pick a target. A .txt name gets the labelled dump from the other overload,
        /// filled from the model's fields; any other name gets a plain list of values with an empty
        /// line between groups and no labels.
        /// </summary>
        private void SaveTmp(int amp, int offset, float FreqTn, int EtfeOrder, int fs, int sampleRate, int mode,
                double[] gainArray, double[] phaseArray, double[] freqs, ref Maxmin maxMinStruct,
                int smoothValue, string filePath, ref CutoffPoint cutoffPoint, int phraseMode)
        {
            SaveFileDialog sd = new SaveFileDialog()
            {
                Filter = "Data Files|*.esvmff|Text Files|*.txt|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("Advance_MechanicalFeatures_Data"), Model.ServoName, "")
            };

            if (sd.ShowDialog() == true)
            {
                // Checks only the name ending, so any name ending in "txt" takes the labelled
                // path.
                if (sd.FileName.EndsWith("txt"))
                {
                    SaveTmp(Model.Amplitude, Model.Offset, Model.FreqTn,
                                            Model.EtfeOrder, Model.FreqFs, Model.SamplingPeriod,
                                            (int)Model.MechanicalFeaturesMode,
                                            Model.GainArray, Model.PhaseArray, Model.FrequenceArray, ref Model.MaxMinStruct,
                                            smoothValue, filePath, ref Model.CutoffPointStruct, Model.PhaseMode, sd.FileName);
                }
                else
                {
                    string savePath = sd.FileName;

                    List<string> array = new List<string>()
                                    {
                                        amp.ToString(),
                                        offset.ToString()
                                    };
                    // The empty strings separate the groups: scalars, U samples, Y samples and the
                    // result arrays.
                    array.Add("");
                    foreach (var u in Model.UArray)
                    {
                        array.Add(u.ToString());
                    }
                    array.Add("");
                    foreach (var y in Model.YArray)
                    {
                        array.Add(y.ToString());
                    }
                    array.Add("");
                    array.Add(FreqTn.ToString());
                    array.Add(EtfeOrder.ToString());
                    array.Add(fs.ToString());
                    array.Add(sampleRate.ToString());

                    array.Add(((MechanicalFeaturesMode)mode).ToString());
                    array.Add("");
                    foreach (var g in gainArray)
                    {
                        array.Add(g.ToString());
                    }
                    array.Add("");
                    foreach (var p in phaseArray)
                    {
                        array.Add(p.ToString());
                    }
                    array.Add("");
                    foreach (var f in freqs)
                    {
                        array.Add(f.ToString());
                    }
                    array.Add("");
                    array.Add(maxMinStruct.MaxAmp.ToString());
                    array.Add(maxMinStruct.MaxPha.ToString());
                    array.Add(maxMinStruct.MinAmp.ToString());
                    array.Add(maxMinStruct.MinPha.ToString());
                    array.Add(smoothValue.ToString());
                    array.Add(filePath);
                    array.Add(cutoffPoint.CutMag.ToString());
                    array.Add(cutoffPoint.CutPha.ToString());
                    array.Add(cutoffPoint.CutFres.ToString());
                    array.Add(phraseMode.ToString());
                    System.IO.File.WriteAllLines(savePath, array);
                }
            }
        }

        /// <summary>
        /// Validates a line-based data layout. Entries 2 and 3 must be empty or numeric, 4 through
        /// 8 numeric, 9 a mode name (case ignored), 10 an int, 11 and 12 colors, and 13 through 15
        /// ints, followed by 16384 ints from entry 16. Fewer than 16400 entries throws an
        /// out-of-range error, which is logged and returns false, as does any parse failure.
        /// </summary>
        private bool CheckIfDataIsAvaliable(string[] strData)
        {
            if (strData == null || strData.Length == 0)
            {
                return false;
            }

            bool isAvaliable = true;

            try
            {
                // Convert is called only so that it throws on bad text; the parsed values are
                // discarded.
                if (strData[2] != "")
                    Convert.ToDouble(strData[2]);
                if (strData[3] != "")
                    Convert.ToDouble(strData[3]);

                for (int i = 4; i <= 8; i++)
                {
                    Convert.ToDouble(strData[i]);
                }

                Enum.Parse(typeof(MechanicalFeaturesMode), strData[9], true);
                Convert.ToInt32(strData[10]);
                Methods.StringToColor(strData[11]);
                Methods.StringToColor(strData[12]);
                Convert.ToInt32(strData[13]);
                Convert.ToInt32(strData[14]);
                Convert.ToInt32(strData[15]);
                int index = 16;
                for (int i = 0; i < 16384; i++)
                {
                    Convert.ToInt32(strData[i + index]);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Open MechanicalFeatures data failed: " + ex.Message);
                isAvaliable = false;
            }

            return isAvaliable;
        }

        /// <summary>
        /// Erases the current data, then loads a file on a worker thread; exceptions from either
        /// branch reach the catch below through the await. Whatever the result, the data are marked
        /// offline, so PreviewClose will not ask to save them.
        /// </summary>
        private async void OpenData()
        {
            OpenFileDialog od = new OpenFileDialog();

            od.Filter = "Data Files|*.esvmff|*.All Files|*.*";
            if (od.ShowDialog() == true)
            {
                try
                {
                    Erase();
                    await Task.Run(() =>
                    {
                        string localFilePath = od.FileName;
                        // The .mff check covers the older binary layout. After it loads, the
                        // analysis runs on the model's U and Y arrays.
                        if (localFilePath.EndsWith(".mff"))
                        {
                            if (DisplayOldPriraDexBinaryFile(localFilePath))//手持式的ESView文件已在此步正常获得MechanicalFeatureAlgorithm参数
                            {
                                MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                            }
                            else
                            {
                                _interactionRequest.Raise(new Confirmation
                                {
                                    Title = Title,
                                    Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                                });
                            }

                            _bSavedData = false;
                        }
                        else if (localFilePath.EndsWith(".esvmff"))
                        {
                            // XML loading and the analysis run on the UI thread because they
                            // update bound model properties.
                            Application.Current?.Dispatcher.Invoke((Action)(() =>
                            {
                                XmlDocument xmldoc = new XmlDocument();
                                // With no resolver, the loader does not fetch external DTDs or
                                // entities named in the file.
                                xmldoc.XmlResolver = null;
                                xmldoc.Load(localFilePath);
                                Model.ServoName = xmldoc.GetElementsByTagName("ServoName").Item(0)?.InnerText;
                                Model.CutoffFrequency = xmldoc.GetElementsByTagName("CutoffFrequency").Item(0)?.InnerText;
                                // A missing element gives null through Item(0)?, and parsing null
                                // throws. The whole load then fails into the catch, which shows
                                // the invalid-file notice.
                                Model.CutoffGain = double.Parse(xmldoc.GetElementsByTagName("CutoffGain").Item(0)?.InnerText);
                                Model.SmoothValue = int.Parse(xmldoc.GetElementsByTagName("SmoothValue").Item(0)?.InnerText);
                                Model.CurrentMode = Model.MechanicalFeaturesMode =
                                    (MechanicalFeaturesMode)
                                        Enum.Parse(typeof(MechanicalFeaturesMode),
                                            xmldoc.GetElementsByTagName("CurrentMode").Item(0)?.InnerText);
                                Model.RatedCurrent = int.Parse(xmldoc.GetElementsByTagName("RatedCurrent").Item(0)?.InnerText);
                                Model.GainColor =
                                    Methods.StringToColor(
                                        xmldoc.GetElementsByTagName("GainColor").Item(0)?.InnerText);
                                Model.PhaseColor =
                                    Methods.StringToColor(
                                        xmldoc.GetElementsByTagName("PhaseColor").Item(0)?.InnerText);
                                Model.Amplitude = int.Parse(xmldoc.GetElementsByTagName("Amplitude").Item(0)?.InnerText);
                                Model.Offset = int.Parse(xmldoc.GetElementsByTagName("Offset").Item(0)?.InnerText);
                                Model.SamplingPeriod = int.Parse(xmldoc.GetElementsByTagName("SamplingPeriod").Item(0)?.InnerText);
                                Model.GainMaxY = double.Parse(xmldoc.GetElementsByTagName("GainMaxY").Item(0)?.InnerText);
                                Model.GainMinY = double.Parse(xmldoc.GetElementsByTagName("GainMinY").Item(0)?.InnerText);
                                Model.PhaseMaxY = double.Parse(xmldoc.GetElementsByTagName("PhaseMaxY").Item(0)?.InnerText);
                                Model.PhaseMinY = double.Parse(xmldoc.GetElementsByTagName("PhaseMinY").Item(0)?.InnerText);
                                Model.FreqTn = float.Parse(xmldoc.GetElementsByTagName("FreqTn").Item(0)?.InnerText);
                                Model.EtfeOrder = int.Parse(xmldoc.GetElementsByTagName("EtfeOrder").Item(0)?.InnerText);
                                Model.FreqFs = int.Parse(xmldoc.GetElementsByTagName("FreqFs").Item(0)?.InnerText);

                                // All "u" and "y" elements in the document are collected in
                                // document order, matching how SaveData writes them under UArray
                                // and YArray.
                                List<int> uList = xmldoc.GetElementsByTagName("u").Cast<XmlNode>()
                                    .Select(node => int.Parse(node.InnerText)).ToList();

                                List<int> yList = xmldoc.GetElementsByTagName("y").Cast<XmlNode>()
                                    .Select(node => int.Parse(node.InnerText)).ToList();

                                Model.UArray = uList.ToArray();
                                Model.YArray = yList.ToArray();

                                MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                            }));
                            _bSavedData = false;
                        }
                        else
                        {
                            _interactionRequest.Raise(new Confirmation
                            {
                                Title = Title,
                                Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                            });
                            // An unknown extension is reported and not treated as new data; the
                            // flags set after the try still mark the view as offline.
                            Model.HaveDataNeedToSave = false;
                        }
                    });
                }
                catch
                {
                    // On a failed load, the cutoff results are cleared so that no values from the
                    // previous data remain.
                    Model.CutoffFrequency = null;
                    Model.CutoffGain = null;
                    Model.IsOfflineData = true;
                    _interactionRequest.Raise(new Confirmation
                    {
                        Title = Title,
                        Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                    });
                    Model.HaveDataNeedToSave = false;
                }

                Model.SmoothVailable = Model.HasDataPointModel1 && Model.HasDataPointModel2;
                Model.IsOfflineData = true;
            }
        }

        /// <summary>
        /// Reads captured samples through the oscilloscope buffer: for each block, it sets the
        /// start offset and count, waits for the drive to confirm the count, and then reads that
        /// many registers. Every value is sign-extended from 16 bits. The samples are split into U
        /// and Y by EtfeOrder and analysed. A stalled block throws TimeoutException after 4 s; the
        /// exception is logged and rethrown.
        /// </summary>
        private async Task ReadDataUsbAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // The multi-axis and single-axis branches do the same steps; they differ only
                    // in calling MultiAxisProvider with CurAxis or the servo directly.
                    if (_servo.SupportMultiAxies)
                    {
                        int sampleDataCount = _servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleDataCount;
                        var queue = new Queue<int>(sampleDataCount);
                        int obtainedDataCounts = 0;
                        var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                        // Each request asks for 13 values; the start offset for round i is i × 13.
                        int readOnceCount = 13;
                        for (int i = 0; obtainedDataCounts < sampleDataCount; i++)
                        {
                            if (token.IsCancellationRequested) return;
                            await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address,
                                                      (i * readOnceCount), CurAxis);
                            await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address,
                                                      readOnceCount, CurAxis);
                            var overtimeStopwatch = System.Diagnostics.Stopwatch.StartNew();

                            // Polls the real-count register until it reports exactly 13. Without
                            // any response the 4000 ms stopwatch throws and aborts the whole read.
                            do
                            {
                                if (overtimeStopwatch.ElapsedMilliseconds > 4000)
                                {
                                    throw new TimeoutException(@"wait mechanical features data overtime.");
                                }
                                var actuallyReceivedDataCount = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RealDataCountCommand, CurAxis);
                                var shouldReceivedDataCount = readOnceCount;
                                if (actuallyReceivedDataCount != shouldReceivedDataCount)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            } while (true);

                            // The last block reads only what is left. For example, 100 samples
                            // take seven blocks of 13 (91 values) and then one of 9.
                            int number = sampleDataCount - obtainedDataCounts < readOnceCount
                            ? sampleDataCount - obtainedDataCounts : readOnceCount;
                            var values = await _servo.MultiAxisProvider.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand,
                                                                      (uint)number, CurAxis);

                            // Each register value is cast to short and then to int, so 0xFFFF
                            // becomes -1.
                            values.ForEach(x => { queue.Enqueue((int)(short)x); });

                            obtainedDataCounts += number;
                            // Integer estimate of seconds left, based on the average time per
                            // sample so far. For example, 1287 samples left after 13 samples in
                            // 260 ms gives 1287 × 260 / 13 / 1000 = 25 (truncated).
                            var leftTime = (sampleDataCount - obtainedDataCounts) * stopWatch.ElapsedMilliseconds / obtainedDataCounts / 1000;
                            Model.StringTipSwitch = string.Format(_sampleTip, leftTime);
                            Model.ProgressValue = obtainedDataCounts / (double)sampleDataCount;
                        }

                        // After the last block, this axis's servo on/off register is written 0.
                        await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                                                   0, CurAxis);

                        Model.RawSampleDataArray = queue.ToArray();

                        Model.ProgressValue = 1;
                        // Stop cancels _cts, which also ends the polling loop in
                        // CheckIfDataAvailable, and sends the oscilloscope stop command.
                        await Stop();

                        // For order 13, the drive samples two channels interleaved (see
                        // SetConfigParasToServoUsb). Even indexes go to U and odd indexes to Y, so
                        // [u0, y0, u1, y1] becomes U = [u0, u1] and Y = [y0, y1]. Each array is
                        // then zero-padded to 8192.
                        if (Model.EtfeOrder == 13)
                        {
                            var uArray = new List<int>();
                            var yArray = new List<int>();
                            for (int i = 0; i < Model.RawSampleDataArray.Length; i++)
                            {
                                if (i % 2 == 0)
                                    uArray.Add(Model.RawSampleDataArray[i]);
                                else
                                    yArray.Add(Model.RawSampleDataArray[i]);
                            }

                            // Zero padding keeps the length at 8192, which both the analysis call
                            // and OnPhaseChanged expect.
                            while (uArray.Count < 8192)
                            {
                                uArray.Add(0);
                            }

                            while (yArray.Count < 8192)
                            {
                                yArray.Add(0);
                            }

                            Model.UArray = uArray.ToArray();
                            Model.YArray = yArray.ToArray();
                        }
                        else if (Model.EtfeOrder == 14)
                        {
                            // For order 14, only the Y channel is captured: U is 16384 zeros and Y
                            // is the sample queue, zero-padded to 16384.
                            var uArray = new List<int>();
                            while (uArray.Count < 16384)
                            {
                                uArray.Add(0);
                            }
                            Model.UArray = uArray.ToArray();
                            while (queue.Count < 16384)
                            {
                                queue.Enqueue(0);
                            }
                            Model.YArray = queue.ToArray();
                        }

                        // CurrentMode records the mode the data were captured in;
                        // Smooth_Command_OnExecute compares it with the selected mode.
                        Model.CurrentMode = Model.MechanicalFeaturesMode;
                        MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                        Model.IsServoOn = false;
                    }
                    else
                    {
                        // Same sequence as the multi-axis branch above, but through single-axis
                        // read and write calls.
                        int sampleDataCount = _servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleDataCount;
                        var queue = new Queue<int>(sampleDataCount);
                        int obtainedDataCounts = 0;
                        var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                        int readOnceCount = 13;
                        for (int i = 0; obtainedDataCounts < sampleDataCount; i++)
                        {
                            if (token.IsCancellationRequested) return;
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOffsetCommand.Address,
                                                      (i * readOnceCount));
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataReadCountCommand.Address,
                                                      readOnceCount);
                            var overtimeStopwatch = System.Diagnostics.Stopwatch.StartNew();

                            do
                            {
                                if (overtimeStopwatch.ElapsedMilliseconds > 4000)
                                {
                                    throw new TimeoutException(@"wait mechanical features data overtime.");
                                }
                                var actuallyReceivedDataCount = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RealDataCountCommand);
                                var shouldReceivedDataCount = readOnceCount;
                                if (actuallyReceivedDataCount != shouldReceivedDataCount)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            } while (true);

                            int number = sampleDataCount - obtainedDataCounts < readOnceCount
                            ? sampleDataCount - obtainedDataCounts : readOnceCount;
                            var values = await _servo.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_DataStartCommand,
                                                                      (uint)number);

                            values.ForEach(x => { queue.Enqueue((int)(short)x); });

                            obtainedDataCounts += number;
                            var leftTime = (sampleDataCount - obtainedDataCounts) * stopWatch.ElapsedMilliseconds / obtainedDataCounts / 1000;
                            Model.StringTipSwitch = string.Format(_sampleTip, leftTime);
                            Model.ProgressValue = obtainedDataCounts / (double)sampleDataCount;
                        }

                        await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                                                   0);

                        Model.RawSampleDataArray = queue.ToArray();

                        Model.ProgressValue = 1;
                        await Stop();

                        if (Model.EtfeOrder == 13)
                        {
                            var uArray = new List<int>();
                            var yArray = new List<int>();
                            for (int i = 0; i < Model.RawSampleDataArray.Length; i++)
                            {
                                if (i % 2 == 0)
                                    uArray.Add(Model.RawSampleDataArray[i]);
                                else
                                    yArray.Add(Model.RawSampleDataArray[i]);
                            }

                            while (uArray.Count < 8192)
                            {
                                uArray.Add(0);
                            }

                            while (yArray.Count < 8192)
                            {
                                yArray.Add(0);
                            }

                            Model.UArray = uArray.ToArray();
                            Model.YArray = yArray.ToArray();
                        }
                        else if (Model.EtfeOrder == 14)
                        {
                            var uArray = new List<int>();
                            while (uArray.Count < 16384)
                            {
                                uArray.Add(0);
                            }
                            Model.UArray = uArray.ToArray();
                            while (queue.Count < 16384)
                            {
                                queue.Enqueue(0);
                            }
                            Model.YArray = queue.ToArray();
                        }

                        Model.CurrentMode = Model.MechanicalFeaturesMode;
                        MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                        Model.IsServoOn = false;
                    }

                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to read data.");
                    throw ex;
                }
            }, token);
        }

        /// <summary>
        /// Serial path: reads the data block straight from consecutive addresses in chunks of
        /// PointsCountOneTime. Progress and the time estimate update only after the first second.
        /// Afterwards the axis's servo on/off register is written 0, the raw data are stored and
        /// Stop is called. The analysis then runs on the model's U and Y arrays.
        /// </summary>
        private async Task ReadDataAsync(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Clears any previous countdown before the read starts.
                    Model.LeftSeconds = null;

                    int sampleDataCount = _servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleDataCount;

                    Queue<int> queue = new Queue<int>(sampleDataCount);
                    // One address is read per sample, so the block ends sampleDataCount addresses
                    // after the start.
                    long endAddress = _servo.ServoConfig.OldServoCommands.MechanicalFeatures_DataStartCommand.Address + sampleDataCount;

                    System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    var count = 0;
                    var leftSeconds = 0;
                    for (var startAddress = _servo.ServoConfig.OldServoCommands.MechanicalFeatures_DataStartCommand.Address; 
                        startAddress < endAddress; 
                        startAddress += (uint)_servo.ServoConfig.OldServoCommands.MechanicalFeatures_PointsCountOneTime)
                    {
                        if (token.IsCancellationRequested)
                            return;

                        // Each read takes a full chunk, or only the remaining addresses for the
                        // last one. For example, 1000 samples in chunks of 300 are read as 300,
                        // 300, 300 and 100.
                        var count2 = endAddress - startAddress > _servo.ServoConfig.OldServoCommands.MechanicalFeatures_PointsCountOneTime ?
                            _servo.ServoConfig.OldServoCommands.MechanicalFeatures_PointsCountOneTime : endAddress - startAddress;

                        var values = _servo.SupportMultiAxies ? 
                            await _servo.MultiAxisProvider.ReadRangeAsync(startAddress, (uint)count2, CurAxis) : 
                            await _servo.ReadRangeAsync(startAddress, (uint)count2);
                        
                        // Values are sign-extended from 16 bits, as in the USB path.
                        values.ForEach(x => { queue.Enqueue((int)(short)x); });

                        // Counts the samples read before the current chunk, from the chunk's start
                        // address; on the first chunk this is 0, and the check below raises it to
                        // 1.
                        var receivedDataCount = (uint)startAddress - _servo.ServoConfig.OldServoCommands.MechanicalFeatures_DataStartCommand.Address;
                        if (receivedDataCount <= 0)
                        {
                            receivedDataCount = 1;
                        }

                        var left = endAddress - startAddress;
                        var timespan = stopwatch.Elapsed;
                        // No estimate is made in the first second, so an early noisy rate does not
                        // show.
                        if (timespan > TimeSpan.FromSeconds(1))
                        {
                            // Progress is never allowed to go backwards on the bar.
                            var progress = receivedDataCount / (double)(endAddress -
                                       _servo.ServoConfig.OldServoCommands.MechanicalFeatures_DataStartCommand.Address);
                            if (progress >= Model.ProgressValue)
                                Model.ProgressValue = progress;
                            // Remaining time is the addresses left times the average milliseconds
                            // per sample. For example, 600 left after 400 samples in 2000 ms gives
                            // 600 × 5 = 3000 ms, which is 3 s.
                            var remainingMilliseconds = left * (timespan.TotalMilliseconds / receivedDataCount);
                            // The first estimate is taken as is. After that the shown seconds only
                            // go down, never up, so the countdown does not jump back.
                            if (count == 0)
                            {
                                leftSeconds = (int)TimeSpan.FromMilliseconds(remainingMilliseconds).TotalSeconds;
                            }
                            else
                            {
                                if (leftSeconds > (int)(TimeSpan.FromMilliseconds(remainingMilliseconds)).TotalSeconds)
                                {
                                    leftSeconds = (int)(TimeSpan.FromMilliseconds(remainingMilliseconds)).TotalSeconds;
                                }
                            }
                            Model.StringTipSwitch = string.Format(_localizationManager.GetString("CollectingDataAndShowTime"),
                                                leftSeconds);
                            count += 1;
                        }
                    }

                    // After all chunks, this axis's servo on/off register is written 0, as in the
                    // USB path.
                    if (_servo.SupportMultiAxies)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                            0, CurAxis);
                    }
                    else
                    {
                        await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                            0);
                    }

                    Model.RawSampleDataArray = queue.ToArray();

                    Model.ProgressValue = 1;
                    await Stop();
                    Model.CurrentMode = Model.MechanicalFeaturesMode;
                    // CurrentMode is recorded before the analysis, as in the USB path.
                    MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to read data.");
                    throw ex;
                }
            }, token);
        }

        /// <summary>
        /// Writes the settings, results and raw U/Y samples as indented XML under
        /// MechFeatAnalyseData, using the tag names OpenData reads back. Only a completed save sets
        /// _bSavedData.
        /// </summary>
        private void SaveData()
        {
            // Saving needs at least one of the two data point models to have data; with neither,
            // the user sees a no-data notice.
            if (!(Model.HasDataPointModel1 || Model.HasDataPointModel2))
            {
                RaiseNotification("NoDataToBeSaved");
                return;
            }

            // The default file name is built from the localized module name plus the motor and
            // servo names.
            var motorName = Model.MotorName;
            SaveFileDialog SD = new SaveFileDialog()
            {
                Filter = "Data Files|*.esvmff|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("Advance_MechanicalFeatures_Data"), motorName, Model.ServoName)
            };

            if (SD.ShowDialog() == true)
            {
                XmlWriterSettings xmlSetting = new XmlWriterSettings();
                xmlSetting.Indent = true;
                xmlSetting.IndentChars = " ";
                XmlWriter xmlWriter = XmlWriter.Create(SD.FileName, xmlSetting);
                xmlWriter.WriteStartElement("MechFeatAnalyseData");

                xmlWriter.WriteElementString("ServoName", Model.ServoName);
                // Values are written with the current culture's ToString, and OpenData parses them
                // with the current culture. A null CutoffGain is written as an empty element,
                // which fails to parse on load.
                xmlWriter.WriteElementString("CutoffFrequency", Model.CutoffFrequency.ToString());
                xmlWriter.WriteElementString("CutoffGain", Model.CutoffGain.ToString());
                xmlWriter.WriteElementString("SmoothValue", Model.SmoothValue.ToString());
                xmlWriter.WriteElementString("CurrentMode", Model.MechanicalFeaturesMode.ToString());
                xmlWriter.WriteElementString("RatedCurrent", Model.RatedCurrent.ToString());
                xmlWriter.WriteElementString("GainColor", Model.GainColor.ToString());
                xmlWriter.WriteElementString("PhaseColor", Model.PhaseColor.ToString());
                xmlWriter.WriteElementString("Amplitude", Model.Amplitude.ToString());
                xmlWriter.WriteElementString("Offset", Model.Offset.ToString());
                xmlWriter.WriteElementString("SamplingPeriod", Model.SamplingPeriod.ToString());
                xmlWriter.WriteElementString("GainMaxY", Model.GainMaxY.ToString());
                xmlWriter.WriteElementString("GainMinY", Model.GainMinY.ToString());
                xmlWriter.WriteElementString("PhaseMaxY", Model.PhaseMaxY.ToString());
                xmlWriter.WriteElementString("PhaseMinY", Model.PhaseMinY.ToString());
                xmlWriter.WriteElementString("FreqTn", Model.FreqTn.ToString());
                xmlWriter.WriteElementString("EtfeOrder", Model.EtfeOrder.ToString());
                xmlWriter.WriteElementString("FreqFs", Model.FreqFs.ToString());

                // Each sample is its own u or y element inside a wrapper; OpenData collects them
                // by tag name in this order.
                xmlWriter.WriteStartElement("UArray");
                foreach (var u in Model.UArray)
                {
                    xmlWriter.WriteElementString("u", u.ToString());
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("YArray");
                foreach (var u in Model.YArray)
                {
                    xmlWriter.WriteElementString("y", u.ToString());
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.Flush();
                xmlWriter.Close();

                _bSavedData = true;
            }
        }

        /// <summary>
        /// Enables this axis's mechanical-feature function and then starts the oscilloscope
        /// capture, in that order. Errors are logged and rethrown so StartSample can stop and
        /// notify the user.
        /// </summary>
        private async Task SendStartSampleCommand()
        {
            try
            {
                if (_servo.SupportMultiAxies)
                {
                    // The function register is per axis and goes through OffsetAddress; the
                    // oscilloscope start/stop register is written at its plain address.
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_StartOrStopFunctionConfigCommand.Address),
                        1, CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 1, CurAxis);
                }
                else
                {
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_StartOrStopFunctionConfigCommand.Address),
                                                   1);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address, 1);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to Send StartSample Command.");
                throw ex;
            }
        }

        /// <summary>
        /// Writes 0 to the oscilloscope start/stop register. Failures are only logged, so Stop
        /// always finishes.
        /// </summary>
        private async Task SendStopCommandAsync()
        {
            try
            {               
                if (_servo.SupportMultiAxies)
                {
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address,
                        0, CurAxis);
                }
                else
                {
                    await
                         _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_StartOrStopCommand.Address,
                                                   0);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send stop command.");
            }
        }

        /// <summary>
        /// Treats the current Model.IsServoOn as the requested state. When turning on is refused,
        /// the flag is set back to false and nothing is written. Otherwise it writes 1 or 0 to the
        /// axis's servo on/off register and then the mode value. Write errors are logged, not
        /// shown.
        /// </summary>
        private async void ToggleServoStatus()
        {
            try
            {
                // The can-servo-on check runs only when switching on; switching off is always
                // written.
                if (Model.IsServoOn)
                {
                    if (_servo.SupportMultiAxies)
                    {
                        if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = Title,
                                Content = _localizationManager.GetString("CannotServoOn")
                            });
                            Model.IsServoOn = false;
                            return;
                        }
                    }
                    else
                    {
                        if (!_servo.CanServoOn)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = Title,
                                Content = _localizationManager.GetString("CannotServoOn")
                            });
                            Model.IsServoOn = false;
                            return;
                        }
                    }

                }

                int servoStatus = Model.IsServoOn ? 1 : 0;
                if (_servo.SupportMultiAxies)
                {
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                       servoStatus, CurAxis);
                    // The mode written is the enum value plus one, so the value 0 is sent as 1.
                    int mode = (int)Model.MechanicalFeaturesMode + 1;
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SettingModeConfigCommand.Address),
                        mode, CurAxis);
                }
                else
                {
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                            servoStatus);
                    int mode = (int)Model.MechanicalFeaturesMode + 1;
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SettingModeConfigCommand.Address),
                        mode);
                }


            }
            catch (Exception ex)
            {
                _logger.Error("Can not Configure Mechanical Feature Setting Mode State {0}", ex.Message);
            }
            // Smooth availability is refreshed on every call, including after a logged failure.
            Model.SmoothVailable = Model.HasDataPointModel1 && Model.HasDataPointModel2;
        }

        /// <summary>
        /// Serial-path setup: writes the mode (enum value plus one), points sample channel 0 at
        /// this axis's sample object, and writes the amplitude, the sampling period, the offset
        /// (Current mode only) and the trigger condition. Errors are logged and rethrown to
        /// StartSample.
        /// </summary>
        private async Task SetConfigParasToServo()
        {
            try
            {
                int settingMode = (int)Model.MechanicalFeaturesMode + 1;

                if (_servo.SupportMultiAxies)
                {
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SettingModeConfigCommand.Address),
                                                settingMode, CurAxis);
                    // Sample parameter 0 takes the axis-offset address of the sample object config
                    // data as its value, so the capture reads that axis.
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                                               (int)OffsetAddress((uint)_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleObjectConfigData), CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_AmplitudeConfigCommand.Address),
                        Model.Amplitude, CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address, Model.SamplingPeriod, CurAxis);
                    // The offset is written only in Current mode; in other modes the register
                    // keeps its previous value.
                    if ((int)Model.MechanicalFeaturesMode == (int)MechanicalFeaturesMode.Current)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_OffsetConfigCommand.Address),
                            Model.Offset, CurAxis);
                    }

                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address,
                                              Model.TriggerCondition, CurAxis); //start as soon as possible.
                }
                else
                {
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SettingModeConfigCommand.Address),
                                                settingMode);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                                               (int)OffsetAddress((uint)_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleObjectConfigData));
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_AmplitudeConfigCommand.Address),
                        Model.Amplitude);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address, Model.SamplingPeriod);
                    if ((int)Model.MechanicalFeaturesMode == (int)MechanicalFeaturesMode.Current)
                    {
                        await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_OffsetConfigCommand.Address),
                            Model.Offset);
                    }

                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address,
                                              Model.TriggerCondition); //start as soon as possible.
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to Set Mechanical ConfigParas To Servo.");
                throw ex;
            }
        }

        /// <summary>
        /// USB-path setup: writes amplitude, sampling period and, in Current mode, offset. In other
        /// modes it reads FreqTn from the drive instead. It then reads FreqFs and EtfeOrder from
        /// the drive, sets the trigger, and picks the capture channels for that order. The mode
        /// register is not written here; ToggleServoStatus writes it when the servo is switched on.
        /// </summary>
        private async Task SetConfigParasToServoUsb()
        {
            try
            {
                if (_servo.SupportMultiAxies)
                {
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_AmplitudeConfigCommand.Address),
                       Model.Amplitude, CurAxis);
                    await _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address,
                                              Model.SamplingPeriod, CurAxis);
                    if ((int)Model.MechanicalFeaturesMode == (int)MechanicalFeaturesMode.Current)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_OffsetConfigCommand.Address),
                                                Model.Offset, CurAxis);
                    }
                    else
                    {
                        // FreqTn is stored in the drive as two 16-bit registers. The high and low
                        // halves are joined into one 32-bit float.
                        int lowFreqTn = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_LowFreqTnCommand, CurAxis);
                        int highFreqTn = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_HighFreqTnCommand, CurAxis);
                        Model.FreqTn = Methods.CombineTwo16BitsToFloat32((ushort)highFreqTn, (ushort)lowFreqTn);
                    }

                    // FreqFs and EtfeOrder come from the drive here; the analysis and
                    // ReadDataUsbAsync later branch on EtfeOrder.
                    Model.FreqFs = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleFrequencyCommand, CurAxis);
                    Model.EtfeOrder = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_EtfeOrderCommand, CurAxis);

                    await
                        _servo.MultiAxisProvider.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address,
                                                  Model.TriggerCondition, CurAxis); //start as soon as possible.

                    // Order 13 captures two channels, U on parameter 0 and Y on parameter 1, which
                    // is why ReadDataUsbAsync de-interleaves them. Order 14 captures only Y on
                    // parameter 0. Any other order leaves the channel settings unchanged.
                    if (Model.EtfeOrder == 13)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(
                            _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                            (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataU13OrderCommand.Address), CurAxis);
                        await _servo.MultiAxisProvider.WriteAsync(
                            _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address,
                            (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataY13OrderCommand.Address), CurAxis);
                    }
                    else if (Model.EtfeOrder == 14)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(
                            _servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                            (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataY14OrderCommand.Address), CurAxis);
                    }
                }
                else
                {
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_AmplitudeConfigCommand.Address),
                                                Model.Amplitude);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SamplePeriodCommand.Address,
                                              Model.SamplingPeriod);
                    if ((int)Model.MechanicalFeaturesMode == (int)MechanicalFeaturesMode.Current)
                    {
                        await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_OffsetConfigCommand.Address),
                                                Model.Offset);
                    }
                    else
                    {
                        int lowFreqTn = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_LowFreqTnCommand);
                        int highFreqTn = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_HighFreqTnCommand);
                        Model.FreqTn = Methods.CombineTwo16BitsToFloat32((ushort)highFreqTn, (ushort)lowFreqTn);
                    }

                    Model.FreqFs = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_SampleFrequencyCommand);
                    Model.EtfeOrder = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_EtfeOrderCommand);

                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerModeCommand.Address,
                                              Model.TriggerCondition); //start as soon as possible.

                    if (Model.EtfeOrder == 13)
                    {
                        await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                                               (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataU13OrderCommand.Address));
                        await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address,
                            (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataY13OrderCommand.Address));
                    }
                    else if (Model.EtfeOrder == 14)
                    {
                        await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                            (int)OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_FreqDataY14OrderCommand.Address));
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to Set Mechanical ConfigParas To Servo.");
                throw ex;
            }
        }

        /// <summary>
        /// Reruns the analysis on the stored U/Y samples with the current SmoothValue, behind the
        /// busy mask. It refuses when the selected mode differs from the mode the data were
        /// captured in, and does nothing unless smoothing is available, SmoothValue is at least 0
        /// and no smooth is already running.
        /// </summary>
        private async void Smooth_Command_OnExecute()
        {
            try
            {
                if (Model.CurrentMode != Model.MechanicalFeaturesMode)
                {
                    RaiseNotification("Advance_MechanicalFeatures_SmoothUnderWrongMode");
                    return;
                }

                if (Model.SmoothVailable)
                {
                    if (Model.SmoothValue >= 0 && !Model.SmoothOperation)
                    {
                        Model.StringTipSwitch = _localizationManager.GetString("Advance_MechanicalFeatures_Smoothing");
                        Model.Start();//遮罩开始

                        await Task.Run(() =>
                        {
                            // SmoothOperation blocks a second smooth from starting while this one
                            // runs on the worker thread.
                            Model.SmoothOperation = true;
                            //Erase the Drawing area
                            Model.Erase();
                            MechanicalFeatureAlgorithm(Model.UArray, Model.YArray, Model.SmoothValue);
                            Model.SmoothOperation = false;
                        });
                    }
                }

                // Even when no smooth ran, the data are marked unsaved and the mask is cleared.
                _bSavedData = false;
                Model.Stop();
            }
            catch
            {
                Model.Stop();
            }
        }

        /// <summary>
        /// Runs ExecuteStart through the servo's ExecuteSampling. When that returns false, the user
        /// is told the device is already sampling, and a servo this module switched on is switched
        /// off again.
        /// </summary>
        private async void StartCommand_OnExecute()
        {
            // Ignores a second press while the first one is still awaiting ExecuteSampling.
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

                if (Model.IsServoOn)
                {
                    if (_servo.SupportMultiAxies)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(
                           OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address),
                           0, CurAxis);
                    }
                    else
                    {
                        await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0);
                    }
                }

                Model.IsServoOn = false;
            }

            // Cleared after every attempt, so the next press is accepted once the first finishes.
            _isDoubleClick = false;
        }

        /// <summary>
        /// Updates the axis label from the sampling period, then starts sampling only when no run
        /// is active and this module has the servo on. _started is cleared on every exit path.
        /// </summary>
        private async Task ExecuteStart()
        {
            //按下启动按钮全局条件更改，统一在Model.Start()中控制
            Model.ChangeAxisMaxLabel(Model.SamplingPeriod);
            // A second call while a run is active returns at once, after the axis label update
            // above.
            if (_started)
            {
                return;
            }

            _started = true;
            if (!Model.IsServoOn)
            {
                _started = false;
                return;
            }

            await StartSample();
            _started = false;
        }

        /// <summary>
        /// Resets the progress display and the save flag, and replaces the cancellation source. It
        /// writes the configuration for the servo type, sends the start command and then waits in
        /// the polling loop until it is cancelled. A cancellation ends quietly; any other failure
        /// is logged, shown to the user and followed by Stop.
        /// </summary>
        private async Task StartSample()
        {
            // The mask and progress UI are started before any drive write, so the user sees the
            // run begin at once.
            Model.Start();
            // Model.Motor must not be null here; it is set by OnLoaded.
            Model.MotorName = _servo.AxisCount > 1 ? Model.Motor.ToString() : Model.Motor.Name;
            Model.ServoName = _servo.Name;
            Model.LeftSeconds = null;
            Model.ProgressValue = 0;
            _prepSample = _localizationManager.GetString("PreparingForSample");
            _sampleTip = _localizationManager.GetString("CollectingDataAndShowTime");
            Model.StringTipSwitch = _prepSample;
            _bSavedData = false;
            Model.DrawProgressBarStyle = "Visible";
            Model.IsOfflineData = false;
            // Cancelling the old source first ends any read loop still running from a previous run
            // before the new token is created.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            try
            {
                // Set for the duration of the drive writes and reset in finally, whatever the
                // outcome.
                Model.IsCurrentModuleSampling = true;//震动器命令写入时防干扰

                // USB drives first get 0 written to register 4151 and then the USB setup; serial
                // drives get the serial setup. Other servo types skip configuration but still get
                // the start command.
                if (_servo is USBServo)
                {
                    if (_servo.SupportMultiAxies)
                    {
                      await _servo.MultiAxisProvider.WriteAsync(4151, 0, CurAxis);
                    }
                    else
                    {
                       await _servo.WriteAsync(4151, 0);
                    }
                    
                    await SetConfigParasToServoUsb();
                }
                else if (_servo is SerialServo)
                {
                    await SetConfigParasToServo();
                }
                // The start command is sent only after configuration, so the capture uses the new
                // settings.
                await SendStartSampleCommand();//伺服开启时，才发送采样命令
                // Awaits until the token is cancelled, which happens when Stop runs after the data
                // are read, or on a user stop.
                await CheckIfDataAvailable(_cts.Token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot start mechanical feature, with error message {0}", ex.Message);
                RaiseNotification("FailedToReadSampleData");
                // On failure, Stop clears the run state, cancels any polling and sends the stop
                // command.
                await Stop();
            }
            finally
            {
                // Reset even when the run fails or is cancelled.
                Model.IsCurrentModuleSampling = false;
            }
            Model.SmoothVailable = Model.HasDataPointModel1 && Model.HasDataPointModel2;
        }

        /// <summary>
        /// Common stop: clears the run flag and servo-on state, removes the mask, cancels _cts and
        /// sends the oscilloscope stop command, then refreshes smooth availability. The read
        /// methods call it after a capture, and the stop command calls it too.
        /// </summary>
        private async Task Stop()
        {
            _started = false;

            Model.IsServoOn = false;
            Model.Stop();
            // Cancelling here ends CheckIfDataAvailable's loop; a read method that awaits Stop is
            // then already past its own cancellation checks.
            await StopAsync();
            Model.SmoothVailable = Model.HasDataPointModel1 && Model.HasDataPointModel2;
        }

        /// <summary>
        /// The composite disconnect command may pass a servo as the parameter; events for other
        /// servos are ignored. A null parameter, as from the stop button, always stops.
        /// </summary>
        private async void Stop_Command_OnExecute(object obj = null)
        {
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }

            Model.ProgressValue = 0;
            Model.LeftSeconds = null;

            // This axis's servo on/off register is written 0 only if this module switched it on;
            // Stop then resets everything else.
            if (Model.IsServoOn)
            {
                if (_servo.SupportMultiAxies)
                {
                    await _servo.MultiAxisProvider.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0, CurAxis);
                }
                else
                {
                    await _servo.WriteAsync(OffsetAddress(_servo.ServoConfig.OldServoCommands.MechanicalFeatures_ServoOnOrOffConfigCommand.Address), 0);
                }
            }
            await Stop();
        }

        /// <summary>
        /// Cancels the current run's token first, then tells the drive to stop capturing.
        /// </summary>
        private async Task StopAsync()
        {
            _cts?.Cancel();
            await SendStopCommandAsync();
        }

        private void RaiseNotification(string messageKey)
        {
            _interactionRequest.Raise(new Notification
            {
                Title = Title,
                Content = _localizationManager.GetString(messageKey)
            });
        }

        /// <summary>
        /// Maps a base register address to this motor's axis. For example, a base of 0x300 with
        /// axis number 2 and a stride of 0x100 gives 0x500. Needs Model.Motor to be set.
        /// </summary>
        private uint OffsetAddress(uint address)
        {
            return address + (uint)Model.Motor.AxisNumber * _axisAddressOffset;
        }

        /// <summary>
        /// Called before the servo-on toggle takes effect. It checks only a switch-on request
        /// (IsServoOn still false): if the axis or drive cannot be switched on, it tells the user
        /// with the servo's name and returns false. A switch-off request always returns true.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            bool res = true;
            if (_servo.SupportMultiAxies)
            {
                if (!Model.IsServoOn && !_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    res = false;
                }
            }
            else
            {
                if (!Model.IsServoOn && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    res = false;
                }
            }
            return res;
        }
    }
}
