/*
 * Backs a manual online tuning page for one servo. It reads a status word and a set of Pn
 * parameters from the device and exposes them for binding. Changes go back to the device in two
 * ways: directly from property setters (tuning mode, auto-notch, gain-switch mode and the two
 * Pn005 feed-forward digits), or through MultiParasBoxPopup dialogs opened by the Button_
 * commands. Most device calls branch on SupportMultiAxies, using MultiAxisProvider with CurAxis
 * when it is set and the servo's own methods otherwise. On the first navigation while a servo is
 * connected, OnNavigatedTo starts InitParametersAsync, starts a 500 ms poll tied to _cts, checks
 * the device's tuning mode and then splits Pn005 in InitialComboBox. The poll re-runs
 * InitParametersAsync whenever the watched status bits change, and _cts is cancelled on
 * disconnect, on closing and on a poll failure.
 */
using IXDELIA.Controls.Primitives;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Infrastructure.Attributes;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Utility.Mutex;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Tune.ViewModels
{
    /// <summary>
    /// Document view model. It takes Prism navigation callbacks through INavigationAware and asks
    /// its host to close through the CloseRequested event of IDocumentCloseRequest.
    /// </summary>
    public class OnlineManualParaViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Carries the Notification and Confirmation popups raised by this class. The view binds to
        /// it through the InteractionRequest property below.
        /// </summary>
        private readonly InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// Taken from ServoProvider.GetCurrentServo at construction. OnConnect replaces it with the
        /// instance carried by a matching ConnectEvent, so every later read and write goes to that
        /// newer object.
        /// </summary>
        private IServo _servo;
        public IInteractionRequest InteractionRequest => _interactionRequest;

        /// <summary>
        /// Raised by OnCloseRequested so the host can close this document.
        /// </summary>
        public event EventHandler CloseRequested;
        /// <summary>
        /// Index into Modes, not a device value. The default of 1 selects the entry whose Item is
        /// 5, and that Item is what gets written when the device has to be switched into a valid
        /// mode.
        /// </summary>
        private int _selectedModeIndex = 1;
        /// <summary>
        /// Backs IsDetecting. Nothing in this class sets it, so its value comes only from bindings.
        /// </summary>
        private bool _isDetecting;

        /// <summary>
        /// Created in OnNavigatedTo just before the poll starts. StopServoOn, OnClosing and a
        /// failure inside the poll cancel it. The null-conditional cancels allow it to be null when
        /// nothing was loaded.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Bound to the mode selector. Because the setter writes to the device only when
        /// SetProperty reports a change, assigning the index it already holds sends nothing.
        /// </summary>
        public int SelectedModeIndex
        {
            get => _selectedModeIndex;
            set
            {
                if (SetProperty(ref _selectedModeIndex, value))
                {
                    // Runs the write as an async void call without awaiting it. The setter returns
                    // before the servo has taken the new mode.
                    ToggleSelectedMode();
                }
            }
        }

        /// <summary>
        /// Two entries built in the constructor. Item 4 and Item 5 are the only tuning-mode values
        /// this page accepts from the device; OnNavigatedTo treats any other value as "not in a
        /// manual mode".
        /// </summary>
        private IList<TooltipItem<int>> _modes;

        public IList<TooltipItem<int>> Modes
        {
            get => _modes;
            set => SetProperty(ref _modes, value);
        }

        /// <summary>
        /// Localization keys rather than display text: GainSwitchMode0 to GainSwitchMode10, 11
        /// entries, indexed by the gain-switch value.
        /// </summary>
        public string[] GainSwitchModes { get; }
        /// <summary>
        /// Four keys, TorqueFeedForwardSwitchMode0 to 3. The index equals the digit stored in
        /// position 1 of the Pn005 hex string.
        /// </summary>
        public string[] TorqueFeedForwardModes { get; }
        /// <summary>
        /// Four keys, SpeedFeedForwardSwitchMode0 to 3. The index equals the digit stored in
        /// position 0 of the Pn005 hex string.
        /// </summary>
        public string[] SpeedFeedForwardModes { get; }


        /// <summary>
        /// Bits 0 to 2 of the status word read from 5151. Filled by InitParametersAsync and
        /// compared by the poll, which treats a difference as a mode change on the device.
        /// </summary>
        private int _ctrlMode;

        public int CtrlMode
        {
            get => _ctrlMode;
            set => SetProperty(ref _ctrlMode, value);
        }

        private int _autoNotch;

        /// <summary>
        /// Bit 3 of the status word, kept as 0 or 1. A value of 1 makes the notch-filter dialogs
        /// mark their width and frequency-attenuation parameters as disabled.
        /// </summary>
        public int AutoNotch
        {
            get => _autoNotch;
            set
            {
                // When InitParametersAsync stores a device bit that differs from the current
                // field, this branch runs too. For example, with the field at 0 and the device bit
                // at 1, the value 1 is written back to 5137.
                if (SetProperty(ref _autoNotch, value))
                {
                    // AutoNotchBool is computed from AutoNotch, so its binding has to be told
                    // whenever the integer changes.
                    RaisePropertyChanged(nameof(AutoNotchBool));
                    // Fire-and-forget on the thread pool. Nothing awaits or observes this task, so
                    // the setter neither waits for the write nor sees it fail.
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(5137, value);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(5137, value, CurAxis);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Checkbox view of AutoNotch. Only the value 1 reads as true, and writing true or false
        /// stores 1 or 0, which goes through the AutoNotch setter and so reaches the device.
        /// </summary>
        public bool AutoNotchBool
        {
            get => AutoNotch == 1;
            set => AutoNotch = value ? 1 : 0;
        }

        private int _gainSwitchMode;

        /// <summary>
        /// 增益切换模式
        /// 0：第1增益是自动增益设定，第2增益无效。
        /// 1：外部输入（GSEL）有效时，自动增益设定无效，第2增益有效。
        /// 2：电机转速较高时转换到第2增益。
        /// 3：位置指令脉冲频率较高时转换到第2增益。
        /// 4：增益切换命令为有功指令时转换到第2增益。
        /// 5：位置偏差量较大时转换到第2增益。
        /// 6：实际转速较高且位置指令不为0时转换到第2增益。
        /// 7：滞后控制中，增益切换命令为滞环OFF时转换到第2增益。
        /// 8：滞后控制中，增益切换命令为滞环ON时转换到第2增益。
        /// 9：根据增益切换时间（增益切换响应时间、增益切换滞环）在第1增益和第2增益之间自动切换，增益切换设定无效。
        /// </summary>
        public int GainSwitchMode
        {
            get => _gainSwitchMode;
            set
            {
                // Both the visibility update and the device write happen only on a real change.
                // InitParametersAsync assigns the decoded bits 4 to 7 here, so a first load with a
                // nonzero field value writes that value back to 5148.
                if (SetProperty(ref _gainSwitchMode, value))
                {
                    // Any mode above 0 shows the second-gain parameters. Mode 0 is the only value
                    // that hides them, and the Button_ handlers test this flag together with
                    // GainSwitchModeBool.
                    if (value > 0)
                    {
                        CanSecondPnVisible = true;
                    }
                    else
                    {
                        CanSecondPnVisible = false;
                    }

                    // Writes the mode to 5148 without awaiting, the same way AutoNotch writes to
                    // 5137.
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.WriteAsync(5148, value);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.WriteAsync(5148, value, CurAxis);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Derived only from GainSwitchMode through its setter: true exactly when the mode is
        /// greater than 0. Its own setter has no side effects.
        /// </summary>
        private bool _canSecondPnVisible;

        public bool CanSecondPnVisible
        {
            get => _canSecondPnVisible;
            set => SetProperty(ref _canSecondPnVisible, value);
        }

        private int _torqueFeedForwardMode;

        public int TorqueFeedForwardMode
        {
            get => _torqueFeedForwardMode;
            set
            {
                // Pn005 is written as one value, so this digit is spliced into the four cached hex
                // digits and the whole word is sent. _pn005ChildValues must already hold four hex
                // characters from InitialComboBox; its initial '\0' characters would make
                // Convert.ToInt32 throw a FormatException.
                if (SetProperty(ref _torqueFeedForwardMode, value))
                {
                    // Position 1 is the torque feed-forward digit. value.ToString() must be a
                    // single character, so only 0 to 9 are accepted; 10 or more makes char.Parse
                    // throw a FormatException.
                    _pn005ChildValues[1] = char.Parse(value.ToString());
                    var tempValues = new string(_pn005ChildValues);
                    // The four digits are parsed as hexadecimal. For example, cached digits "0120"
                    // with a new torque mode of 3 become "0320", which is 800, and 800 is
                    // downloaded to Pn005.
                    var selectValue = Convert.ToInt32(tempValues, 16);
                    // Fire-and-forget download of the recombined word. Neither this setter nor the
                    // speed one waits for the other, so two quick changes can send two downloads
                    // in either order.
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.Download(Pn005.PrimaryNo, selectValue);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.Download(Pn005.PrimaryNo, selectValue, CurAxis);
                        }
                    });
                }
            }
        }

        private int _speedFeedForwardMode;

        public int SpeedFeedForwardMode
        {
            get => _speedFeedForwardMode;
            set
            {
                // When InitialComboBox assigns this property, it has already refreshed the cached
                // digits from the device. The value spliced back in is therefore the one just
                // read, and the download resends the unchanged word.
                if (SetProperty(ref _speedFeedForwardMode, value))
                {
                    // Position 0 is the speed feed-forward digit. The single-character rule from
                    // TorqueFeedForwardMode applies here too.
                    _pn005ChildValues[0] = char.Parse(value.ToString());
                    var tempValues = new string(_pn005ChildValues);
                    var selectValue = Convert.ToInt32(tempValues, 16);
                    Task.Run(async () =>
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            await _servo.Download(Pn005.PrimaryNo, selectValue);
                        }
                        else
                        {
                            await _servo.MultiAxisProvider.Download(Pn005.PrimaryNo, selectValue, CurAxis);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Filled by InitParametersAsync as GainSwitchMode != 0. The UI can change it afterwards,
        /// so it does not always agree with the mode.
        /// </summary>
        private bool _gainSwitchModeBool;

        public bool GainSwitchModeBool
        {
            get => _gainSwitchModeBool;
            set
            {
                // Turning it on changes nothing on the device. Turning it off forces
                // GainSwitchMode to 0, which hides the second-gain parameters and, if the mode was
                // nonzero, writes 0 to 5148.
                if (SetProperty(ref _gainSwitchModeBool, value))
                {
                    if (!value)
                    {
                        GainSwitchMode = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Bit 8 of the status word, kept as 0 or 1. The poll compares it to detect a change on the
        /// device.
        /// </summary>
        private int _modelFollowCtrl;

        public int ModelFollowCtrl
        {
            get => _modelFollowCtrl;
            set => SetProperty(ref _modelFollowCtrl, value);
        }

        /// <summary>
        /// Bit 9 of the status word, kept as 0 or 1. The poll compares it to detect a change on the
        /// device.
        /// </summary>
        private int _fullClosed;

        public int FullClosed
        {
            get => _fullClosed;
            set => SetProperty(ref _fullClosed, value);
        }

        /// <summary>
        /// Bit 10 of the status word, kept as 0 or 1. The poll compares it to detect a change on
        /// the device.
        /// </summary>
        private int _etherCAT;

        public int EtherCAT
        {
            get => _etherCAT;
            set => SetProperty(ref _etherCAT, value);
        }

        /// <summary>
        /// Each Pn property below is filled by InitParametersAsync from _servo.Parameters.
        /// InitParametersAsync finds the properties by their LinerParametero attribute, and the
        /// digits after "Pn" in the property name give the parameter number.
        /// </summary>
        private Parameter _pn112;
        /// <summary>
        /// 速度前馈，第一参数开关
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn112
        {
            get => _pn112;
            set => SetProperty(ref _pn112, value);
        }

        private Parameter _pn113;

        /// <summary>
        /// 速度前馈，第二参数用来建立微分环节的放大率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn113
        {
            get => _pn113;
            set => SetProperty(ref _pn113, value);
        }

        private Parameter _pn104;

        /// <summary>
        /// 位置环增益
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn104
        {
            get => _pn104;
            set => SetProperty(ref _pn104, value);
        }

        private Parameter _pn114;

        /// <summary>
        /// 转矩前馈，第一参数开关
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn114
        {
            get => _pn114;
            set => SetProperty(ref _pn114, value);
        }

        private Parameter _pn115;
        /// <summary>
        /// 第二参数用来建立微分环节的放大率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn115
        {
            get => _pn115;
            set => SetProperty(ref _pn115, value);
        }

        private Parameter _pn102;
        /// <summary>
        /// 速度环增益
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn102
        {
            get => _pn102;
            set => SetProperty(ref _pn102, value);
        }

        private Parameter _pn103;
        /// <summary>
        /// 速度环积分时间常数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn103
        {
            get => _pn103;
            set => SetProperty(ref _pn103, value);
        }

        private Parameter _pn106;
        /// <summary>
        /// 速度环反馈滤波时间常数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn106
        {
            get => _pn106;
            set => SetProperty(ref _pn106, value);
        }

        private Parameter _pn181;
        /// <summary>
        /// 第一陷波器频率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn181
        {
            get => _pn181;
            set => SetProperty(ref _pn181, value);
        }

        private Parameter _pn182;
        /// <summary>
        /// 第二陷波器频率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn182
        {
            get => _pn182;
            set => SetProperty(ref _pn182, value);
        }

        private Parameter _pn183;
        /// <summary>
        /// 第三陷波器频率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn183
        {
            get => _pn183;
            set => SetProperty(ref _pn183, value);
        }

        private Parameter _pn184;
        /// <summary>
        /// 第一陷波器宽度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn184
        {
            get => _pn184;
            set => SetProperty(ref _pn184, value);
        }

        private Parameter _pn185;
        /// <summary>
        /// 第二陷波器宽度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn185
        {
            get => _pn185;
            set => SetProperty(ref _pn185, value);
        }

        private Parameter _pn186;
        /// <summary>
        /// 第三陷波器宽度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn186
        {
            get => _pn186;
            set => SetProperty(ref _pn186, value);
        }

        private Parameter _pn187;
        /// <summary>
        /// 第一陷波器的深度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn187
        {
            get => _pn187;
            set => SetProperty(ref _pn187, value);
        }

        private Parameter _pn188;
        /// <summary>
        /// 第二陷波器的深度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn188
        {
            get => _pn188;
            set => SetProperty(ref _pn188, value);
        }

        private Parameter _pn189;
        /// <summary>
        /// 第三陷波器的深度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn189
        {
            get => _pn189;
            set => SetProperty(ref _pn189, value);
        }

        private Parameter _pn105;

        /// <summary>
        /// 转矩指令滤波器时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn105
        {
            get => _pn105;
            set => SetProperty(ref _pn105, value);
        }
        private Parameter _pn173;
        /// <summary>
        /// 转矩指令滤波器的陷波频率宽度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn173
        {
            get => _pn173;
            set => SetProperty(ref _pn173, value);
        }
        private Parameter _pn175;
        /// <summary>
        /// 转矩指令滤波器的陷波频率衰减率
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn175
        {
            get => _pn175;
            set => SetProperty(ref _pn175, value);
        }

        private Parameter _pn401;
        /// <summary>
        /// 第一转矩限制
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn401
        {
            get => _pn401;
            set => SetProperty(ref _pn401, value);
        }
        private Parameter _pn402;
        /// <summary>
        /// 第一正转向转矩限制
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn402
        {
            get => _pn402;
            set => SetProperty(ref _pn402, value);
        }
        /// <summary>
        /// 第一反转向转矩限制
        /// </summary>
        private Parameter _pn135;
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn135
        {
            get => _pn135;
            set => SetProperty(ref _pn135, value);
        }
        private Parameter _pn121;
        /// <summary>
        /// 速度检出滤波 0~4 增益功能选择
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn121
        {
            get => _pn121;
            set => SetProperty(ref _pn121, value);
        }
        private Parameter _pn122;
        /// <summary>
        /// 第2速度环增益
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn122
        {
            get => _pn122;
            set => SetProperty(ref _pn122, value);
        }
        private Parameter _pn109;
        /// <summary>
        /// 第2位置环增益
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn109
        {
            get => _pn109;
            set => SetProperty(ref _pn109, value);
        }
        private Parameter _pn107;
        /// <summary>
        /// 第2速度环积分时间常数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn107
        {
            get => _pn107;
            set => SetProperty(ref _pn107, value);
        }
        private Parameter _pn108;
        /// <summary>
        /// 第2速度环反馈滤波时间常数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn108
        {
            get => _pn108;
            set => SetProperty(ref _pn108, value);
        }

        private Parameter _pn110;
        /// <summary>
        /// 2转矩指令滤波器时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn110
        {
            get => _pn110;
            set => SetProperty(ref _pn110, value);
        }
        private Parameter _pn123;
        /// <summary>
        /// 增益切换时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn123
        {
            get => _pn123;
            set => SetProperty(ref _pn123, value);
        }
        private Parameter _pn126;
        /// <summary>
        /// 增益切换转矩指令等级
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn126
        {
            get => _pn126;
            set => SetProperty(ref _pn126, value);
        }
        private Parameter _pn125;
        /// <summary>
        /// 增益切换滞环
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn125
        {
            get => _pn125;
            set => SetProperty(ref _pn125, value);
        }
        private Parameter _pn124;
        /// <summary>
        /// 增益切换延时时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn124
        {
            get => _pn124;
            set => SetProperty(ref _pn124, value);
        }

        private Parameter _pn306;
        /// <summary>
        /// 加减速斜波设定
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn306
        {
            get => _pn306;
            set => SetProperty(ref _pn306, value);
        }
        private Parameter _pn307;
        /// <summary>
        /// 运行指令的加减速时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn307
        {
            get => _pn307;
            set => SetProperty(ref _pn307, value);
        }
        private Parameter _pn309;
        /// <summary>
        /// S型加减速时间（一阶延时）
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn309
        {
            get => _pn309;
            set => SetProperty(ref _pn309, value);
        }
        private Parameter _pn311;
        /// <summary>
        /// S型加减速时间（线性延时）
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn311
        {
            get => _pn311;
            set => SetProperty(ref _pn311, value);
        }
        private Parameter _pn308;
        /// <summary>
        /// 指令平均移动滤波时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn308
        {
            get => _pn308;
            set => SetProperty(ref _pn308, value);
        }
        private Parameter _pn310;
        /// <summary>
        /// 一阶指令滤波时间
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn310
        {
            get => _pn310;
            set => SetProperty(ref _pn310, value);
        }

        private Parameter _pn213;
        /// <summary>
        /// 位置偏差增益
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn213
        {
            get => _pn213;
            set => SetProperty(ref _pn213, value);
        }
        private Parameter _pn214;
        /// <summary>
        /// 位置偏差补偿系数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn214
        {
            get => _pn214;
            set => SetProperty(ref _pn214, value);
        }
        private Parameter _pn151;
        /// <summary>
        /// 位置指令规划参数
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn151
        {
            get => _pn151;
            set => SetProperty(ref _pn151, value);
        }
        private Parameter _pn155;
        /// <summary>
        /// 位置指令加速度
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn155
        {
            get => _pn155;
            set => SetProperty(ref _pn155, value);
        }
        private Parameter _pn153;
        /// <summary>
        /// 速度前馈
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn153
        {
            get => _pn153;
            set => SetProperty(ref _pn153, value);
        }
        private Parameter _pn154;
        /// <summary>
        /// 转矩前馈
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn154
        {
            get => _pn154;
            set => SetProperty(ref _pn154, value);
        }

        private Parameter _pn005;
        /// <summary>
        /// 位置速度转矩控制
        /// </summary>
        [LinerParametero(LineMotorServoType.ESP10L, ParameterType.Default)]
        public Parameter Pn005
        {
            get => _pn005;
            set => SetProperty(ref _pn005, value);
        }

        /// <summary>
        /// Runs AutoDetect, which only publishes RequestLoadInertiaEvent.
        /// </summary>
        public DelegateCommand AutoDetectCommand { get; }
        /// <summary>
        /// Not bound to the view. It is registered with OnDisconnectingCompositeCommand in the
        /// constructor and unregistered in OnClosing, so a disconnect stops the poll through
        /// StopServoOn.
        /// </summary>
        private ICommand StopServoOnCommand { get; }
        public bool IsDetecting
        {
            get => _isDetecting;
            set => SetProperty(ref _isDetecting, value);
        }
        public DelegateCommand Button_SpeedFeedforwardCommand { get; }
        public DelegateCommand Button_CmdSmoothCommand { get; }
        public DelegateCommand Button_PosCtrlCommand { get; }
        public DelegateCommand Button_TorqueFeedforwardCommand { get; }
        public DelegateCommand Button_SpeedCtrlCommand { get; }
        public DelegateCommand Button_TrapWaveFilterCommand { get; }
        public DelegateCommand Button_TorqueWaveFilterCommand { get; }
        public DelegateCommand Button_TorqueLimitCommand { get; }
        public DelegateCommand Button_WaveFilterACommand { get; }
        public DelegateCommand Button_AngularWaveFilterCommand { get; }
        public DelegateCommand Button_RampCommand { get; }
        public DelegateCommand Button_SCurveCommand { get; }
        public DelegateCommand Button_FirstOrderWaveFilterCommand { get; }
        public DelegateCommand Button_SecondOrderWaveFilterCommand { get; }
        public DelegateCommand Button_MixErrCommand { get; }
        public DelegateCommand Button_ModelTrackCtrlCommand { get; }
        public DelegateCommand Button_ModelTrackCtrl_SpeedFeedforwardCommand { get; }
        public DelegateCommand Button_ModelTrackCtrl_TorqueFeedforwardCommand { get; }

        /// <summary>
        /// Sets up the commands and subscriptions; no device I/O happens here. Reads start in
        /// OnNavigatedTo, and only once a connected servo is present.
        /// </summary>
        public OnlineManualParaViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            // The servo is fixed when the view model is created. A later change of the current
            // servo in ServoProvider does not reach this instance; only OnConnect can replace the
            // reference.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            TitleKey = "Tuning_OnlinePara_Manual_Title";
            Icon = XamlEnum.chart;
            // Assigned to the backing field, so no property change is raised while the object is
            // still being built.
            _modes = new List<TooltipItem<int>>()
            {
                new TooltipItem<int>(4, "Mode1", _localizationManager.GetString("Tuning_OnlinePara_Manual_Mode1")),
                new TooltipItem<int>(5, "Mode2", _localizationManager.GetString("Tuning_OnlinePara_Manual_Mode2"))
            };

            // Index i pairs with key GainSwitchMode{i}, giving keys for the values 0 to 10.
            GainSwitchModes = new string[11];
            for (int i = 0; i < GainSwitchModes.Length; i++)
            {
                GainSwitchModes[i] = $"Tuning_OnlinePara_Manual_GainSwitchMode{i}";
            }

            TorqueFeedForwardModes = new string[4];
            for (int i = 0; i < TorqueFeedForwardModes.Length; i++)
            {
                TorqueFeedForwardModes[i] = $"Tuning_OnlinePara_Manual_TorqueFeedForwardSwitchMode{i}";
            }

            SpeedFeedForwardModes = new string[4];
            for (int i = 0; i < SpeedFeedForwardModes.Length; i++)
            {
                SpeedFeedForwardModes[i] = $"Tuning_OnlinePara_Manual_SpeedFeedForwardSwitchMode{i}";
            }
            AutoDetectCommand = new DelegateCommand(AutoDetect);
            // Uses the generic DelegateCommand so the disconnect pipeline can pass the servo being
            // disconnected as the parameter.
            StopServoOnCommand = new DelegateCommand<object>(StopServoOn);

            Button_SpeedFeedforwardCommand = new DelegateCommand(Button_SpeedFeedforwardOnCommand);
            Button_CmdSmoothCommand = new DelegateCommand(Button_CmdSmoothOnCommand);
            Button_PosCtrlCommand = new DelegateCommand(Button_PosCtrlOnCommand);
            Button_TorqueFeedforwardCommand = new DelegateCommand(Button_TorqueFeedforwardOnCommand);
            Button_SpeedCtrlCommand = new DelegateCommand(Button_SpeedCtrlOnCommand);
            Button_TrapWaveFilterCommand = new DelegateCommand(Button_TrapWaveFilterOnCommand);
            Button_TorqueWaveFilterCommand = new DelegateCommand(Button_TorqueWaveFilterOnCommand);
            Button_TorqueLimitCommand = new DelegateCommand(Button_TorqueLimitOnCommand);
            Button_WaveFilterACommand = new DelegateCommand(Button_WaveFilterAOnCommand);
            Button_AngularWaveFilterCommand = new DelegateCommand(Button_AngularWaveFilterOnCommand);
            Button_RampCommand = new DelegateCommand(Button_RampOnCommand);
            Button_SCurveCommand = new DelegateCommand(Button_SCurveOnCommand);
            Button_FirstOrderWaveFilterCommand = new DelegateCommand(Button_FirstOrderWaveFilterOnCommand);
            Button_SecondOrderWaveFilterCommand = new DelegateCommand(Button_SecondOrderWaveFilterOnCommand);
            Button_MixErrCommand = new DelegateCommand(Button_MixErrOnCommand);
            Button_ModelTrackCtrlCommand = new DelegateCommand(Button_ModelTrackCtrlOnCommand);
            Button_ModelTrackCtrl_SpeedFeedforwardCommand = new DelegateCommand(Button_ModelTrackCtrl_SpeedFeedforwardOnCommand);
            Button_ModelTrackCtrl_TorqueFeedforwardCommand = new DelegateCommand(Button_ModelTrackCtrl_TorqueFeedforwardOnCommand);

            // Lets a disconnect, coordinated by the composite command, cancel this page's polling
            // before the connection goes away.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopServoOnCommand);
  
            // OnConnect reacts only when the event's servo equals _servo.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            // Any publisher of CloseOnlineManualParaEvent can close this page. The lambda closes
            // the mutex entry and raises CloseRequested.
            _eventAggregator.GetEvent<CloseOnlineManualParaEvent>().Subscribe(() => OnCloseRequested());
        }

        /// <summary>
        /// Closes the MutexContainer entry keyed by the title string, the same key OnClosing
        /// closes, and then asks the host to close the document.
        /// </summary>
        private void OnCloseRequested()
        {
            MutexContainer.Close("Tuning_OnlinePara_Manual_Title");
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The popup built by the most recent Button_ handler. UpdatePnValue and
        /// DownloadParamtersValue both read this field, so they act on whichever popup was created
        /// last.
        /// </summary>
        MultiParasBoxPopup _mp;
        /// <summary>
        /// Refreshes each parameter in the current popup from the device. List.ForEach does not
        /// await an async lambda, so every upload starts and ForEach returns at once. The handlers
        /// call ShowDialog right after, possibly before any Value has been assigned.
        /// </summary>
        private void UpdatePnValue()
        {
            _mp.Parameters.ForEach(async pns =>
            {
                if (_servo.SupportMultiAxies)
                {
                    // The multi-axis read goes to CurAxis. The parameter object itself came from
                    // the axis-filtered lookup in InitParametersAsync.
                    pns.Value = await _servo.MultiAxisProvider.Upload(pns,CurAxis);
                }
                else
                {
                    pns.Value = await _servo.Upload(pns);
                }
            });
        }

        /// <summary>
        /// Handler for the popup's OnSureToDownloadEvent. It sends each parameter's current Value
        /// to the device, and it ignores sender, working on _mp instead.
        /// </summary>
        private void DownloadParamtersValue(object sender, EventArgs e)
        {
            // As in UpdatePnValue, the downloads start without being awaited. The handler returns
            // before they complete, and their errors do not come back here.
            _mp.Parameters.ForEach(async pns =>
            {
                if (!_servo.SupportMultiAxies)
                {
                    // Value is unwrapped with .Value and cast to int. A parameter whose Value is
                    // still null, for example because its upload has not finished, throws
                    // InvalidOperationException inside its own async lambda.
                    await _servo.Download(pns.PrimaryNo, (int)pns.Value.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(pns.PrimaryNo, (int)pns.Value.Value, CurAxis);
                }
            });
        }

        /// <summary>
        /// Every Button_ handler follows the same order: new popup, add parameters, subscribe the
        /// download handler, start the uploads, show the dialog. The subscription has to come
        /// before ShowDialog so that confirming in the dialog triggers DownloadParamtersValue.
        /// </summary>
        private void Button_ModelTrackCtrl_TorqueFeedforwardOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn154);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_ModelTrackCtrl_SpeedFeedforwardOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn153);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows Pn151 and Pn155 together.
        /// </summary>
        private void Button_ModelTrackCtrlOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn151);
            _mp.Parameters.Add(Pn155);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Pn213 and Pn214 are assigned only for servos that are not linear-motor types, so for
        /// linear types this popup receives whatever those properties already hold.
        /// </summary>
        private void Button_MixErrOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn213);
            _mp.Parameters.Add(Pn214);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_SecondOrderWaveFilterOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn308);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_FirstOrderWaveFilterOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn310);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_SCurveOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn309);
            _mp.Parameters.Add(Pn311);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_RampOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn306);
            _mp.Parameters.Add(Pn307);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows Pn135 only.
        /// </summary>
        private void Button_AngularWaveFilterOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn135);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows Pn173 and Pn175. When auto-notch is on, both are still shown but listed in
        /// DisabledPns by PrimaryNo.
        /// </summary>
        private void Button_WaveFilterAOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            // Tests the cached AutoNotch, not a fresh device read, so it reflects the last value
            // read from or written by this page.
            if (AutoNotch == 1)
            {
                _mp.DisabledPns.Add(Pn173.PrimaryNo);
                _mp.DisabledPns.Add(Pn175.PrimaryNo);
            }
            _mp.Parameters.Add(Pn173);
            _mp.Parameters.Add(Pn175);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows Pn401 and Pn402.
        /// </summary>
        private void Button_TorqueLimitOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn401);
            _mp.Parameters.Add(Pn402);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Chooses the first and/or second torque filter time from the gain-switch state.
        /// </summary>
        private void Button_TorqueWaveFilterOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            // The first-gain parameter is left out only when all three hold: second gains visible,
            // switching enabled, and mode 9. For example, mode 0 shows Pn105 only, mode 3 with
            // switching on shows Pn105 and Pn110, and mode 9 with switching on shows Pn110 only.
            if (!CanSecondPnVisible || !GainSwitchModeBool || GainSwitchMode != 9)
            {
                _mp.Parameters.Add(Pn105);
            }
            // The second-gain parameter needs both the visible flag (mode > 0) and the switch
            // flag. Mode 0 with GainSwitchModeBool still true therefore hides Pn110.
            if (CanSecondPnVisible && GainSwitchModeBool)
            {
                _mp.Parameters.Add(Pn110);
            }
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows all nine notch parameters, three frequencies, three widths and three depths. With
        /// auto-notch on, only the three widths Pn184 to Pn186 are disabled.
        /// </summary>
        private void Button_TrapWaveFilterOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            if (AutoNotch == 1)
            {
                _mp.DisabledPns.Add(Pn184.PrimaryNo);
                _mp.DisabledPns.Add(Pn185.PrimaryNo);
                _mp.DisabledPns.Add(Pn186.PrimaryNo);
            }
            _mp.Parameters.Add(Pn181);
            _mp.Parameters.Add(Pn182);
            _mp.Parameters.Add(Pn183);
            _mp.Parameters.Add(Pn184);
            _mp.Parameters.Add(Pn185);
            _mp.Parameters.Add(Pn186);
            _mp.Parameters.Add(Pn187);
            _mp.Parameters.Add(Pn188);
            _mp.Parameters.Add(Pn189);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Same first/second selection as the torque filter, applied to the pairs Pn102/Pn103 and
        /// Pn107/Pn108.
        /// </summary>
        private void Button_SpeedCtrlOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            if (!CanSecondPnVisible || !GainSwitchModeBool || GainSwitchMode != 9)
            {
                _mp.Parameters.Add(Pn102);
                _mp.Parameters.Add(Pn103);
            }
            if (CanSecondPnVisible && GainSwitchModeBool)
            {
                _mp.Parameters.Add(Pn107);
                _mp.Parameters.Add(Pn108);
            }
            // Pn106 does not depend on the gain-switch state and is always added last.
            _mp.Parameters.Add(Pn106);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Shows Pn114 and Pn115.
        /// </summary>
        private void Button_TorqueFeedforwardOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn114);
            _mp.Parameters.Add(Pn115);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Same first/second selection, applied to the position gains Pn104 and Pn109.
        /// </summary>
        private void Button_PosCtrlOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            if (!CanSecondPnVisible || !GainSwitchModeBool || GainSwitchMode != 9)
            {
                _mp.Parameters.Add(Pn104);
            }
            if (CanSecondPnVisible && GainSwitchModeBool)
            {
                _mp.Parameters.Add(Pn109);
            }
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        private void Button_CmdSmoothOnCommand()
        {
            
        }

        /// <summary>
        /// Shows Pn112 and Pn113.
        /// </summary>
        private void Button_SpeedFeedforwardOnCommand()
        {
            _mp = new MultiParasBoxPopup();
            _mp.Parameters.Add(Pn112);
            _mp.Parameters.Add(Pn113);
            _mp.OnSureToDownloadEvent += DownloadParamtersValue;
            UpdatePnValue();
            _mp.ShowDialog();
        }
        /// <summary>
        /// Bound to the disconnect composite command. A null parameter means "any servo". A
        /// parameter that is not this servo, or not an IServo, leaves polling running.
        /// </summary>
        private void StopServoOn(object obj)
        {
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }

            // Cancelling only sets the token; the poll sees it on its next loop check, after its
            // current delay and read have finished.
            _cts?.Cancel();
        }

        /// <summary>
        /// Called for every ConnectEvent. Servos that do not equal _servo are ignored.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                // Keeps the instance delivered by the event, so later reads and writes go to it
                // even when Equals matched a different object.
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
            }
        }

        /// <summary>
        /// async void wrapper that starts the poll without blocking OnNavigatedTo.
        /// MonitorServoAddressAsync catches its own exceptions, so this catch and log mainly cover
        /// failures before the loop starts, such as reading the token when _cts is null.
        /// </summary>
        private async void MonitorServoAddress()
        {
            try
            {
                await MonitorServoAddressAsync(_cts.Token);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read servo parameters.");
            }
        }

        /// <summary>
        /// 轮询监听伺服Pn页面修改情况
        /// </summary>
        private async Task MonitorServoAddressAsync(CancellationToken token)
        {
            // Any exception in the loop, a failed read for instance, cancels _cts and ends polling
            // for good. Only reloading the page starts it again.
            try
            {
                // The token is checked here only. The delay is not given the token, so after a
                // cancel one more delay and read can still run.
                while (!token.IsCancellationRequested)
                {
                    // The wait comes before the read, so the first check happens about 500 ms
                    // after start. That first check may race the initial InitParametersAsync.
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                    int data;
                    if (_servo.SupportMultiAxies)
                    {
                        data = await _servo.MultiAxisProvider.ReadAsync(5151, CurAxis);
                    }
                    else
                    {
                        data = await _servo.ReadAsync(5151);
                    }

                    // 低3位 控制模式
                    int ctrlMode = data & 0x7;

                    // 第8位 模型追踪模式
                    int modelFollowCtrl = (data >> 8) & 0x1;

                    //第9位  全闭环控制模式
                    int fullClosed = (data >> 9) & 0x1;

                    // 第10位
                    int etherCAT = (data >> 10) & 0x1;

                    // Only four fields are compared. A change limited to auto-notch (bit 3) or
                    // gain switching (bits 4 to 7) does not trigger a reload. For example, a word
                    // of 0x135 decodes to control mode 5, model-follow 1, full-closed 0 and
                    // EtherCAT 0.
                    if ((CtrlMode == ctrlMode)
                        && (ModelFollowCtrl == modelFollowCtrl)
                        && (FullClosed == fullClosed)
                        && (EtherCAT == etherCAT))
                    {
                        continue;
                    }

                    // Tells the user the mode changed on the device before the values are
                    // refreshed.
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OnlinePara_Manual_ModeChanged")
                    });
                    // Not awaited. Polling resumes while the reload runs, and the reload stores
                    // the new bits so that later polls match again.
                    InitParametersAsync();
                }
            }
            catch (Exception)
            {
                _cts?.Cancel();
            }
        }

        /// <summary>
        /// 试验运行
        /// </summary>
        private void AutoDetect()
        {
            // Publishes RequestLoadInertiaEvent with no payload; any work happens in its
            // subscribers.
            _eventAggregator.GetEvent<RequestLoadInertiaEvent>().Publish();
        }


        /// <summary>
        /// Writes the Item (4 or 5) at SelectedModeIndex to 5149. An index outside 0 to 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private async void ToggleSelectedMode()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(5149,
                    Modes[SelectedModeIndex].Item);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(5149,
                    Modes[SelectedModeIndex].Item, CurAxis);
            }
        }

        /// <summary>
        /// async void lifecycle hook. The catch swallows every exception from its awaited reads and
        /// writes, so a failure here leaves the page partly loaded with no notice.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // _loaded makes this body run once per instance. Navigating here with no servo or
                // with a disconnected servo skips everything, and _loaded stays false so a later
                // navigation can load.
                if (!_loaded && _servo != null && _servo.Status != ServoStatus.Disconnected)
                {
                    // Set before any await, so a second navigation that arrives while this one is
                    // still awaiting does not start a second load.
                    _loaded = true;
                    // Starts the parameter load without awaiting it. The mode checks below and
                    // InitialComboBox run alongside it.
                    InitParametersAsync();
                    // Must exist before MonitorServoAddress reads _cts.Token.
                    _cts = new CancellationTokenSource();
                    MonitorServoAddress();
                    // The mode check below is skipped entirely while the servo status is On; only
                    // the load, the poll and InitialComboBox run in that case.
                    if (_servo.Status != ServoStatus.On)
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            var s = await _servo.ReadAsync(5138);
                            // An odd value, meaning the low bit is set, shows Notice1 and closes
                            // the page. For example, 3 closes it and 2 goes on to the tuning-mode
                            // check.
                            if (s % 2 != 0)
                            {
                                _interactionRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = _localizationManager.GetString("Tuning_OnlinePara_Manual_Notice1")
                                });
                                OnCloseRequested();
                            }
                            else
                            {
                                // The tuning mode has to be one of the Items in Modes (4 or 5) for
                                // this page to stay open.
                                var tuningMode = await _servo.ReadAsync(5149);
                                if (tuningMode != Modes[0].Item && tuningMode != Modes[1].Item)
                                {
                                    var confirmation = new Confirmation
                                        { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("Tuning_OnlinePara_Manual_Notice2") };
                                    _interactionRequest.Raise(confirmation);
                                    // Confirmed is read as soon as Raise returns. When confirmed,
                                    // the device is switched to Modes[SelectedModeIndex].Item,
                                    // which is 5 by default. Either way the page then closes.
                                    if (confirmation.Confirmed)
                                    {
                                        await _servo.WriteAsync(5149,
                                            Modes[SelectedModeIndex].Item);
                                    }
                                    OnCloseRequested();
                                }
                                else
                                {
                                    // Single cannot fail here because the check above guarantees
                                    // exactly one match. A device value of 4 gives index 0; since
                                    // that differs from the default 1, the setter writes 4 back to
                                    // 5149.
                                    SelectedModeIndex = Modes.IndexOf(Modes.Single(i => i.Item == tuningMode));
                                }
                            }
                        }
                        else
                        {
                            // Same sequence as the single-axis branch, addressed to CurAxis
                            // through MultiAxisProvider.
                            var s = await _servo.MultiAxisProvider.ReadAsync(5138, CurAxis);
                            if (s % 2 != 0)
                            {
                                _interactionRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = _localizationManager.GetString("Tuning_OnlinePara_Manual_Notice1")
                                });
                                OnCloseRequested();
                            }
                            else
                            {
                                var tuningMode = await _servo.MultiAxisProvider.ReadAsync(5149, CurAxis);
                                if (tuningMode != Modes[0].Item && tuningMode != Modes[1].Item)
                                {
                                    var confirmation = new Confirmation
                                        { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("Tuning_OnlinePara_Manual_Notice2") };
                                    _interactionRequest.Raise(confirmation);
                                    if (confirmation.Confirmed)
                                    {
                                        await _servo.MultiAxisProvider.WriteAsync(5149,
                                            Modes[SelectedModeIndex].Item, CurAxis);
                                    }
                                    OnCloseRequested();
                                }
                                else
                                {
                                    SelectedModeIndex = Modes.IndexOf(Modes.Single(i => i.Item == tuningMode));
                                }
                            }
                        }
                    }
                    // Runs after the mode checks, including when they have just requested a close.
                    // It reads Pn005 and sets the two feed-forward modes.
                    InitialComboBox();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// 初始化等参数
        /// </summary>
        private async void InitParametersAsync()
        {
            // One try covers the whole load. The first exception, from a read, an upload or a
            // First that finds no match, stops the remaining lookups, leaves those properties with
            // their earlier values, and shows InitializeParametersFailed.
            try
            {
                int data;
                if (_servo.SupportMultiAxies)
                {
                    data = await _servo.MultiAxisProvider.ReadAsync(5151, CurAxis);
                }
                else
                {
                    data = await _servo.ReadAsync(5151);
                }

                // 低3位 控制模式
                CtrlMode = data & 0x7;

                // 第3位 自动陷波功能
                AutoNotch = (data >> 3) & 0x1;

                // 第4~7位 增益切换功能
                GainSwitchMode = (data >> 4) & 0xF;
                // Derived from the decoded mode, not read separately. For example, bits 4 to 7
                // equal to 3 give GainSwitchMode 3 and GainSwitchModeBool true.
                GainSwitchModeBool = GainSwitchMode != 0;
                // 第8位 模型追踪模式
                ModelFollowCtrl = (data >> 8) & 0x1;
                //第9位  全闭环控制模式
                FullClosed = (data >> 9) & 0x1;
                // 第10位
                EtherCAT = (data >> 10) & 0x1;

                // Walks the public properties that carry LinerParameteroAttribute and records the
                // names whose numbers _servo.Parameters does not contain. The check is not limited
                // to CurAxis.
                var missingParameterNames = new List<string>();
                foreach (var propertyInfo in GetType().GetProperties())
                {
                    if (propertyInfo.GetCustomAttribute<LinerParameteroAttribute>() != null)
                    {
                        // Drops the two-letter prefix and parses the rest. "Pn112" gives 112, and
                        // "Pn005" gives "005", which is 5. A property name whose tail is not
                        // numeric makes int.Parse throw.
                        var pnNo = int.Parse(new string(propertyInfo.Name.Skip(2).ToArray()));
                        if (!_servo.Parameters.Exists(s => s.PrimaryNo == pnNo))
                        {
                            missingParameterNames.Add(propertyInfo.Name);
                        }
                    }
                }

                // Each parameter is located first and then uploaded. With multiple axes the list
                // is first filtered to entries whose AxisNo equals CurAxis.AxisNumber, so for axis
                // 2 this picks the axis-2 entry with PrimaryNo 112. First throws when no entry
                // matches.
                Pn112 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 112)
                    : _servo.Parameters.First(p => p.PrimaryNo == 112);
                // Stores the uploaded value into the Parameter object found above. That object
                // comes from _servo.Parameters, so the new value is visible to anyone else holding
                // that list.
                Pn112.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn112, CurAxis)
                    : await _servo.Upload(Pn112);

                Pn113 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 113)
                    : _servo.Parameters.First(p => p.PrimaryNo == 113);
                Pn113.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn113, CurAxis)
                    : await _servo.Upload(Pn113);

                Pn104 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 104)
                    : _servo.Parameters.First(p => p.PrimaryNo == 104);
                Pn104.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn104, CurAxis)
                    : await _servo.Upload(Pn104);

                Pn114 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 114)
                    : _servo.Parameters.First(p => p.PrimaryNo == 114);
                Pn114.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn114, CurAxis)
                    : await _servo.Upload(Pn114);

                Pn115 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 115)
                    : _servo.Parameters.First(p => p.PrimaryNo == 115);
                Pn115.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn115, CurAxis)
                    : await _servo.Upload(Pn115);

                Pn102 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 102)
                    : _servo.Parameters.First(p => p.PrimaryNo == 102);
                Pn102.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn102, CurAxis)
                    : await _servo.Upload(Pn102);

                Pn103 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 103)
                    : _servo.Parameters.First(p => p.PrimaryNo == 103);
                Pn103.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn103, CurAxis)
                    : await _servo.Upload(Pn103);

                Pn106 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 106)
                    : _servo.Parameters.First(p => p.PrimaryNo == 106);
                Pn106.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn106, CurAxis)
                    : await _servo.Upload(Pn106);

                Pn181 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 181)
                    : _servo.Parameters.First(p => p.PrimaryNo == 181);
                Pn181.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn181, CurAxis)
                    : await _servo.Upload(Pn181);

                Pn182 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 182)
                    : _servo.Parameters.First(p => p.PrimaryNo == 182);
                Pn182.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn182, CurAxis)
                    : await _servo.Upload(Pn182);

                Pn183 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 183)
                    : _servo.Parameters.First(p => p.PrimaryNo == 183);
                Pn183.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn183, CurAxis)
                    : await _servo.Upload(Pn183);

                Pn184 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 184)
                    : _servo.Parameters.First(p => p.PrimaryNo == 184);
                Pn184.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn184, CurAxis)
                    : await _servo.Upload(Pn184);

                Pn185 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 185)
                    : _servo.Parameters.First(p => p.PrimaryNo == 185);
                Pn185.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn185, CurAxis)
                    : await _servo.Upload(Pn185);

                Pn186 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 186)
                    : _servo.Parameters.First(p => p.PrimaryNo == 186);
                Pn186.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn186, CurAxis)
                    : await _servo.Upload(Pn186);

                Pn187 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 187)
                    : _servo.Parameters.First(p => p.PrimaryNo == 187);
                Pn187.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn187, CurAxis)
                    : await _servo.Upload(Pn187);

                Pn188 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 188)
                    : _servo.Parameters.First(p => p.PrimaryNo == 188);
                Pn188.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn188, CurAxis)
                    : await _servo.Upload(Pn188);

                Pn189 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 189)
                    : _servo.Parameters.First(p => p.PrimaryNo == 189);
                Pn189.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn189, CurAxis)
                    : await _servo.Upload(Pn189);

                Pn105 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 105)
                    : _servo.Parameters.First(p => p.PrimaryNo == 105);
                Pn105.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn105, CurAxis)
                    : await _servo.Upload(Pn105);

                Pn173 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 173)
                    : _servo.Parameters.First(p => p.PrimaryNo == 173);
                Pn173.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn173, CurAxis)
                    : await _servo.Upload(Pn173);

                Pn175 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 175)
                    : _servo.Parameters.First(p => p.PrimaryNo == 175);
                Pn175.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn175, CurAxis)
                    : await _servo.Upload(Pn175);

                Pn401 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 401)
                    : _servo.Parameters.First(p => p.PrimaryNo == 401);
                Pn401.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn401, CurAxis)
                    : await _servo.Upload(Pn401);
                Pn402 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 402)
                    : _servo.Parameters.First(p => p.PrimaryNo == 402);
                Pn402.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn402, CurAxis)
                    : await _servo.Upload(Pn402);

                Pn135 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 135)
                    : _servo.Parameters.First(p => p.PrimaryNo == 135);
                Pn135.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn135, CurAxis)
                    : await _servo.Upload(Pn135);

                Pn121 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 121)
                    : _servo.Parameters.First(p => p.PrimaryNo == 121);
                Pn121.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn121, CurAxis)
                    : await _servo.Upload(Pn121);

                Pn122 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 122)
                    : _servo.Parameters.First(p => p.PrimaryNo == 122);
                Pn122.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn122, CurAxis)
                    : await _servo.Upload(Pn122);

                Pn109 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 109)
                    : _servo.Parameters.First(p => p.PrimaryNo == 109);
                Pn109.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn109, CurAxis)
                    : await _servo.Upload(Pn109);

                Pn107 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 107)
                    : _servo.Parameters.First(p => p.PrimaryNo == 107);
                Pn107.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn107, CurAxis)
                    : await _servo.Upload(Pn107);

                Pn108 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 108)
                    : _servo.Parameters.First(p => p.PrimaryNo == 108);
                Pn108.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn108, CurAxis)
                    : await _servo.Upload(Pn108);

                Pn110 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 110)
                    : _servo.Parameters.First(p => p.PrimaryNo == 110);
                Pn110.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn110, CurAxis)
                    : await _servo.Upload(Pn110);

                Pn123 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 123)
                    : _servo.Parameters.First(p => p.PrimaryNo == 123);
                Pn123.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn123, CurAxis)
                    : await _servo.Upload(Pn123);

                Pn126 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 126)
                    : _servo.Parameters.First(p => p.PrimaryNo == 126);
                Pn126.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn126, CurAxis)
                    : await _servo.Upload(Pn126);

                Pn125 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 125)
                    : _servo.Parameters.First(p => p.PrimaryNo == 125);
                Pn125.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn125, CurAxis)
                    : await _servo.Upload(Pn125);

                Pn124 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 124)
                    : _servo.Parameters.First(p => p.PrimaryNo == 124);
                Pn124.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn124, CurAxis)
                    : await _servo.Upload(Pn124);

                Pn306 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 306)
                    : _servo.Parameters.First(p => p.PrimaryNo == 306);
                Pn306.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn306, CurAxis)
                    : await _servo.Upload(Pn306);

                Pn307 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 307)
                    : _servo.Parameters.First(p => p.PrimaryNo == 307);
                Pn307.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn307, CurAxis)
                    : await _servo.Upload(Pn307);

                Pn309 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 309)
                    : _servo.Parameters.First(p => p.PrimaryNo == 309);
                Pn309.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn309, CurAxis)
                    : await _servo.Upload(Pn309);

                Pn311 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 311)
                    : _servo.Parameters.First(p => p.PrimaryNo == 311);
                Pn311.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn311, CurAxis)
                    : await _servo.Upload(Pn311);

                Pn308 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 308)
                    : _servo.Parameters.First(p => p.PrimaryNo == 308);
                Pn308.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn308, CurAxis)
                    : await _servo.Upload(Pn308);

                Pn310 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 310)
                    : _servo.Parameters.First(p => p.PrimaryNo == 310);
                Pn310.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn310, CurAxis)
                    : await _servo.Upload(Pn310);

                // Subscribed after the upload has set the value, so the initial read does not
                // trigger a download. From then on, any change to Pn310.Value is downloaded at
                // once, without the popup's confirm step.
                Pn310.PropertyChanged += OnParameterPropertyChanged;

                Pn151 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 151)
                    : _servo.Parameters.First(p => p.PrimaryNo == 151);
                Pn151.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn151, CurAxis)
                    : await _servo.Upload(Pn151);

                Pn155 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 155)
                    : _servo.Parameters.First(p => p.PrimaryNo == 155);
                Pn155.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn155, CurAxis)
                    : await _servo.Upload(Pn155);

                Pn153 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 153)
                    : _servo.Parameters.First(p => p.PrimaryNo == 153);
                Pn153.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn153, CurAxis)
                    : await _servo.Upload(Pn153);

                Pn154 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 154)
                    : _servo.Parameters.First(p => p.PrimaryNo == 154);
                Pn154.Value = _servo.SupportMultiAxies
                    ? await _servo.MultiAxisProvider.Upload(Pn154, CurAxis)
                    : await _servo.Upload(Pn154);

                // Pn005 is looked up here, or in InitialComboBox if that runs first. Its value is
                // read in InitialComboBox, which splits it into the two feed-forward modes.
                Pn005 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 5)
                    : _servo.Parameters.First(p => p.PrimaryNo == 5);

                // Pn214 and Pn213 are loaded only for servos that are not linear-motor types. This
                // block uses the single-axis lookup and Upload even when SupportMultiAxies is
                // true.
                if (!_servo.IsLinearMotorType())
                {
                    Pn214 = _servo.Parameters.First(p => p.PrimaryNo == 214);
                    Pn214.Value = await _servo.Upload(Pn214);
                    Pn213 = _servo.Parameters.First(p => p.PrimaryNo == 213);
                    Pn213.Value = await _servo.Upload(Pn213);
                }
            }
            catch (Exception)
            {
                _interactionRequest.Raise(new Notification
                { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("InitializeParametersFailed") });
            }
        }

        /// <summary>
        /// Handles PropertyChanged from a Parameter and downloads its new Value. Changes to other
        /// properties are ignored.
        /// </summary>
        private async void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the name as a literal string, so only a notification named exactly "Value"
            // causes a download.
            if (sender is Parameter && e.PropertyName == "Value")
            {
                var parameter = sender as Parameter;
                if (!_servo.SupportMultiAxies)
                {
                    // The cast needs a non-null Value; a null Value throws
                    // InvalidOperationException inside this async void handler.
                    await _servo.Download(parameter.PrimaryNo, (int)parameter.Value.Value);
                }
                else
                {
                    await _servo.MultiAxisProvider.Download(parameter.PrimaryNo, (int)parameter.Value.Value, CurAxis);
                }
            }
        }



        /// <summary>
        /// The four hex digits of Pn005 as characters. Index 0 holds the speed feed-forward mode
        /// and index 1 the torque feed-forward mode; the other two are kept only so the word can be
        /// reassembled. InitialComboBox replaces the whole array on each read.
        /// </summary>
        char[] _pn005ChildValues = new char[4];

        /// <summary>
        /// The raw Pn005 value from the last read in InitialComboBox.
        /// </summary>
        private long _pn005ParentValue;

        /// <summary>
        /// Reads Pn005 and splits it into the two feed-forward digits. It can run before
        /// InitParametersAsync has reached Pn005, so it does the lookup itself when the property is
        /// still null.
        /// </summary>
        private async void InitialComboBox()
        {
            if (Pn005 == null)
            {
                Pn005 = _servo.SupportMultiAxies
                    ? _servo.Parameters.Where(s => s.AxisNo == (long)CurAxis.AxisNumber).First(p => p.PrimaryNo == 5)
                    : _servo.Parameters.First(p => p.PrimaryNo == 5);
            }
            int data;
            if (_servo.SupportMultiAxies)
            {
                data = await _servo.MultiAxisProvider.Upload(Pn005, CurAxis);
            }
            else
            {
                data = await _servo.Upload(Pn005);
            }
            // The digit array has to be refreshed before either mode property is assigned, because
            // their setters rebuild the whole word from it.
            _pn005ParentValue = data;
            // PadLeft keeps at least four digits so that indices 0 and 1 are the top two. For
            // example, 0x12 becomes "0012", giving speed 0 and torque 0. A value above 0xFFFF
            // gives more than four digits, and the indices then point at different digits.
            var temp = Convert.ToString(_pn005ParentValue, 16).PadLeft(4, '0');
            _pn005ChildValues = temp.ToCharArray();
            // Assigned before the torque mode. Each assignment that changes the stored mode also
            // downloads the recombined word, which at this point equals the value just read.
            SpeedFeedForwardMode = Convert.ToInt32(_pn005ChildValues[0].ToString(), 16);
            TorqueFeedForwardMode = Convert.ToInt32(_pn005ChildValues[1].ToString(), 16);
        }
        /// <summary>
        /// Tear-down when the region closes the document. It stops the poll, drops the event
        /// subscriptions and the disconnect registration, and closes the mutex entry keyed by the
        /// title string.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            _cts?.Cancel();
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            // Removes the LocalizedEvent handler, which this class does not subscribe anywhere.
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopServoOnCommand);
            MutexContainer.Close("Tuning_OnlinePara_Manual_Title");
            // Returning true lets the close go ahead.
            return true;
        }
        /// <summary>
        /// Nothing is released here; cleanup is done in OnClosing.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
