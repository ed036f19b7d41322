/*
 * Drives a step-by-step setup guide for the currently selected servo drive, including linear-motor
 * and direct-drive variants. On creation it reads a fixed set of drive parameters and, for
 * linear-motor types, also fills a group of attribute-tagged parameter properties through
 * reflection. Apply commands write those values back to the drive. A wiring diagnosis routine
 * starts on the drive, polls its status until it reports completion, and tells the user the
 * result. Navigation commands load helper views into regions whose names are made unique for each
 * instance. OnClosing tears down those regions, the command registration and the event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Functions.Views;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Attributes;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using NLog;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Extensions;
using System.Collections.ObjectModel;
using Prism.Commands;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Prism.Ioc;
using Prism.Events;
using IXDELIA.PriraDex.Models.DataModels;
using System.Reflection;
using Prism.Mvvm;
using IXDELIA.PriraDex.Models;
using System.Windows.Navigation;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Operation.Views;
using IXDELIA.PriraDex.Monitor.Views;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Utility.Commands;

namespace IXDELIA.PriraDex.Functions.ViewModels
{

    /// <summary>
    /// 设置引导视图模型
    /// </summary>
    public class GuideViewModel : DocumentViewModel
    {
        #region Fields

        /// <summary>
        /// Resolved from the container in the constructor and used for every failure log in this
        /// class.
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// Static, so the flag is shared by every GuideViewModel instance rather than held per
        /// instance; the constructor sets it to true.
        /// </summary>
        protected static bool _isOpended;
        /// <summary>
        /// Region name for the encoder settings view; a GUID suffix keeps it distinct when several
        /// guide documents are open at once.
        /// </summary>
        private string _encoderRegionName;

        /// <summary>
        /// Current guide step. NavigateToSelect uses 1, 10 and 11 to load helper views, and
        /// InitialParamters sets it to 4 for linear-motor drives.
        /// </summary>
        private int _selectedIndex;
        private int _overtravelSettingsValue;
        private int _motorRotationAngle;
        private bool _isBusy;
        /// <summary>
        /// Replaced on every diagnosis start; Stop cancels whichever source is current, which ends
        /// the polling loop at its next check.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Index into OvertravelSettings; its property setter writes the matching bit pattern into
        /// Pn000.S1 and Pn000.S2.
        /// </summary>
        private int _selectedOvertravelSettingsIndex;

        /// <summary>
        /// Whole-word parameters, as opposed to their sub-field properties; the apply methods write
        /// these words to the drive as two 16-bit halves.
        /// </summary>
        private Parameter _pn000;
        private Parameter _pn001;
        private Parameter _pn003;
        private Parameter _pn004;

        /// <summary>
        /// Backing fields for the attribute-tagged properties. InitialParamters assigns them by
        /// parsing the digits out of each property name.
        /// </summary>
        private Parameter _pn812;
        private Parameter _pn832;
        private Parameter _pn815;
        private Parameter _pn813;
        private Parameter _pn810;
        private Parameter _pn814;
        private Parameter _pn323;
        private Parameter _pn827;
        private Parameter _pn828;
        private Parameter _pn829;
        private Parameter _pn831;
        private Parameter _pn216;
        private Parameter _pn215;
        private Parameter _pn221;
        private Parameter _pn217;
        private Parameter _pn209;
        private Parameter _pn219;
        private Parameter _pn220;
        private Parameter _pn218;
        private Parameter _pn805;
        private Parameter _pn877;


        /// <summary>
        /// Raised for confirmations, errors and the abnormal diagnosis result.
        /// </summary>
        private InteractionRequest<Notification> _interactionRequest = new InteractionRequest<Notification>();
        /// <summary>
        /// Used only for the normal diagnosis result, so the view can handle that outcome apart
        /// from the other messages.
        /// </summary>
        private InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();
        /// <summary>
        /// Guards the test-and-clear of IsBusy, so only one of the stop path and the completion
        /// path writes the stop command to the drive.
        /// </summary>
        private object _guideLock = new object();

        /// <summary>
        /// Fixed note shown with the motor parameters, exposed through MotorParameterIllustrator.
        /// </summary>
        private string _motorParameterIllustrator = "(1)以上参数在Fn001恢复出厂值操作后不会改变；\r\n(2)使用一台驱动器切换适配其他型号直线电机时，务必将以上参数重新设置；\r\n(3)以上参数修改后必须对伺服重新上电后才能生效。";

        /// <summary>
        /// Fixed note describing the three magnetic pole detection modes, exposed through
        /// MagnetPloeCheckIllustrateText.
        /// </summary>
        private string _magnetPloeCheckIllustrateText = "0：第一次SON执行磁极检测。\r\n1：第一次检测到P-DET信号上升沿后执行磁极检测。\r\n2：使用总线对象触发执行磁极检测。";

        /// <summary>
        /// Region names for the programmable JOG view and the oscilloscope view; like the encoder
        /// region, each gets a GUID and, with two or more motors, the selected motor's name.
        /// </summary>
        private string _pjogRegionName;
        private string _monitroRegionName;
        #endregion

        #region Constructors

        public GuideViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            // Binds this document to whichever servo the provider reports as current at
            // construction time; OnConnect can later swap in a fresh instance of the same servo.
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            var servos = _containerProvider.Resolve<List<IServo>>();
            var regionManager = containerProvider.Resolve<IRegionManager>();
            _logger = containerProvider.Resolve<Logger>();

            _servoName = _servo.Name;

            // Example: a GUID g gives "EnCoderSettings_g", and with two or more motors the
            // selected motor's name is appended to it.
            _encoderRegionName = "EnCoderSettings_" + Guid.NewGuid().ToString();

            // First throws when no motor is marked Selected, so a multi-motor servo must have a
            // selection before this view model is built.
            if (_servo.Motors.Count() >= 2)
            {
                _encoderRegionName += _servo.Motors.First(s => s.Selected).Name;
            }

            TitleKey = "Functions_Guide";
            Icon = XamlEnum.license;

            _pjogRegionName = "PJOGRegion_" + Guid.NewGuid().ToString();

            if (_servo.Motors.Count() >= 2)
            {
                _pjogRegionName += _servo.Motors.First(s => s.Selected).Name;
            }

            _monitroRegionName = "MonitorStartRegion_" + Guid.NewGuid().ToString();

            if (_servo.Motors.Count() >= 2)
            {
                _monitroRegionName += _servo.Motors.First(s => s.Selected).Name;
            }


            // Each option list holds strings that the view shows as choices; position in the list
            // is the selected value.
            ServoOnSettings = new List<string>
            {
               "UseExternSON","NotUseExternSON"
            };

            RotationDirectionSettings = new List<string>
            {
                "CCW","CW"
            }; 
            
            RotationDirectionSettings_Line = new List<string>
            {
                "CCW_L","CW_L"
            };



            // Order matches ConfigSelectedOvertravelSettings: index 0 means S1=1 and S2=1, 1 means
            // S1=1 and S2=0, 2 means S1=0 and S2=1, and 3 means both 0.
            OvertravelSettings = new List<string>
            {
                "POTsNOTs","POTsNOTo","POToNOTs","POToNOTo"
            };

            SonGr1StopModes = new List<string>
            {
                "Pn003S0V0","Pn003S0V1","Pn003S0V2"
            };

            OvertravelStopModes = new List<string>
            {
                "Pn003S1V0","Pn003S1V1","Pn003S1V2","Pn003S1V3"
            };

            Gr2StopModes = new List<string>
            {
                "Pn004S0V0","Pn004S0V1","Pn004S0V2","Pn004S0V3","Pn004S0V4","Pn004S0V5"
            };

            // ObservableCollection rather than List, so removing entries below for direct-drive
            // servos updates any bound control.
            EncoderTypeSettings=new ObservableCollection<string>
            {
               "Pn209V0","Pn209V1"
            };

            MaganetCheckTypeSettings = new ObservableCollection<string>
            { "Liner_Pn218V0","Liner_Pn218V1","Liner_Pn218V2"};

            MotorTypes = new ObservableCollection<string>()
            {
                "Liner_Motor","DD_Motor"
            };

            EncoderTypes = new ObservableCollection<string>()
            {
                "ABZ","Biss_C", "Tamakawa"
            };

            // For a direct-drive servo the magnetic check list keeps "Liner_Pn218V0" and
            // "Liner_Pn218V1", and the encoder type list keeps only "Pn209V0".
            if (_servo.GetLineMotorServoType() == (int)LineMotorServoType.DirectDriverMotor)
            {
                MaganetCheckTypeSettings.RemoveAt(2);
                EncoderTypeSettings.RemoveAt(1);
            }



            // Captured once; NavigateToSelect uses it to pick the JOG view.
            LineMotorServoType = (LineMotorServoType)_servo.GetLineMotorServoType();
            NavigateToSelectCommand = new DelegateCommand<object>(NavigateToSelect);
            StartDiagnoseCommand = new DelegateCommand(StartDiagnose);
            StopDiagnoseCommand = new DelegateCommand(Stop);

            // Registered so a disconnect also runs StopDiagnoseCommand and ends a running
            // diagnosis; OnClosing unregisters it.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopDiagnoseCommand);

            ApplyServoOnSettingsCommand = new DelegateCommand(ApplyServoOnSettingsAsync);
            ApplyStopModeSettingsCommand = new DelegateCommand(ApplyStopModeSettingsAsync);

            // Async void and not awaited: the constructor returns after the first await inside, so
            // the parameter properties stay null until loading finishes.
            InitialParamters();
            // Keeps _servo current across reconnects; OnClosing unsubscribes.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(this.OnConnect);

            //电机参数设置
            ApplyMotorParameterCommand = new DelegateCommand(ApplyMotorParameterAsync);

            //增量式编码器信息设置
            ApplyEncoderParameterCommand = new DelegateCommand(ApplyEncoderParameterAsync);

            //磁极检测设置
            ApplyMagneticCheckCommand = new DelegateCommand(ApplyMagneticCheckAsync);

            // Marks that a guide has been opened, for any caller that reads the shared static
            // flag.
            IsOpended = true;
        }

        /// <summary>
        /// 应用磁极检测参数
        /// </summary>
        private async void ApplyMagneticCheckAsync()
        {
            // Async void wrapper so a DelegateCommand can run the shared Task-based writer; the
            // motor and encoder wrappers do the same for their groups.
            await ApplyLinerParameter(ParameterType.MagneticCheck);
        }


        /// <summary>
        /// 应用编码器参数
        /// </summary>
        private async void ApplyEncoderParameterAsync()
        {
            await ApplyLinerParameter(ParameterType.EncoderInfo);
        }

        /// <summary>
        /// Writes every parameter property whose attribute matches the requested group and whose
        /// servo type mask overlaps the drive's type. It finds them by reflecting over this
        /// object's public properties, so a new parameter joins a group just by carrying the
        /// attribute.
        /// </summary>
        private async Task ApplyLinerParameter(ParameterType type)
        {
            // Each write sits in its own try block, so one failing parameter is logged and the
            // loop goes on to the rest.
            foreach (var property in this.GetType().GetProperties())
            {
                Parameter para = null;
                var attrib = property.GetCustomAttribute<LinerParameteroAttribute>();

                if (attrib != null && attrib.Type == type)
                {
                    // Properties not yet filled by InitialParamters are null here and are skipped
                    // by the check below.
                    para = property.GetValue(this) as Parameter;
                    LineMotorServoType servoType = (LineMotorServoType)_servo.GetLineMotorServoType();
                    // Bitwise overlap test. Example: Pn220 carries All & ~LinearSpool, so on a
                    // LinearSpool drive the AND is 0 and Pn220 is not written.
                    if ((servoType & attrib.ServoType) != 0 && para != null)
                    {
                        try
                        {
                            // A null Value throws here and is caught below; the value is cast to
                            // int before download, and the target is the current axis.
                            await _servo.MultiAxisProvider.Download(para.PrimaryNo, (int)para.Value.Value, CurAxis);
                        }
                        catch (Exception ex)
                        {
                            if (para != null)
                            {
                                // Logs only the primary number and message and does not notify the
                                // user.
                                _logger.Error($"failed to write parameter {para.PrimaryNo}" + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 应用电机参数
        /// </summary>
        private async void ApplyMotorParameterAsync()
        {
            await ApplyLinerParameter(ParameterType.Motor);
        }


        /// <summary>
        /// Reacts only when the connected servo equals this document's servo; the reference is
        /// replaced with the event's instance before SetSonEnabled runs.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;

                SetSonEnabled(args);
            }
        }

        /// <summary>
        /// 应用停机模式设置
        /// </summary>
        private async void ApplyStopModeSettingsAsync()
        {
            // Pn003 is written before Pn004; if the first write throws, the second is skipped and
            // the user sees the FailedToApply notification.
            try
            {
                await WriteParamterValueAsync(_pn003);
                await WriteParamterValueAsync(_pn004);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to apply stop mode settings.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToApply") });
            }
        }

        /// <summary>
        /// 应用伺服使能
        /// </summary>
        private async void ApplyServoOnSettingsAsync()
        {
            // Same order rule as the stop mode apply: Pn000, then Pn001, stopping at the first
            // exception.
            try
            {
                await WriteParamterValueAsync(_pn000);
                await WriteParamterValueAsync(_pn001);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to apply servo-on settings.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToApply") });
            }
        }

        /// <summary>
        /// 向驱动器写入参数值
        /// </summary>
        /// <param name="parameter">要写入值的参数</param>
        private async Task WriteParamterValueAsync(Parameter parameter)
        {
            // A parameter without a value is skipped with a warning instead of being written.
            if (!parameter.Value.HasValue)
            {
                _logger.Warn($"Pn{parameter.PrimaryNo}.{parameter.SubNo} value is null.");
                return;
            }

            // The value is split into two words: GetLow16Bit's result goes to Address and
            // GetHigh16Bit's to Address + 1.
            var low16Bit = parameter.Value.Value.GetLow16Bit();
            var high16bit = parameter.Value.Value.GetHigh16Bit();
            List<Tuple<uint, int>> values = new List<Tuple<uint, int>>()
            {
                 new Tuple<uint,int>((uint)parameter.Address ,low16Bit),
                 new Tuple<uint,int>((uint)(parameter.Address+1),high16bit) ,
            };

            // Both words go in one range write to the current axis, under a new token source that
            // nothing cancels.
            await _servo.MultiAxisProvider.WriteRangeAsync(values, new CancellationTokenSource(),CurAxis);
        }

        /// <summary>
        /// 停止诊断
        /// </summary>
        private async void Stop()
        {
            // Async void wrapper used by StopDiagnoseCommand and by OnClosing, which does not wait
            // for it.
            await StopDiagnosisAsync();
        }

        /// <summary>
        /// 停止诊断
        /// </summary>
        private async Task StopDiagnosisAsync()
        {
            bool needStopDiagnosis = false;
            // Cancel first so the polling loop in StartDiagnose exits at its next check even if
            // the stop write below is skipped.
            _tokenSource?.Cancel();

            // Test-and-clear under the lock: if the completion path in StartDiagnose has already
            // cleared IsBusy, no second stop command is sent.
            lock (_guideLock)
            {
                if (IsBusy)
                {
                    IsBusy = false;
                    needStopDiagnosis = true;
                }
            }

            // The drive write runs outside the lock, since awaiting inside a lock statement is not
            // allowed.
            if (needStopDiagnosis)
            {
                await StopDiagnosis();
            }
        }

        /// <summary>
        /// 停止诊断
        /// </summary>
        /// <returns></returns>
        private async Task StopDiagnosis()
        {
            try
            {
                // Writes 0 to register 0x1600 on the current axis, the counterpart of the 1
                // written to start; failures are only logged.
                await _servo.MultiAxisProvider.WriteAsync(0x1600, 0, CurAxis);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to stop diagnosis.");
            }

        }

        /// <summary>
        /// 开始诊断
        /// </summary>
        private async void StartDiagnose()
        {
            // The two branches run the same sequence; the single-axis one uses the servo's own
            // read and write calls, and the multi-axis one adds CurAxis to each call.
            if (!_servo.SupportMultiAxies)
            {
                // Bails out with a CannotServoOn message that has the servo name formatted in.
                if (!_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(this.TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return;
                }

                // A fresh token each run, so an earlier cancel does not affect a new diagnosis.
                _tokenSource = new CancellationTokenSource();

                try
                {
                    var confirmation = new Confirmation
                    {
                        Title = _localizationManager.GetString(this.TitleKey),
                        Content = _localizationManager.GetString("Functions_Guide_ConfirmLineConnectStatus")
                    };
                    // Confirmed is read right after Raise; the diagnosis goes on only if the user
                    // confirms.
                    _interactionRequest.Raise(confirmation);

                    if (!confirmation.Confirmed)
                    {
                        return;
                    }

                    // Gate one: bits 11 to 14 of register 0xF01 must equal 3. Example: 0x1800
                    // shifted right by 11 is 3, masked with 0xF stays 3, so it passes; 0x0800
                    // gives 1 and fails.
                    bool canStartDiagnosis = ((await _servo.ReadAsync(0xF01) >> 11) & 0xF) == 0x3;

                    if (canStartDiagnosis)
                    {
                        // Gate two, checked only when gate one passes: register 0x1334 must read
                        // 0.
                        canStartDiagnosis = (await _servo.ReadAsync(0x1334)) == 0;
                    }

                    if (!canStartDiagnosis)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(this.TitleKey),
                            Content = _localizationManager.GetString("CannotStartDiagnosis")
                        });
                        return;
                    }

                    // IsBusy is set before the start write, so a Stop issued from here on sends
                    // the stop command.
                    IsBusy = true;
                    // Writing 1 to 0x1600 starts the run; StopDiagnosis writes 0 to end it.
                    await _servo.WriteAsync(0x1600, 1);

                    // Polls roughly every millisecond until the status reports completion,
                    // cancellation is seen, or a read throws.
                    while (true)
                    {
                        // Cancellation returns without sending a stop here, because
                        // StopDiagnosisAsync has already handled that.
                        if (_tokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        // Each pass publishes the value of register 0x1601 through
                        // MotorRotationAngle for the view to show.
                        MotorRotationAngle = await _servo.ReadAsync(0x1601);
                        int status = await _servo.ReadAsync(0x1602);


                        // Completion is signalled when GetNumberBit returns 1 for index 0 of the
                        // 16-bit status read from 0x1602.
                        if (((uint)status).GetNumberBit(0, 16) == 1)
                        {
                            bool needStopDiagnosis = false;

                            // Same guarded test-and-clear as StopDiagnosisAsync, so a concurrent
                            // Stop and this completion write the stop command only once.
                            lock (_guideLock)
                            {
                                if (IsBusy)
                                {
                                    IsBusy = false;
                                    needStopDiagnosis = true;
                                }
                            }

                            if (needStopDiagnosis)
                            {
                                await StopDiagnosis();
                            }

                            // Index 1 of the same status word picks the result: 1 raises the
                            // power-line abnormal message on the main request, otherwise the
                            // normal message goes out on the separate request.
                            if (((uint)status).GetNumberBit(1, 16) == 1)
                            {
                                _interactionRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(this.TitleKey),
                                    Content = _localizationManager.GetString("Functions_Guide_PowerLineAbnormal")
                                });
                            }
                            else
                            {
                                _interactionNormalRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(this.TitleKey),
                                    Content = _localizationManager.GetString("Functions_Guide_Normal")
                                });
                            }

                            return;
                        }

                        // The 1 ms delay yields between reads and gives the cancellation check a
                        // chance to run.
                        await Task.Delay(1);
                    }


                }
                catch (Exception ex)
                {
                    // Any read or write failure ends the run with a log entry only; the user gets
                    // no notification.
                    _logger.Error(ex, "Failed to diagnosis.");
                }
            }
            else
            {
                // Multi-axis version of the same flow; the servo-on check is made for CurAxis
                // only.
                if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(this.TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    return;
                }

                // From here on the steps match the single-axis branch, with CurAxis passed to each
                // read and write.
                _tokenSource = new CancellationTokenSource();

                try
                {
                    var confirmation = new Confirmation
                    {
                        Title = _localizationManager.GetString(this.TitleKey),
                        Content = _localizationManager.GetString("Functions_Guide_ConfirmLineConnectStatus")
                    };
                    _interactionRequest.Raise(confirmation);

                    if (!confirmation.Confirmed)
                    {
                        return;
                    }

                    // Same bit 11 to 14 gate as the single-axis branch, read from the current
                    // axis.
                    bool canStartDiagnosis = ((await _servo.MultiAxisProvider.ReadAsync(0xF01, CurAxis) >> 11) & 0xF) == 0x3;

                    if (canStartDiagnosis)
                    {
                        canStartDiagnosis = (await _servo.MultiAxisProvider.ReadAsync(0x1334, CurAxis)) == 0;
                    }

                    if (!canStartDiagnosis)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(this.TitleKey),
                            Content = _localizationManager.GetString("CannotStartDiagnosis")
                        });
                        return;
                    }

                    IsBusy = true;
                    // Starts the run on the current axis, matching the axis StopDiagnosis writes
                    // to.
                    await _servo.MultiAxisProvider.WriteAsync(0x1600, 1, CurAxis);

                    while (true)
                    {
                        if (_tokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        MotorRotationAngle = await _servo.MultiAxisProvider.ReadAsync(0x1601, CurAxis);
                        int status = await _servo.MultiAxisProvider.ReadAsync(0x1602, CurAxis);


                        // Same completion and result decoding as the single-axis loop.
                        if (((uint)status).GetNumberBit(0, 16) == 1)
                        {
                            bool needStopDiagnosis = false;

                            lock (_guideLock)
                            {
                                if (IsBusy)
                                {
                                    IsBusy = false;
                                    needStopDiagnosis = true;
                                }
                            }

                            if (needStopDiagnosis)
                            {
                                await StopDiagnosis();
                            }

                            if (((uint)status).GetNumberBit(1, 16) == 1)
                            {
                                _interactionRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(this.TitleKey),
                                    Content = _localizationManager.GetString("Functions_Guide_PowerLineAbnormal")
                                });
                            }
                            else
                            {
                                _interactionNormalRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(this.TitleKey),
                                    Content = _localizationManager.GetString("Functions_Guide_Normal")
                                });
                            }

                            return;
                        }

                        await Task.Delay(1);
                    }


                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to diagnosis.");
                }

            }

        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        private async void InitialParamters()
        {
            // One outer try: if any required parameter is missing, First throws and everything
            // after that point is skipped, with one log line.
            try
            {
                // Writes the fixed value 2008 to the device's user password address before any
                // parameter is read.
                await _servo.WriteAsync(_servo.Address.Device_UserPwdAddress, 2008);
                List<Parameter> parameters = new List<Parameter>();

                // The parameter list is built from the servo number and the servo itself.
                parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(_servo.ServoNumber.ToString(), _servo);


                // Links each parameter to its sub-field entries, which the lookups below depend on
                // (whole words have no SubNo, sub-fields do).
                parameters.LinkParentAndChildren();

                // Whole-word entries match PrimaryNo with no SubNo; sub-field entries match
                // PrimaryNo plus SubNo, for example Pn000 S1 is PrimaryNo 0 with SubNo 1.
                _pn000 = parameters.First(p => p.PrimaryNo == 0 && !p.SubNo.HasValue);
                _pn001 = parameters.First(p => p.PrimaryNo == 1 && !p.SubNo.HasValue);
                Pn000s0 = parameters.First(p => p.PrimaryNo == 0 && p.SubNo == 0);
                Pn000s1 = parameters.First(p => p.PrimaryNo == 0 && p.SubNo == 1);
                Pn000s2 = parameters.First(p => p.PrimaryNo == 0 && p.SubNo == 2);

                Pn001s0 = parameters.First(p => p.PrimaryNo == 1 && p.SubNo == 0);

                // Values are uploaded for the whole words only; these single-axis uploads do not
                // pass CurAxis.
                _pn000.Value = await _servo.Upload(_pn000);
                _pn001.Value = await _servo.Upload(_pn001);

                _pn003 = parameters.First(p => p.PrimaryNo == 3 && !p.SubNo.HasValue);
                _pn004 = parameters.First(p => p.PrimaryNo == 4 && !p.SubNo.HasValue);
                Pn003S0 = parameters.First(p => p.PrimaryNo == 3 && p.SubNo == 0);
                Pn003S1 = parameters.First(p => p.PrimaryNo == 3 && p.SubNo == 1);
                Pn004S0 = parameters.First(p => p.PrimaryNo == 4 && p.SubNo == 0);

                _pn003.Value = await _servo.Upload(_pn003);
                _pn004.Value = await _servo.Upload(_pn004);

                // Non-linear drives stop after wiring Pn877 and the overtravel selection; Pn877
                // gets no uploaded value on this path.
                if (!_servo.IsLinearMotorType())
                {
                    Pn877 = parameters.First(p => p.PrimaryNo == 877);

                    //配置正负驱动禁止输入设置的选中值。
                    ConfigSelectedOvertravelSettings();

                    // The early return skips the attribute-driven loading below.
                    return;
                }

                //如果是直线电机配置禁止输入信号
                SelectedIndex = 4;
                // Runs after Pn000 is uploaded, so the selection follows the S1 and S2 values read
                // from the drive.
                ConfigSelectedOvertravelSettings();
                foreach (var info in this.GetType().GetProperties())
                {
                    var customAttribute = info.GetCustomAttribute<LinerParameteroAttribute>();

                    if (customAttribute != null)
                    {


                        // The parameter number comes from the property name after its first two
                        // characters, for example "Pn812" gives 812; a property without a numeric
                        // tail makes int.Parse throw, and that is logged for that property.
                        int num = int.Parse(new string(info.Name.Skip(2).ToArray()));
                        try
                        {
                            var servoType = _servo.GetLineMotorServoType();
                            // Properties whose servo type mask does not overlap the drive's type
                            // keep their null value.
                            if ((servoType & (int)customAttribute.ServoType) == 0)
                            {
                                continue;
                            }


                            // FirstOrDefault leaves the property null when the list has no
                            // parameter with that number, and the upload below is then skipped.
                            info.SetValue(this, parameters.Where(s => s.PrimaryNo == num).FirstOrDefault());

                            if (info.GetValue(this) is Parameter para)
                            {
                                // Multi-axis drives upload for the current axis; others use the
                                // servo's single-axis upload.
                                if (_servo.SupportMultiAxies)
                                {
                                    para.Value = await _servo.MultiAxisProvider.Upload(para, CurAxis);
                                }
                                else
                                {
                                    para.Value = await _servo.Upload(para);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure affects only this property; the loop goes on with the next
                            // one.
                            _logger.Error($"Failed to initialize paramter {num}: {ex.Message}");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Reached when the password write, the list fetch or a required parameter lookup
                // fails.
                _logger.Error("Failed to initialize paramters: " + ex.Message);
            }
        }

        /// <summary>
        /// 配置正负驱动禁止输入设置的选中值。
        /// </summary>
        private void ConfigSelectedOvertravelSettings()
        {
            // Reads the current sub-field values into a list index. Any other combination,
            // including unset values, falls to index 3, and the setter then writes 0 to both
            // sub-fields.
            if (Pn000s1.Value == 1 && Pn000s2.Value == 1)
            {
                SelectedOvertravelSettingsIndex = 0;
            }
            else if (Pn000s1.Value == 1 && Pn000s2.Value == 0)
            {
                SelectedOvertravelSettingsIndex = 1;
            }
            else if (Pn000s1.Value == 0 && Pn000s2.Value == 1)
            {
                SelectedOvertravelSettingsIndex = 2;
            }
            else
            {
                // Setting the index goes through the property setter, which writes the same values
                // back through ConfigOvertravelParamters.
                SelectedOvertravelSettingsIndex = 3;
            }
        }

        /// <summary>
        /// 根据选中的设置修改Pn000.S1和Pn000.S2参数的值。
        /// </summary>
        /// <param name="settings"></param>
        private void ConfigOvertravelParamters(int settings)
        {
            // Inverse of ConfigSelectedOvertravelSettings; values outside 0 to 3 leave both
            // sub-fields unchanged.
            switch (settings)
            {
                case 0:
                    Pn000s1.Value = 1;
                    Pn000s2.Value = 1;
                    break;
                case 1:
                    Pn000s1.Value = 1;
                    Pn000s2.Value = 0;
                    break;
                case 2:
                    Pn000s1.Value = 0;
                    Pn000s2.Value = 1;
                    break;
                // Changes only the local sub-field values; nothing reaches the drive until
                // ApplyServoOnSettingsCommand writes the whole Pn000 word.
                case 3:
                    Pn000s1.Value = 0;
                    Pn000s2.Value = 0;
                    break;
            }
        }



        #endregion

        #region Properties

        /// <summary>
        /// 伺服使能状态设置选项
        /// </summary>
        public List<string> ServoOnSettings { get; }


        /// <summary>
        /// 伺服旋转方向设置选项
        /// </summary>
        public List<string> RotationDirectionSettings { get; }


        /// <summary>
        /// 伺服旋转方向设置选项(直线电机)
        /// </summary>
        public List<string> RotationDirectionSettings_Line { get; }


        /// <summary>
        /// 驱动器禁止输入设置
        /// </summary>
        public List<string> OvertravelSettings { get; }


        /// <summary>
        /// SON停机时
        /// </summary>
        public List<string> SonGr1StopModes { get; }


        /// <summary>
        /// 禁止输入停机（Gr1）
        /// </summary>
        public List<string> OvertravelStopModes { get; }


        /// <summary>
        /// 禁止输入停机（Gr2）
        /// </summary>
        public List<string> Gr2StopModes { get; }

        /// <summary>
        /// Takes the step index as its command parameter, which NavigateToSelect parses from its
        /// string form.
        /// </summary>
        public ICommand NavigateToSelectCommand { get; }

        /// <summary>
        /// 开始诊断
        /// </summary>
        public ICommand StartDiagnoseCommand { get; }

        /// <summary>
        /// 停止诊断
        /// </summary>
        public ICommand StopDiagnoseCommand { get; }

        /// <summary>
        /// Writes Pn000 and Pn001, which carry the servo-on and overtravel sub-fields.
        /// </summary>
        public ICommand ApplyServoOnSettingsCommand { get; }

        /// <summary>
        /// Writes Pn003 and Pn004, which hold the stop mode sub-fields.
        /// </summary>
        public ICommand ApplyStopModeSettingsCommand { get; }

        /// <summary>
        /// 应用电机参数
        /// </summary>
        public ICommand ApplyMotorParameterCommand { get; }

        /// <summary>
        /// 应用编码器参数
        /// </summary>
        public ICommand ApplyEncoderParameterCommand { get; }

        /// <summary>
        /// 应用磁极检测参数
        /// </summary>
        public ICommand ApplyMagneticCheckCommand { get; }



        /// <summary>
        /// Option lists for the linear-motor steps; the constructor trims the first two for
        /// direct-drive servos.
        /// </summary>
        public ObservableCollection<string> EncoderTypeSettings { get; }

        public ObservableCollection<string> MaganetCheckTypeSettings { get; }

        public ObservableCollection<string> MotorTypes { get; }

        public ObservableCollection<string> EncoderTypes { get; }


        /// <summary>
        /// Sub-field views of the whole-word parameters, set by InitialParamters and null until it
        /// reaches them.
        /// </summary>
        public Parameter Pn000s0 { get; private set; }
        public Parameter Pn000s1 { get; private set; }
        public Parameter Pn000s2 { get; private set; }
        public Parameter Pn001s0 { get; private set; }
        public Parameter Pn003S0 { get; private set; }
        public Parameter Pn003S1 { get; private set; }
        public Parameter Pn004S0 { get; private set; }



        /// <summary>
        /// Attribute arguments are the servo type mask and the apply group. The reflection code
        /// takes the number from the property name, so a new entry must be named "Pn" followed by
        /// the parameter number.
        /// </summary>
        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn812
        {
            get => _pn812;
            set => SetProperty(ref _pn812, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn832
        {
            get => _pn832;
            set => SetProperty(ref _pn832, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn815
        {
            get => _pn815;
            set => SetProperty(ref _pn815, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn813
        {
            get => _pn813;
            set => SetProperty(ref _pn813, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn810
        {
            get => _pn810;
            set => SetProperty(ref _pn810, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn814
        {
            get => _pn814;
            set => SetProperty(ref _pn814, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn323
        {
            get => _pn323;
            set => SetProperty(ref _pn323, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn827
        {
            get => _pn827;
            set => SetProperty(ref _pn827, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn828
        {
            get => _pn828;
            set => SetProperty(ref _pn828, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn829
        {
            get => _pn829;
            set => SetProperty(ref _pn829, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn831
        {
            get => _pn831;
            set => SetProperty(ref _pn831, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.Motor)]
        public Parameter Pn216
        {
            get => _pn216;
            set => SetProperty(ref _pn216, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.EncoderInfo)]
        public Parameter Pn215
        {
            get => _pn215;
            set => SetProperty(ref _pn215, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.EncoderInfo)]
        public Parameter Pn221
        {
            get => _pn221;
            set => SetProperty(ref _pn221, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.EncoderInfo)]
        public Parameter Pn217
        {
            get => _pn217;
            set => SetProperty(ref _pn217, value);
        }

        /// <summary>
        /// Applies only to rotary drives, so it is neither loaded nor written on other drive types.
        /// </summary>
        [LinerParameteroAttribute(LineMotorServoType.RotaryMotor, ParameterType.EncoderInfo)]
        public Parameter Pn209
        {
            get => _pn209;
            set => SetProperty(ref _pn209, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All, ParameterType.EncoderInfo)]
        public Parameter Pn219
        {
            get => _pn219;
            set => SetProperty(ref _pn219, value);
        }

        /// <summary>
        /// Every drive type except LinearSpool, since the mask is All with that flag cleared.
        /// </summary>
        [LinerParameteroAttribute(LineMotorServoType.All & ~LineMotorServoType.LinearSpool, ParameterType.EncoderInfo)]
        public Parameter Pn220
        {
            get => _pn220;
            set => SetProperty(ref _pn220, value);
        }

        [LinerParameteroAttribute(LineMotorServoType.All & ~LineMotorServoType.LinearSpool, ParameterType.EncoderInfo)]
        public Parameter Pn218
        {
            get => _pn218;
            set => SetProperty(ref _pn218, value);
        }

        /// <summary>
        /// Motor group, limited to direct-drive and LinearLead drives.
        /// </summary>
        [LinerParameteroAttribute(LineMotorServoType.DirectDriverMotor | LineMotorServoType.LinearLead, ParameterType.Motor)]
        public Parameter Pn805
        {
            get => _pn805;
            set => SetProperty(ref _pn805, value);
        }

        /// <summary>
        /// Encoder group, LinearLead drives only. On non-linear drives InitialParamters assigns
        /// this property directly, outside the attribute loop.
        /// </summary>
        [LinerParameteroAttribute(LineMotorServoType.LinearLead, ParameterType.EncoderInfo)]
        public Parameter Pn877
        {
            get => _pn877;
            set => SetProperty(ref _pn877, value);
        }

        /// <summary>
        /// Read-only fixed texts for the view.
        /// </summary>
        public string MotorParameterIllustrator => _motorParameterIllustrator;

        public InteractionRequest<Notification> InteractionRequest => _interactionRequest;

        public InteractionRequest<Notification> InteractionNormalRequest => _interactionNormalRequest;

        public string MagnetPloeCheckIllustrateText => _magnetPloeCheckIllustrateText;

        /// <summary>
        /// Raises change notification so the view can follow the current step.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public int OvertravelSettingsValue
        {
            get => _overtravelSettingsValue;
            set => SetProperty(ref _overtravelSettingsValue, value);
        }

        /// <summary>
        /// Updated on each polling pass of the diagnosis loop.
        /// </summary>
        public int MotorRotationAngle
        {
            get => _motorRotationAngle;
            set => SetProperty(ref _motorRotationAngle, value);
        }

        /// <summary>
        /// Set to true when a diagnosis run starts and cleared under _guideLock by whichever stop
        /// path gets there first.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// The setter writes into the Pn000 sub-fields.
        /// </summary>
        public int SelectedOvertravelSettingsIndex
        {
            get => _selectedOvertravelSettingsIndex;
            set
            {
                // ConfigOvertravelParamters runs even when SetProperty finds the value unchanged,
                // so the sub-fields are always made to match the index.
                SetProperty(ref _selectedOvertravelSettingsIndex, value);
                this.ConfigOvertravelParamters(_selectedOvertravelSettingsIndex);
            }
        }

        /// <summary>
        /// The view binds these names to declare its regions; they must match the names used by
        /// Navigate and by OnClosing's cleanup.
        /// </summary>
        public string EncoderRegionName
        {
            get => _encoderRegionName;

            set { SetProperty(ref _encoderRegionName, value); }
        }

        public string PJOGRegionName
        {
            get => _pjogRegionName;

            set { SetProperty(ref _pjogRegionName, value); }
        }

        public string MonitorStartRegionName
        {
            get => _monitroRegionName;

            set { SetProperty(ref _monitroRegionName, value); }
        }

        /// <summary>
        /// Static wrapper around _isOpended, shared across every GuideViewModel.
        /// </summary>
        public static bool IsOpended
        {
            get { return GuideViewModel._isOpended; }
            set { GuideViewModel._isOpended = value; }
        }

        /// <summary>
        /// 直线电机驱动器类型
        /// </summary>
        public LineMotorServoType LineMotorServoType { get; }

        #endregion

        #region Methods




        /// <summary>
        /// 加载参数值
        /// </summary>
        private async void LoadedParameters()
        {

            // Only linear-motor drives have attribute-tagged parameters to refresh.
            if (!_servo.IsLinearMotorType())
            {
                return;
            }
            List<Parameter> parameters;
            try
            {
                // Fetches a fresh list on each call, so the values come from the drive rather than
                // from what InitialParamters cached.
                parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(_servo.ServoNumber.ToString(), _servo);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to load paramters: " + ex.Message);
                return;
            }

            // Same name-parsing and servo type filtering as InitialParamters.
            foreach (var info in this.GetType().GetProperties())
            {
                var customAttribute = info.GetCustomAttribute<LinerParameteroAttribute>();

                if (customAttribute != null)
                {
                    // Example: "Pn215" gives 215.
                    int num = int.Parse(new string(info.Name.Skip(2).ToArray()));
                    try
                    {
                        var servoType = _servo.GetLineMotorServoType();
                        if ((servoType & (int)customAttribute.ServoType) == 0)
                        {
                            continue;
                        }


                        // Parameters missing from the fresh list are skipped, leaving the
                        // property's current value as it is.
                        var parameter = parameters.Where(s => s.PrimaryNo == num).FirstOrDefault();
                        if (parameter == null)
                        {
                            continue;
                        }
                        // The uploaded value goes into the object the property already holds, so
                        // bindings keep the same instance; a property still null makes this throw,
                        // and that is logged.
                        var para = info.GetValue(this) as Parameter;
                        if (_servo.SupportMultiAxies)
                        {
                            para.Value = await _servo.MultiAxisProvider.Upload(parameter, CurAxis);
                        }
                        else
                        {
                            para.Value = await _servo.Upload(parameter);
                        }

                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Failed to initialize paramter {num}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// 导航到目标视图
        /// </summary>
        /// <param name="index"></param>
        private void NavigateToSelect(object index)
        {
            // The command parameter arrives as an object; ToString plus int.Parse accepts both an
            // int and a numeric string.
            var si = int.Parse(index.ToString());

            //在导航之前，从驱动器上读取最新的参数值。
            SelectedIndex = si;
            // Async void and not awaited, so navigation goes ahead while the refresh is still
            // running.
            LoadedParameters();

            //进入编码器初始化值设置区域
            if (si == 1)
            {
                var param = new NavigationParameter
                {
                    RegionName = EncoderRegionName,
                    TargetType = typeof(EncoderSettings)
                };
                Navigate(param);
            }
            else if (si == 10)
            {
                // Linear drives of the LinearLead and LinearSpool types get the programming JOG
                // view; every other type gets the single JOG view.
                if (LineMotorServoType == LineMotorServoType.LinearLead || LineMotorServoType == LineMotorServoType.LinearSpool)
                {
                    var param = new NavigationParameter
                    {
                        RegionName = _pjogRegionName,
                        TargetType = typeof(ProgrammingJOGView)
                    };
                    Navigate(param);
                }
                else
                {
                    var param = new NavigationParameter
                    {
                        RegionName = _pjogRegionName,
                        TargetType = typeof(SinglePJOGView)
                    };
                    Navigate(param);
                }

            }
            else if (si == 11)
            {
                // Any index other than 1, 10 and 11 only changes SelectedIndex and does not
                // navigate.
                var param = new NavigationParameter
                {
                    RegionName = _monitroRegionName,
                    TargetType = typeof(TriggerOscilloscope)
                };
                Navigate(param);
            }

        }

        /// <summary>
        /// Uses the target type's class name as the view name, so each view must be registered for
        /// navigation under its own class name.
        /// </summary>
        private void Navigate(NavigationParameter naviParam)
        {
            var regionName = naviParam.RegionName;
            var targetType = naviParam.TargetType;
            var parameters = naviParam.Parameters;
            // Parameters from the NavigationParameter are passed on unchanged.
            var viewName = targetType.Name;
            var _regionManager = _containerProvider.Resolve<IRegionManager>();
            _regionManager.RequestNavigate(regionName, viewName, parameters);
        }


        /// <summary>
        /// Gives the child views in the JOG and monitor regions their own close handling, then
        /// always frees this document's resources.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            try
            {
                // ToList takes a snapshot of the matching regions before their views are told to
                // close.
                foreach (var r in _containerProvider.Resolve<IRegionManager>().Regions.Where(s => s.Name == _pjogRegionName || s.Name == MonitorStartRegionName).ToList())
                {
                    // Only the first view in each region is notified; its DataContext is expected
                    // to implement IDocumentCloseAware, and any exception from that is swallowed.
                    var view = r.Views.FirstOrDefault();
                    if (view != null)
                    {
                        (((view as FrameworkElement).DataContext) as IDocumentCloseAware).OnClosing(r);
                    }
                }
            }
            catch
            {

            }
            finally
            {
                // Cleanup sits in finally, so it runs even when a child view's close throws; Stop
                // is not awaited.
                Stop();
                // The three regions are removed by the same names the view registered, which lets
                // another guide document create fresh ones.
                this._containerProvider.Resolve<IRegionManager>().Regions.Remove(MonitorStartRegionName);
                this._containerProvider.Resolve<IRegionManager>().Regions.Remove(PJOGRegionName);
                this._containerProvider.Resolve<IRegionManager>().Regions.Remove(EncoderRegionName);
                this._containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(this.StopDiagnoseCommand);
                _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(this.OnConnect);
                _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            }

            // Always returns true, so closing is never vetoed.
            return true;

        }

        /// <summary>
        /// Each time this document is navigated to, the linear-motor parameters are re-read from
        /// the drive.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Not awaited, so values may update shortly after the view appears.
            LoadedParameters();
        }
        #endregion
    }
}
