/*
 * Backs the gantry programmable JOG document for the servo that is current when the view model is
 * built. On navigation it reads parameters 164–171, 223, 224, 420 and 429, sends CONNECT, may
 * switch every axis on, uploads the values, asks the drive to calculate, then draws a
 * speed/position profile for PJOG0 and PJOG1. Apply downloads the edited parameters to every motor
 * axis and recalculates. The ON/OFF and RUN/STOP toggles write motion commands, using connection
 * flags that OnConnect keeps. Closing unsubscribes and, while connected, switches the servo off
 * and disconnects PJOG.
 */
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Operation.ViewModels
{
    /// <summary>
    /// 龙门设备可编程JOG VM类
    /// </summary>
    public class GantryPJOGViewModel : DocumentViewModel, IDocumentCloseRequest, IDocumentCloseAware, INeedServoON
    {
        #region 常量
        /// <summary>
        /// 时间轴
        /// </summary>
        private const string TIME_AXIS = "TimeAxis";
        /// <summary>
        /// 速度轴
        /// </summary>
        private const string SPEED_AXIS = "SpeedAxis";
        /// <summary>
        /// 位置轴
        /// </summary>
        private const string POSITION_AXIS = "PositionAxis";
        #endregion

        #region 变量
        /// <summary>
        /// 第一个电机
        /// </summary>
        private IMotor _firstMotor = null;

        /// <summary>
        /// 运行模式
        /// </summary>
        private int _selectedMode;

        /// <summary>
        /// 伺服ON/OFF
        /// </summary>
        private bool _servoOnOff;

        /// <summary>
        /// RUN/STOP
        /// </summary>
        private bool _servoRunStop;

        /// <summary>
        /// 正向PlotModel
        /// </summary>
        private PlotModel _forwardPlotModel;

        /// <summary>
        /// 负向PlotModel
        /// </summary>
        private PlotModel _backwardPlotModel;

        /// <summary>
        /// 编程JOG0t1
        /// </summary>
        private Parameter _pn164;

        /// <summary>
        /// 编程JOG0t2
        /// </summary>
        private Parameter _pn165;

        /// <summary>
        /// 编程JOG0n
        /// </summary>
        private Parameter _pn166;

        /// <summary>
        /// 编程JOG0等待
        /// </summary>
        private Parameter _pn167;

        /// <summary>
        /// 编程JOG1t1
        /// </summary>
        private Parameter _pn168;

        /// <summary>
        /// 编程JOG1t2
        /// </summary>
        private Parameter _pn169;

        /// <summary>
        /// 编程JOG1n
        /// </summary>
        private Parameter _pn170;

        /// <summary>
        /// 编程JOG1等待
        /// </summary>
        private Parameter _pn171;

        /// <summary>
        /// 编程JOG0加速时间
        /// </summary>
        private int _pjog0Acc;

        /// <summary>
        /// 编程JOG0恒速时间
        /// </summary>
        private int _pjog0Const;

        /// <summary>
        /// 编程JOG0顶点
        /// </summary>
        private int _pjog0Top;

        /// <summary>
        /// 编程JOG1加速时间
        /// </summary>
        private int _pjog1Acc;

        /// <summary>
        /// 编程JOG1恒速时间
        /// </summary>
        private int _pjog1Const;

        /// <summary>
        /// 编程JOG1顶点
        /// </summary>
        private int _pjog1Top;

        /// <summary>
        /// 是否可以服务ON之前置为服务OFF
        /// </summary>
        private bool _canSOffBeforeSOn;

        /// <summary>
        /// 是否已连接
        /// </summary>
        private bool _isOnConnected;

        /// <summary>
        /// 是否为往复模式
        /// </summary>
        private bool _isRecoprpcate;

        /// <summary>
        /// 运行模式
        /// </summary>
        private Parameter _pn420;

        /// <summary>
        /// 往复动作等待时间
        /// </summary>
        private Parameter _pn429;

        /// <summary>
        /// 编程JOG0加减速时间指定
        /// </summary>
        private Parameter _pn223;

        /// <summary>
        /// 编程JOG1加减速时间指定
        /// </summary>
        private Parameter _pn224;
        #endregion

        /// <summary>
        /// 交互请求
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// 交互请求
        /// </summary>
        public IInteractionRequest InteractionRequest { get => _interactionRequest; }

        /// <summary>
        /// 伺服ON/OFF
        /// </summary>
        public bool ServoOnOff { get => _servoOnOff; set => SetProperty(ref _servoOnOff, value); }

        /// <summary>
        /// RUN/STOP
        /// </summary>
        public bool ServoRunStop { get => _servoRunStop; set => SetProperty(ref _servoRunStop, value); }

        /// <summary>
        /// 速度颜色
        /// </summary>
        private OxyColor _speedColor = OxyColor.FromRgb(33, 149, 242);

        /// <summary>
        /// 位置颜色
        /// </summary>
        private OxyColor _positionColor = OxyColor.FromRgb(243, 67, 54);

        /// <summary>
        /// 白颜色
        /// </summary>
        private OxyColor _whiteColor = OxyColor.FromRgb(255, 255, 255);

        /// <summary>
        /// 模式列表
        /// </summary>
        public ObservableCollection<string> Modes { get; } = new ObservableCollection<string>() { "Continuous", "SingleStep" };

        /// <summary>
        /// 正向PlotModel
        /// </summary>
        public PlotModel ForwardPlotModel { get => _forwardPlotModel; set => SetProperty(ref _forwardPlotModel, value); }

        /// <summary>
        /// 负向PlotModel
        /// </summary>
        public PlotModel BackwardPlotModel { get => _backwardPlotModel; set => SetProperty(ref _backwardPlotModel, value); }

        /// <summary>
        /// 关闭文档事件
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// 是否为往复模式
        /// </summary>
        public bool IsRecoprpcate { get => _isRecoprpcate; set => SetProperty(ref _isRecoprpcate, value); }

        /// <summary>
        /// 编程JOG0t1
        /// </summary>
        public Parameter Pn164 { get => _pn164; set => SetProperty(ref _pn164, value); }

        /// <summary>
        /// 编程JOG0t2
        /// </summary>
        public Parameter Pn165 { get => _pn165; set => SetProperty(ref _pn165, value); }

        /// <summary>
        /// 编程JOG0n
        /// </summary>
        public Parameter Pn166 { get => _pn166; set => SetProperty(ref _pn166, value); }

        /// <summary>
        /// 编程JOG0等待
        /// </summary>
        public Parameter Pn167 { get => _pn167; set => SetProperty(ref _pn167, value); }

        /// <summary>
        /// 编程JOG1t1
        /// </summary>
        public Parameter Pn168 { get => _pn168; set => SetProperty(ref _pn168, value); }

        /// <summary>
        /// 编程JOG1t2
        /// </summary>
        public Parameter Pn169 { get => _pn169; set => SetProperty(ref _pn169, value); }

        /// <summary>
        /// 编程JOG1n
        /// </summary>
        public Parameter Pn170 { get => _pn170; set => SetProperty(ref _pn170, value); }

        /// <summary>
        /// 编程JOG1等待
        /// </summary>
        public Parameter Pn171 { get => _pn171; set => SetProperty(ref _pn171, value); }

        /// <summary>
        /// 运行模式
        /// </summary>
        public Parameter Pn420 { get => _pn420; set => SetProperty(ref _pn420, value); }

        /// <summary>
        /// 往复动作等待时间
        /// </summary>
        public Parameter Pn429 { get => _pn429; set => SetProperty(ref _pn429, value); }

        /// <summary>
        /// 编程JOG0加减速时间指定
        /// </summary>
        public Parameter Pn223 { get => _pn223; set => SetProperty(ref _pn223, value); }

        /// <summary>
        /// 编程JOG1加减速时间指定
        /// </summary>
        public Parameter Pn224 { get => _pn224; set => SetProperty(ref _pn224, value); }

        /// <summary>
        /// 编程JOG0加速时间
        /// </summary>
        public int PJOG0Acc { get => _pjog0Acc; set => SetProperty(ref _pjog0Acc, value); }

        /// <summary>
        /// 编程JOG0恒速时间
        /// </summary>
        public int PJOG0Const { get => _pjog0Const; set => SetProperty(ref _pjog0Const, value); }

        /// <summary>
        /// 编程JOG0顶点
        /// </summary>
        public int PJOG0Top { get => _pjog0Top; set => SetProperty(ref _pjog0Top, value); }

        /// <summary>
        /// 编程JOG1加速时间
        /// </summary>
        public int PJOG1Acc { get => _pjog1Acc; set => SetProperty(ref _pjog1Acc, value); }

        /// <summary>
        /// 编程JOG1恒速时间
        /// </summary>
        public int PJOG1Const { get => _pjog1Const; set => SetProperty(ref _pjog1Const, value); }

        /// <summary>
        /// 编程JOG1顶点
        /// </summary>
        public int PJOG1Top { get => _pjog1Top; set => SetProperty(ref _pjog1Top, value); }

        /// <summary>
        /// 设备断开时的伺服OFF命令
        /// </summary>
        private ICommand ServoOffCommand { get; }

        /// <summary>
        /// 应用命令
        /// </summary>
        public ICommand ApplyCommand { get; }

        /// <summary>
        /// 设备伺服ON/OFF命令
        /// </summary>
        public DelegateCommand<bool?> OnOffCommand { get; }

        /// <summary>
        /// 设备单步/连续运行暂停命令
        /// </summary>
        public DelegateCommand<bool?> RunStopCommand { get; }

        /// <summary>
        /// 选择的模式
        /// </summary>
        public int SelectedMode
        {
            get => _selectedMode;
            set
            {
                // PJOGRecover is sent only when the index really changes; assigning the current
                // value again writes nothing. The writes run on a background task, so the setter
                // returns before any axis has received the command.
                if (SetProperty(ref _selectedMode, value))
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            // Axes get the command one after another, each write awaited before
                            // the next one starts.
                            foreach (var axis in _servo.Motors)
                            {
                                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover, axis.AxisInfo);
                            }
                        });
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="containerProvider"></param>
        public GantryPJOGViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is fixed here, when the document is built. IsNavigationTarget compares
            // later requests against this instance, and every command in the class is sent to it
            // or to its axes.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            // TitleKey is also used as the localization key for every notification title this view
            // model raises.
            TitleKey = "Run_GantryProgrammingJOG";
            Icon = XamlEnum.file_medicalrecord;

            // 应用
            ApplyCommand = new DelegateCommand(Apply);

            // 设备ON/OFF命令
            OnOffCommand = new DelegateCommand<bool?>(ToggleOnOff);

            // 设备RUN/STOP命令
            RunStopCommand = new DelegateCommand<bool?>(ToggleRunStop);

            // 设备断开或切换电机时，先置伺服为Off
            ServoOffCommand = new DelegateCommand<object>(ServoOffAsync);
            // Registration lets a disconnect run ServoOffAsync. That method returns early when
            // given a different servo, so only disconnects of this document's servo clear the ON
            // toggle. UnSubscribeEvent removes the registration again.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(ServoOffCommand);

            // 订阅连接结果
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            // 初始化绘图容器
            InitPlot();

            NeedDisplayMotor = false;

            // First throws if the servo has no motors. ToggleOnOff checks only this motor's
            // CanServoOn, while CanToggleServoONStatus checks every axis.
            _firstMotor = _servo.Motors.First();
        }

        /// <summary>
        /// 本地化后事件
        /// </summary>
        /// <param name="args"></param>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            // A language change rebuilds both plot models so the titles are translated. The new
            // models have no series, so the profile is redrawn from the last calculated values,
            // but only once OnNavigatedTo has loaded Pn164 and Pn168.
            base.OnLocalized(args);
            InitPlot();
            if (Pn164 != null && Pn168 != null)
            {
                Plot();
            }
        }

        /// <summary>
        /// 连接时执行
        /// </summary>
        /// <param name="args"></param>
        private void OnConnect(ConnectEventArgs args)
        {
            // Events for other servos are ignored. For a match, the reference is replaced with the
            // event's object so later commands use it.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                // The three checks below read Enabled after SetSonEnabled has handled these
                // arguments.
                SetSonEnabled(args);

                #region 服务状态
                // 当前服务状态为没连接，把连接编码以及服务状态重置
                if (!Enabled)
                {
                    // While disabled, both connection flags are reset. The next enable sets them
                    // again, so the next servo ON first writes ServoOFF.
                    _isOnConnected = false;
                    _canSOffBeforeSOn = false;
                    if (ServoOnOff)
                    {
                        ServoOnOff = false;
                    }
                }
                // Losing the connection while the servo reports Run also clears the RUN/STOP
                // toggle.
                if (!Enabled
                 && _servo.Status == ServoStatus.Run)
                {
                    ServoRunStop = false;
                }
                // Only the change from not connected to enabled sets the flags. Later events while
                // still enabled leave _canSOffBeforeSOn as ToggleOnOff left it, so the extra
                // ServoOFF happens once per connection.
                if (Enabled
                 && !_isOnConnected)
                {
                    _isOnConnected = true;
                    _canSOffBeforeSOn = true;
                }
                #endregion
            }
        }

        #region 绘图

        /// <summary>
        /// 初始化绘图
        /// </summary>
        private void InitPlot()
        {
            #region PJOG0

            // Each model gets three axes keyed by the constants above. Plot later finds the time
            // axis by key with First, so the keys must stay present and unique in both models.
            ForwardPlotModel = new PlotModel()
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG0Curve"),
                TitleColor = _whiteColor
            };
            // The forward time axis starts at the bottom. Plot moves it to the top or bottom
            // according to the sign of the speed it draws.
            ForwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = TIME_AXIS,
                Position = AxisPosition.Bottom,
                Title = _localizationManager.GetString("Run_ProgrammingJOG_TimeAxis"),
                MajorGridlineStyle = LineStyle.DashDotDot,
                AxislineColor = _whiteColor,
                ExtraGridlineColor = _whiteColor,
                MajorGridlineColor = _whiteColor.ChangeIntensity(0.5),
                MinorGridlineColor = _whiteColor,
                MinorTicklineColor = _whiteColor,
                TextColor = _whiteColor,
                TicklineColor = _whiteColor,
                TitleColor = _whiteColor
            });

            // Speed uses the left axis and position the right. Linear motor types pick the
            // "_Linear" title keys for both.
            ForwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = SPEED_AXIS,
                Position = AxisPosition.Left,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),
                MajorGridlineStyle = LineStyle.DashDotDot,
                AxislineColor = _speedColor,
                ExtraGridlineColor = _speedColor,
                MajorGridlineColor = _speedColor.ChangeIntensity(0.5),
                MinorGridlineColor = _speedColor,
                MinorTicklineColor = _speedColor,
                TextColor = _speedColor,
                TicklineColor = _speedColor,
                TitleColor = _speedColor
            });

            // Unlike the time and speed axes, no MajorGridlineStyle is set here, so the position
            // axis keeps OxyPlot's default grid style.
            ForwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = POSITION_AXIS,
                Position = AxisPosition.Right,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = _positionColor,
                ExtraGridlineColor = _positionColor,
                MajorGridlineColor = _positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = _positionColor,
                MinorTicklineColor = _positionColor,
                TextColor = _positionColor,
                TicklineColor = _positionColor,
                TitleColor = _positionColor
            });

            #endregion

            #region PJOG1

            // The PJOG1 model repeats the forward layout with its own title. Only the starting
            // side of its time axis differs.
            BackwardPlotModel = new PlotModel()
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG1Curve"),
                TitleColor = _whiteColor
            };
            // Starting at the top is only the initial layout. Plot sets the position on every
            // redraw.
            BackwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = TIME_AXIS,
                Position = AxisPosition.Top,
                Title = _localizationManager.GetString("Run_ProgrammingJOG_TimeAxis"),
                MajorGridlineStyle = LineStyle.DashDotDot,
                AxislineColor = _whiteColor,
                ExtraGridlineColor = _whiteColor,
                MajorGridlineColor = _whiteColor.ChangeIntensity(0.5),
                MinorGridlineColor = _whiteColor,
                MinorTicklineColor = _whiteColor,
                TextColor = _whiteColor,
                TicklineColor = _whiteColor,
                TitleColor = _whiteColor
            });

            BackwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = SPEED_AXIS,
                Position = AxisPosition.Left,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),

                MajorGridlineStyle = LineStyle.DashDotDot,
                AxislineColor = _speedColor,
                ExtraGridlineColor = _speedColor,
                MajorGridlineColor = _speedColor.ChangeIntensity(0.5),
                MinorGridlineColor = _speedColor,
                MinorTicklineColor = _speedColor,
                TextColor = _speedColor,
                TicklineColor = _speedColor,
                TitleColor = _speedColor
            });

            BackwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = POSITION_AXIS,
                Position = AxisPosition.Right,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = _positionColor,
                ExtraGridlineColor = _positionColor,
                MajorGridlineColor = _positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = _positionColor,
                MinorTicklineColor = _positionColor,
                TextColor = _positionColor,
                TicklineColor = _positionColor,
                TitleColor = _positionColor
            });

            #endregion
        }

        /// <summary>
        /// 应用
        /// </summary>
        private async void Apply()
        {
            // Only run mode 1 does anything. With any other Pn420 value the button downloads
            // nothing and recalculates nothing.
            if ((int)Pn420.Value == 1)
            {
                // Each axis gets the full parameter set in turn, followed by JOGP1Reciprocate or
                // JOGRecipCancel depending on IsRecoprpcate. The calculation runs once, after every axis has been written.
                // Pn420 itself is only read here and never downloaded.
                foreach (var axis in _servo.Motors)
                {
                    // Each download sends the parameter number and its value cast to int to one
                    // axis.
                    await _servo.MultiAxisProvider.Download(Pn164.PrimaryNo, (int)Pn164.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn165.PrimaryNo, (int)Pn165.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn166.PrimaryNo, (int)Pn166.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn167.PrimaryNo, (int)Pn167.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn168.PrimaryNo, (int)Pn168.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn169.PrimaryNo, (int)Pn169.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn170.PrimaryNo, (int)Pn170.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn171.PrimaryNo, (int)Pn171.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn429.PrimaryNo, (int)Pn429.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn223.PrimaryNo, (int)Pn223.Value, axis.AxisInfo);
                    await _servo.MultiAxisProvider.Download(Pn224.PrimaryNo, (int)Pn224.Value, axis.AxisInfo);
                    // The reciprocation command is written per axis, after that axis has received
                    // all eleven parameters.
                    if (IsRecoprpcate)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGP1Reciprocate, axis.AxisInfo);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGRecipCancel, axis.AxisInfo);
                    }
                }
                // The calculation and redraw start only after the last axis has been written, so
                // the curve reflects the downloaded set.
                await CalculateAsync();
            }
        }

        /// <summary>
        /// 计算
        /// </summary>
        private async Task CalculateAsync()
        {
            // The calculate command goes through the servo's own WriteAsync, not the multi-axis
            // provider.
            await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGCalculate);
            // PJOGCalculate is written only to the servo itself, not to each axis. The loop then polls
            // every 10 ms until the value read from MOTION_STATUS, shifted right by 6, is exactly 1. That
            // means bit 6 is set and every higher bit is clear. Only after that are the six
            // results in 4194..4199 read.
            while ((await _servo.ReadNoErrorAsync(AddressConstant.MOTION_STATUS) >> 6) != 1)
            {
                // Bits 0–5 are shifted away and do not matter: 0x7F gives 1 and ends the loop,
                // while 0xC0 gives 3 and keeps it polling. There is no timeout, so the method
                // waits until that state is read.
                await Task.Delay(10);
            }
            // Each setter raises a change notification, so the displayed results update one by one
            // before Plot runs.
            PJOG0Acc = await _servo.ReadAsync(4194u);
            PJOG0Const = await _servo.ReadAsync(4195u);
            PJOG0Top = await _servo.ReadAsync(4196u);
            PJOG1Acc = await _servo.ReadAsync(4197u);
            PJOG1Const = await _servo.ReadAsync(4198u);
            PJOG1Top = await _servo.ReadAsync(4199u);
            // Both curves are redrawn from the six values just read.
            Plot();
        }

        /// <summary>
        /// 绘图
        /// </summary>
        private void Plot()
        {
            // The sign of Pn164 decides the direction drawn for PJOG0. The drive returns the top
            // speed as read, and the code flips it. Pn164 is stored through a short cast in
            // OnNavigatedTo, so an uploaded 65535 becomes -1 and draws a negative curve.
            if (Pn164.Value < 0L)
            {
                Plot(ForwardPlotModel, PJOG0Acc, PJOG0Const, -PJOG0Top);
            }
            else
            {
                Plot(ForwardPlotModel, PJOG0Acc, PJOG0Const, PJOG0Top);
            }

            // Pn168 decides the sign of the PJOG1 curve in the same way.
            if (Pn168.Value < 0L)
            {
                Plot(BackwardPlotModel, PJOG1Acc, PJOG1Const, -PJOG1Top);
            }
            else
            {
                Plot(BackwardPlotModel, PJOG1Acc, PJOG1Const, PJOG1Top);
            }
        }

        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="plotModel"></param>
        /// <param name="t1">t1</param>
        /// <param name="t2">t2</param>
        /// <param name="n">n</param>
        private void Plot(PlotModel plotModel, int t1, int t2, int n)
        {
            // Old series are removed first, so each call shows only the profile for these
            // arguments.
            plotModel.Series.Clear();

            double start = 0;
            // The profile is a trapezoid: t1 to ramp up, t2 at constant speed, and t1 again to
            // ramp down. With t1 = 100 and t2 = 200, end is 400.
            double end = 2 * t1 + t2;
            // A zero duration leaves an empty chart and keeps the axis ranges from the previous
            // draw.
            if (end == 0)
            {
                plotModel.Series.Clear();
                plotModel.InvalidatePlot(true);
                return;
            }

            #region 速度图线

            LineSeries velocity = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            // The three speed segments for t1 = 100, t2 = 200 and n = 1000 run through (0,0),
            // (100,1000), (300,1000) and (400,0).
            velocity.Points.Add(new DataPoint(0, 0));
            velocity.Points.Add(new DataPoint(t1, n));
            plotModel.Series.Add(velocity);

            LineSeries velocity2 = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            velocity2.Points.Add(new DataPoint(t1, n));
            velocity2.Points.Add(new DataPoint(t1 + t2, n));
            plotModel.Series.Add(velocity2);

            LineSeries velocity3 = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            velocity3.Points.Add(new DataPoint(t1 + t2, n));
            velocity3.Points.Add(new DataPoint(2 * t1 + t2, 0));
            plotModel.Series.Add(velocity3);
            #endregion

            #region 位置图线
            // Position is sampled over [0, end] in 100 equal steps: with end = 400 the step is 4.
            // It is drawn as a curve against the right-hand axis.
            plotModel.Series.Add(new FunctionSeries(x =>
            {
                double position;
                // t1 * n / 2 is evaluated in int before it becomes a double, so t1 = 3 and n = 1
                // give 1, not 1.5. For t1 = 100 and n = 1000 it is 50000, the area under the ramp.
                double velocity_0_t1 = t1 * n / 2;
                // The distance covered at constant speed: 200 * 1000 = 200000 for the example.
                double traveling_velocity = t2 * n;

                if (x <= t1)
                {
                    // Under constant acceleration, position grows with the square of elapsed time:
                    // x = 50 gives 0.25 * 50000 = 12500.
                    position = x / t1 * (x / t1) * velocity_0_t1;
                }
                else if (x <= t1 + t2)
                {
                    // Position grows linearly during cruise: x = 300 gives 50000 + 200000 =
                    // 250000.
                    position = velocity_0_t1 + (x - t1) / t2 * traveling_velocity;
                }
                else
                {
                    // The deceleration mirrors the ramp from the end: x = 350 leaves 50, giving
                    // 300000 - 0.25 * 50000 = 287500. x = 400 gives the full 300000.
                    position = velocity_0_t1 + traveling_velocity + velocity_0_t1 - (t1 + t2 + t1 - x) / t1 * ((t1 + t2 + t1 - x) / t1) * velocity_0_t1;
                }

                // Every position is divided by 60000.0 before plotting, so the example's total of
                // 300000 is drawn as 5.
                return position / 60000.0;
            },
            start,
            end,
            1D * (end - start) / 100,
            null)
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = POSITION_AXIS,
                Color = _positionColor
            });
            #endregion

            #region 轴范围
            // The time axis gets a 5% margin on both sides: a total of 400 shows from -20 to 420.
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Minimum = -(t1 + t1 + t2) * 0.05;
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Maximum = (t1 + t1 + t2) * 1.05;
            // The major step is a tenth of the scaled span, rounded down to a multiple of 10: 420
            // / 50 = 8.4, floored to 8, times 10 gives 80.
            var timeMajorStep = Math.Floor((t1 + t1 + t2) * 1.05 / 50) * 10;
            // Spans under about 48 floor to 0, which would give no usable step, so 10 is used
            // instead. A total of 40 gives 42 / 50 = 0.84, floored to 0, replaced by 10.
            if (timeMajorStep == 0)
            {
                timeMajorStep = 10;
            }
            plotModel.Axes.First(a => a.Key == TIME_AXIS).MajorStep = timeMajorStep;

            // With negative speed the curve lies below zero, so the time axis moves to the top and
            // stays clear of it.
            if (n < 0)
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Top;
            }
            else
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Bottom;
            }
            #endregion

            // Passing true makes OxyPlot re-read the series data and not just repaint.
            plotModel.InvalidatePlot(true);
        }
        #endregion

        #region 设备命令

        /// <summary>
        /// 切换伺服ON/OFF
        /// </summary>
        /// <param name="param"></param>
        private async void ToggleOnOff(bool? param)
        {
            if (param.Value)
            {
                // Only the first motor is checked before switching on. If it refuses, a
                // notification is shown and the toggle is put back to off.
                if (!_firstMotor.AxisInfo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });
                    ServoOnOff = false;
                    return;
                }

                // Right after a connection, the first servo ON writes ServoOFF and waits 20 ms
                // before sending CONNECT and then ServoON. Clearing the flag limits this to once per
                // connection.
                if (_isOnConnected && _canSOffBeforeSOn)
                {
                    await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                    _canSOffBeforeSOn = false;
                    await Task.Delay(20);
                }
                // CONNECT and ServoON are written to the servo itself, not per axis as in
                // OnNavigatedTo.
                await MakeConnection();
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON);
            }
            else
            {
                // ServoOffAsync is called with no argument, so its servo filter is skipped. It is
                // not awaited, so RUN/STOP is cleared before the OFF write completes.
                ServoOffAsync();
                ServoRunStop = false;
            }
        }

        /// <summary>
        /// 建立连接
        /// </summary>
        private async Task MakeConnection()
        {
            // CONNECT is sent both before a manual servo ON and at the start of OnNavigatedTo's
            // loading sequence.
            await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.CONNECT);
        }

        /// <summary>
        /// 设备伺服OFF
        /// </summary>
        /// <param name="obj"></param>
        private async void ServoOffAsync(object obj = null)
        {
            // A null argument means a direct call and always proceeds. From the disconnect
            // command, only this document's servo gets past the check.
            if (obj != null && !_servo.Equals(obj as IServo)) { return; }
            await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
            ServoOnOff = false;
        }

        /// <summary>
        /// 切换设备RUN/STOP
        /// </summary>
        /// <param name="param"></param>
        private async void ToggleRunStop(bool? param)
        {
            // The true branch only starts motion. The mode chosen through SelectedMode decides
            // which PJOG command is written.
            if (param.Value)
            {
                // Mode 0 writes PJOGContinuous and mode 1 writes PJOGStep. Any other index writes nothing.
                switch (SelectedMode)
                {
                    case 0:
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGContinuous);
                        break;
                    case 1:
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGStep);
                        break;
                }
            }
            else
            {
                // Stopping writes the same ServoOFF command as servo OFF, so the ON toggle is cleared as
                // well.
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                ServoOnOff = false;
            }
        }

        #endregion

        #region 导航生命周期

        /// <summary>
        /// 确定文档是否为指定内容的现有实例
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The document is reused when the current servo is the one it was built for, or when
            // no servo is current. A different servo makes navigation create a new document.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }

        /// <summary>
        /// 导航至此文档时触发
        /// </summary>
        /// <param name="navigationContext"></param>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Under panel operation the document closes at once. It unsubscribes first, then
                // raises CloseRequested, before reading or writing anything on the device.
                if (_servo.Status == ServoStatus.PanelOp)
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CannotUseTheFunctionAsPanelOp")
                    });
                    UnSubscribeEvent();
                    CloseRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // With no connection, nothing is loaded: the parameter properties stay null and
                // the charts stay empty.
                if (_servo != null
                 && _servo.Status != ServoStatus.NotConnected)
                {
                    // First throws if any of these numbers is missing. The outer catch then drops
                    // the exception, and every later step of this method is skipped.
                    var parameters = base.Servo.Parameters;
                    Pn164 = parameters.First(p => p.PrimaryNo == 164);
                    Pn165 = parameters.First(p => p.PrimaryNo == 165);
                    Pn166 = parameters.First(p => p.PrimaryNo == 166);
                    Pn167 = parameters.First(p => p.PrimaryNo == 167);
                    Pn168 = parameters.First(p => p.PrimaryNo == 168);
                    Pn169 = parameters.First(p => p.PrimaryNo == 169);
                    Pn170 = parameters.First(p => p.PrimaryNo == 170);
                    Pn171 = parameters.First(p => p.PrimaryNo == 171);
                    Pn429 = parameters.First(p => p.PrimaryNo == 429);
                    Pn420 = parameters.First(p => p.PrimaryNo == 420);
                    Pn223 = parameters.First(p => p.PrimaryNo == 223);
                    Pn224 = parameters.First(p => p.PrimaryNo == 224);

                    // CONNECT is written before the driver status is read. The ServoON decision
                    // below depends on that read.
                    await MakeConnection();

                    // Shift binds tighter than &, so this is the four-bit field at bits 11..14 of
                    // DRIVER_STATUS. Only when that field equals 3 is ServoON written to every axis.
                    if ((await _servo.ReadAsync(AddressConstant.DRIVER_STATUS) >> 11 & 0xf) == 3)
                    {
                        // ServoON goes to each motor's axis through the multi-axis provider,
                        // awaited one axis at a time.
                        foreach (var axis in _servo.Motors)
                        {
                            await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON, axis.AxisInfo);
                        }
                    }

                    // A value of 1 at SON_STATUS sets the ON toggle. Any other value clears it.
                    var answer = await _servo.ReadAsync(AddressConstant.SON_STATUS);
                    ServoOnOff = answer == 1;
                    // Pn164 and Pn168 pass through a short cast so their sign survives; Plot uses
                    // that sign. The other values are stored as uploaded.
                    Pn164.Value = (short)await _servo.Upload(Pn164);
                    Pn165.Value = await _servo.Upload(Pn165);
                    Pn166.Value = await _servo.Upload(Pn166);
                    Pn167.Value = await _servo.Upload(Pn167);
                    Pn168.Value = (short)await _servo.Upload(Pn168);
                    Pn169.Value = await _servo.Upload(Pn169);
                    Pn170.Value = await _servo.Upload(Pn170);
                    Pn171.Value = await _servo.Upload(Pn171);
                    Pn429.Value = await _servo.Upload(Pn429);
                    Pn420.Value = await _servo.Upload(Pn420);
                    Pn223.Value = await _servo.Upload(Pn223);
                    Pn224.Value = await _servo.Upload(Pn224);

                    // The uploaded values are not downloaded again. The drive calculates with what
                    // it already holds, and the result is plotted.
                    await CalculateAsync();
                }
            }
            catch { }
        }

        /// <summary>
        /// 关闭文档
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public override bool OnClosing(IRegion region)
        {
            // Unsubscribing always happens. ServoOFF and PJOGDisconnect are written only when the servo is
            // connected. Closing never waits for them and is never refused.
            UnSubscribeEvent();
            // Both branches return true. The device is touched only when connected, and Exit runs
            // without being awaited.
            if (_servo.Status == ServoStatus.NotConnected)
            {
                return true;
            }
            else
            {
                Exit();
                return true;
            }
        }

        /// <summary>
        /// 取消订阅事件
        /// </summary>
        private void UnSubscribeEvent()
        {
            // Removes the disconnect registration from the constructor and the connect
            // subscription. It also unsubscribes OnLocalized from LocalizedEvent.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(ServoOffCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
        }

        /// <summary>
        /// 退出
        /// </summary>
        private async void Exit()
        {
            // ServoOFF is always written before PJOGDisconnect.
            await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
            // PJOGDisconnect is written only after the ServoOFF write has finished.
            await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGDisconnect);
        }

        #endregion

        /// <summary>
        /// 能否切换伺服ON/OFF
        /// </summary>
        /// <returns></returns>
        public bool CanToggleServoONStatus()
        {
            // While ON is already set, the condition is false for every axis, so switching off is
            // always allowed. While off, the first axis that cannot switch on raises one
            // notification and returns false. With no motors, the result is true.
            foreach (var axis in _servo.Motors)
            {
                if (!ServoOnOff && !_servo.MultiAxisProvider.CanAxisServoOn(axis.AxisInfo))
                {
                    _interactionRequest.Raise(new Notification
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
