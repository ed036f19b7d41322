/*
 * Runs an automatic offline tuning page for a servo drive. On the first navigation it loads a set
 * of drive parameters, has the drive compute forward and backward jog profiles, and draws each
 * profile as a speed trapezoid and a position curve with OxyPlot. View commands write command
 * codes to register 0x1410, and auto-res writes to 0x1411. Every device access goes straight to
 * the servo or through MultiAxisProvider for CurAxis, as SupportMultiAxies decides. A started run
 * polls register 0x1412 until its bits report an end, showing live loop values, and then reads the
 * result registers. The save flag, the run cancellation source and the connect flags are shared by
 * these handlers. OnClosing uses them, with the servo status and a fresh 0x1412 read, to decide
 * whether to ask before exiting.
 */
using IXDELIA.Controls;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Utility.Mutex;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Tune.ViewModels
{
    /// <summary>
    /// Auto adjust view model.
    /// </summary>
    public class OfflineAutoParaViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest, IDocumentCloseAware, INeedServoON
    {
        /// <summary>
        /// Keys that tie each series in Plot to its axis through XAxisKey and YAxisKey. Plot also
        /// looks up the time axis by TIME_AXIS to set its range, major step and side.
        /// </summary>
        private const string TIME_AXIS = "TimeAxis";
        private const string SPEED_AXIS = "SpeedAxis";
        private const string POSITION_AXIS = "PositionAxis";

        /// <summary>
        /// Colors.
        /// </summary>
        private bool _saved = true;
        /// <summary>
        /// Colours for the speed and position curves and their axes. White is used for plot titles
        /// and the time axis, and each MajorGridlineColor is its axis colour at half intensity.
        /// </summary>
        private OxyColor _speedColor = OxyColor.FromRgb(33, 149, 242);
        private OxyColor _positionColor = OxyColor.FromRgb(243, 67, 54);
        private OxyColor _whiteColor = OxyColor.FromRgb(255, 255, 255);

        /// <summary>
        /// Servo.
        /// </summary>
        private IServo _servo;

        /// <summary>
        /// On connected.
        /// </summary>
        private bool _isOnConnected;

        /// <summary>
        /// Can servo off before servo on.
        /// </summary>
        private bool _canSOffBeforeSOn;

        /// <summary>
        /// Interaction requests.
        /// </summary>
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();

        /// <summary>
        /// One request carries error notices and both close-time confirmations. The view binds to
        /// it through the IInteractionRequest interface.
        /// </summary>
        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        /// <summary>
        /// Raised only for the success message at the end of a tuning run, so the view can show it
        /// apart from the error and confirmation requests.
        /// </summary>
        public InteractionRequest<Notification> InteractionNormalRequest
        {
            get { return _interactionNormalRequest; }
        }

        /// <summary>
        /// The forward model.
        /// </summary>
        private PlotModel _forwardPlotModel;
        /// <summary>
        /// InitPlot replaces the whole model, at construction and on each language change. Plot
        /// then refills its series.
        /// </summary>
        public PlotModel ForwardPlotModel
        {
            get { return _forwardPlotModel; }
            set { SetProperty(ref _forwardPlotModel, value); }
        }

        /// <summary>
        /// The backward model.
        /// </summary>
        private PlotModel _backwardPlotModel;
        public PlotModel BackwardPlotModel
        {
            get { return _backwardPlotModel; }
            set { SetProperty(ref _backwardPlotModel, value); }
        }

        /// <summary>
        /// Forward acceleration time.
        /// </summary>
        private int _pjog0Acc;
        /// <summary>
        /// CalculateAsync reads the six PJOG values back from the drive (0x1062 to 0x1067, forward
        /// then backward), and they are the inputs to Plot. Their setters do not redraw the charts;
        /// Plot is called explicitly.
        /// </summary>
        public int PJOG0Acc
        {
            get { return _pjog0Acc; }
            set { SetProperty(ref _pjog0Acc, value); }
        }

        /// <summary>
        /// Forward constant speed time.
        /// </summary>
        private int _pjog0Const;
        public int PJOG0Const
        {
            get { return _pjog0Const; }
            set { SetProperty(ref _pjog0Const, value); }
        }

        /// <summary>
        /// Forward work speed.
        /// </summary>
        private int _pjog0Top;
        public int PJOG0Top
        {
            get { return _pjog0Top; }
            set { SetProperty(ref _pjog0Top, value); }
        }

        /// <summary>
        /// Backward acceleration time.
        /// </summary>
        private int _pjog1Acc;
        public int PJOG1Acc
        {
            get { return _pjog1Acc; }
            set { SetProperty(ref _pjog1Acc, value); }
        }

        /// <summary>
        /// Backward constant speed time.
        /// </summary>
        private int _pjog1Const;
        public int PJOG1Const
        {
            get { return _pjog1Const; }
            set { SetProperty(ref _pjog1Const, value); }
        }

        /// <summary>
        /// Backward work speed.
        /// </summary>
        private int _pjog1Top;
        public int PJOG1Top
        {
            get { return _pjog1Top; }
            set { SetProperty(ref _pjog1Top, value); }
        }

        /// <summary>
        /// The adaption whether is finished.
        /// </summary>
        private bool _isFinished;
        /// <summary>
        /// RunStop clears it when a run starts. Only a successful result found by WaitTunning sets
        /// it.
        /// </summary>
        public bool IsFinished
        {
            get { return _isFinished; }
            set { SetProperty(ref _isFinished, value); }
        }

        /// <summary>
        /// The adaption whether is detecting.
        /// </summary>
        private bool _isDetecting;
        public bool IsDetecting
        {
            get { return _isDetecting; }
            set { SetProperty(ref _isDetecting, value); }
        }

        /// <summary>
        /// RunStop creates a new source for each started run. RunStop and Exit cancel it, so a
        /// pending WaitTunning loop returns on its next poll.
        /// </summary>
        private CancellationTokenSource _runStopCts;

        /// <summary>
        /// 允许进行参数更改
        /// </summary>
        private bool _canChangeParameter = true;
        /// <summary>
        /// False while a run is in progress. It goes back to true once WaitTunning returns or a
        /// stop is written.
        /// </summary>
        public bool CanChangeParameter
        {
            get { return _canChangeParameter; }
            set { SetProperty(ref _canChangeParameter, value); }
        }

        /// <summary>
        /// Servo on status.
        /// </summary>
        private bool _servoOn;
        /// <summary>
        /// Bound to the servo-on toggle. The code resets it to false when servo-on is refused, when
        /// the drive becomes disabled and at the end of every RunStop. OnNavigatedTo sets it to
        /// true or from bit 5 of 0x1412.
        /// </summary>
        public bool ServoOn
        {
            get { return _servoOn; }
            set { SetProperty(ref _servoOn, value); }
        }

        /// <summary>
        /// Servo run status.
        /// </summary>
        private bool _servoRun;
        /// <summary>
        /// In this class it is only ever cleared: on servo off and in StopServoOn.
        /// </summary>
        public bool ServoRun
        {
            get { return _servoRun; }
            set { SetProperty(ref _servoRun, value); }
        }

        /// <summary>
        /// InitParameters finds each Pn object in the servo's parameter list, filtered to CurAxis
        /// when multi-axis. OnNavigatedTo and Save refresh their Value by uploading from the drive.
        /// </summary>
        private Parameter _pn102;
        public Parameter Pn102
        {
            get { return _pn102; }
            set { SetProperty(ref _pn102, value); }
        }

        /// <summary>
        /// SpeedRatio through Filter3 are read once, at the end of WaitTunning, from 0x1415 to
        /// 0x141B. PositioRatio is the exception and is read from 0x1413.
        /// </summary>
        private int _speedRatio;
        public int SpeedRatio
        {
            get { return _speedRatio; }
            set { SetProperty(ref _speedRatio, value); }
        }

        private int _positioRatio;
        public int PositioRatio
        {
            get { return _positioRatio; }
            set { SetProperty(ref _positioRatio, value); }
        }

        private Parameter _pn103;
        public Parameter Pn103
        {
            get { return _pn103; }
            set { SetProperty(ref _pn103, value); }
        }

        private int _speedTimeConst;
        public int SpeedTimeConst
        {
            get { return _speedTimeConst; }
            set { SetProperty(ref _speedTimeConst, value); }
        }


        private Parameter _pn104;
        public Parameter Pn104
        {
            get { return _pn104; }
            set { SetProperty(ref _pn104, value); }
        }

        private int _positionRatio;
        public int PositionRatio
        {
            get { return _positionRatio; }
            set { SetProperty(ref _positionRatio, value); }
        }

        private Parameter _pn105;
        public Parameter Pn105
        {
            get { return _pn105; }
            set { SetProperty(ref _pn105, value); }
        }

        private int _torqueTimeConst;
        public int TorqueTimeConst
        {
            get { return _torqueTimeConst; }
            set { SetProperty(ref _torqueTimeConst, value); }
        }


        private Parameter _pn173;
        public Parameter Pn173
        {
            get { return _pn173; }
            set { SetProperty(ref _pn173, value); }
        }

        private int _resFilterValue;
        public int ResFilterValue
        {
            get { return _resFilterValue; }
            set { SetProperty(ref _resFilterValue, value); }
        }


        private Parameter _pn181;
        public Parameter Pn181
        {
            get { return _pn181; }
            set { SetProperty(ref _pn181, value); }
        }

        private int _filter1;
        public int Filter1
        {
            get { return _filter1; }
            set { SetProperty(ref _filter1, value); }
        }


        private Parameter _pn184;
        public Parameter Pn184
        {
            get { return _pn184; }
            set { SetProperty(ref _pn184, value); }
        }


        private int _filter2;
        public int Filter2
        {
            get { return _filter2; }
            set { SetProperty(ref _filter2, value); }
        }


        private Parameter _pn187;
        public Parameter Pn187
        {
            get { return _pn187; }
            set { SetProperty(ref _pn187, value); }
        }

        private int _filter3;
        public int Filter3
        {
            get { return _filter3; }
            set { SetProperty(ref _filter3, value); }
        }

        /// <summary>
        /// Apply downloads Pn164 to Pn171 before the profile calculation. Pn164 and Pn168 are
        /// stored as signed 16-bit values, and their sign picks the speed direction Plot draws.
        /// </summary>
        private Parameter _pn164;
        public Parameter Pn164
        {
            get { return _pn164; }
            set { SetProperty(ref _pn164, value); }
        }

        private Parameter _pn165;
        public Parameter Pn165
        {
            get { return _pn165; }
            set { SetProperty(ref _pn165, value); }
        }

        private Parameter _pn167;
        public Parameter Pn167
        {
            get { return _pn167; }
            set { SetProperty(ref _pn167, value); }
        }

        private Parameter _pn168;
        public Parameter Pn168
        {
            get { return _pn168; }
            set { SetProperty(ref _pn168, value); }
        }

        private Parameter _pn169;
        public Parameter Pn169
        {
            get { return _pn169; }
            set { SetProperty(ref _pn169, value); }
        }

        private Parameter _pn171;
        public Parameter Pn171
        {
            get { return _pn171; }
            set { SetProperty(ref _pn171, value); }
        }

        /// <summary>
        /// WaitTunning reads these live values on every poll, from 0x1414 and 0x1413. ServoOnOff
        /// resets both to 0 after each toggle that passes its check.
        /// </summary>
        private int _speedLoop;
        public int SpeedLoop
        {
            get { return _speedLoop; }
            set { SetProperty(ref _speedLoop, value); }
        }

        private int _positionLoop;
        public int PositionLoop
        {
            get { return _positionLoop; }
            set { SetProperty(ref _positionLoop, value); }
        }


        /// <summary>
        /// Live flags taken from bits 10 and 11 of 0x1412 during WaitTunning.
        /// </summary>
        private bool _trapWaveFilter;
        public bool TrapWaveFilter
        {
            get { return _trapWaveFilter; }
            set { SetProperty(ref _trapWaveFilter, value); }
        }

        private bool _resFilter;
        public bool ResFilter
        {
            get { return _resFilter; }
            set { SetProperty(ref _resFilter, value); }
        }

        /// <summary>
        /// Holds the 0x1411 value read on entry. A change here also raises AutoResBool, so a check
        /// box bound to the bool stays in step. Example: 1 gives AutoResBool true; 0 or any other
        /// value gives false.
        /// </summary>
        private int _autoRes;
        public int AutoRes
        {
            get { return _autoRes; }
            set
            {
                if(SetProperty(ref _autoRes, value))
                {
                    RaisePropertyChanged(nameof(AutoResBool));
                }
            }
        }

        /// <summary>
        /// Writes the same field as AutoRes, mapping true to 1 and false to 0. This setter raises
        /// change notification only for AutoResBool, so bindings to AutoRes are not refreshed by
        /// it.
        /// </summary>
        public bool AutoResBool
        {
            get { return _autoRes == 1; }
            set { SetProperty(ref _autoRes, value ? 1 : 0, nameof(AutoResBool)); }
        }

        /// <summary>
        /// Close requested.
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Commands.
        /// </summary>
        public ICommand AutoDetectCommand { get; }
        /// <summary>
        /// ServoOnOff, RunStop and ToggleAutoRes take the new toggle state as a nullable bool
        /// command parameter. The other commands take no parameter.
        /// </summary>
        public ICommand ApplyCommand { get; }
        public ICommand ServoOnOffCommand { get; }
        public ICommand RunStopCommand { get; }
        public ICommand SaveCommand { get; }
        /// <summary>
        /// Private because it is only handed to OnDisconnectingCompositeCommand. UnSubscribeEvent
        /// must unregister it, or disconnecting a servo would still reach this instance.
        /// </summary>
        private ICommand StopServoOnCommand { get; }
        public ICommand ToggleAutoResCommand { get; }

        /// <summary>
        /// Construct a new OfflineAutoParaViewModel.
        /// </summary>
        public OfflineAutoParaViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The servo is fixed at construction to whichever one the provider reports as current.
            // Every later device call targets it, and CurAxis as well when multi-axis.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            // TitleKey is also the title of every notification raised here. The same text is the
            // MutexContainer key released on close.
            TitleKey = "Tuning_OfflinePara_Auto_Title";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.MultiBookmarkedOutline;

            // Create commands.
            AutoDetectCommand = new DelegateCommand(AutoDetect);
            ApplyCommand = new DelegateCommand(Apply);
            ServoOnOffCommand = new DelegateCommand<bool?>(ServoOnOff);
            RunStopCommand = new DelegateCommand<bool?>(RunStop);
            SaveCommand = new DelegateCommand(Save);
            ToggleAutoResCommand = new DelegateCommand<bool?>(ToggleAutoRes);

            // Stop servo on.
            StopServoOnCommand = new DelegateCommand<object>(StopServoOn);
            // Executing the composite command invokes StopServoOn with the disconnecting servo as
            // parameter. StopServoOn ignores any other servo.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopServoOnCommand);

            // Subscribe events.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            // Init plot.
            InitPlot();
        }

        /// <summary>
        /// Occur in connect.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            // Only events for this page's servo matter. The stored reference is replaced by the
            // event's instance, which Equals treats as the same servo.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);

                // If servo is disabled, update servoon status.
                if (!Enabled)
                {
                    // A disabled drive resets both connect flags, so the next enable starts a
                    // fresh cycle, and forces the toggle off.
                    _isOnConnected = false;
                    _canSOffBeforeSOn = false;

                    if (ServoOn)
                    {
                        ServoOn = false;
                    }
                }

                // Trun to enabled first.
                if (Enabled && !_isOnConnected)
                {
                    // The first enable after a connect arms _canSOffBeforeSOn. The next servo-on
                    // in ServoOnOff then writes 3 and waits 20 ms before writing 2, and this
                    // happens once per cycle.
                    _isOnConnected = true;
                    _canSOffBeforeSOn = true;
                }
            }
        }

        /// <summary>
        /// Called when language changes.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            // InitPlot builds new models with translated titles but no series. Plot must run
            // afterwards to redraw the current profiles.
            base.OnLocalized(args);
            InitPlot();

            Plot();
        }


        /// <summary>
        /// Init plot.
        /// </summary>
        private void InitPlot()
        {
            // Each call replaces both models rather than editing them. Axes are added as time,
            // speed, position, and Plot finds them by key, not by index.
            ForwardPlotModel = new PlotModel()
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG0Curve"),
                TitleColor = _whiteColor
            };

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
                TitleColor = _whiteColor,
            });
            ForwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = SPEED_AXIS,
                Position = AxisPosition.Left,
                Title = _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),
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

            ForwardPlotModel.Axes.Add(new LinearAxis()
            {
                Key = POSITION_AXIS,
                Position = AxisPosition.Right,
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = _positionColor,
                ExtraGridlineColor = _positionColor,
                MajorGridlineColor = _positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = _positionColor,
                MinorTicklineColor = _positionColor,
                TextColor = _positionColor,
                TicklineColor = _positionColor,
                TitleColor = _positionColor,
            });

            // The backward model starts with its time axis on top. Plot moves it to the top or
            // bottom by the sign of the speed it draws.
            BackwardPlotModel = new PlotModel()
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG1Curve"),
                TitleColor = _whiteColor
            };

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
                Title = _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),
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
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = _positionColor,
                ExtraGridlineColor = _positionColor,
                MajorGridlineColor = _positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = _positionColor,
                MinorTicklineColor = _positionColor,
                TextColor = _positionColor,
                TicklineColor = _positionColor,
                TitleColor = _positionColor,
            });
        }

        /// <summary>
        /// Plot curve.
        /// </summary>
        private void Plot()
        {
            // Pn164?.Value < 0 is a lifted comparison. A null parameter (before InitParameters) or
            // a null value compares false, so the positive speed is drawn. A negative Pn164 flips
            // the forward speed; Pn168 does the same for the backward curve.
            if (Pn164?.Value < 0)
            {
                Plot(ForwardPlotModel, PJOG0Acc, PJOG0Const, -PJOG0Top);
            }
            else
            {
                Plot(ForwardPlotModel, PJOG0Acc, PJOG0Const, PJOG0Top);
            }

            if (Pn168?.Value < 0)
            {
                Plot(BackwardPlotModel, PJOG1Acc, PJOG1Const, -PJOG1Top);
            }
            else
            {
                Plot(BackwardPlotModel, PJOG1Acc, PJOG1Const, PJOG1Top);
            }
        }

        /// <summary>
        /// Plot model.
        /// </summary>
        /// <param name="plotModel"></param>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <param name="n"></param>
        private void Plot(PlotModel plotModel, int t1, int t2, int n)
        {
            // Draws a trapezoid speed profile: a ramp from 0 to n over t1, a hold at n for t2,
            // then a ramp back to 0 over another t1. endX is the total time, 2·t1 + t2.
            plotModel.Series.Clear();

            var startX = 0.0d;
            var endX = 2.0d * t1 + t2;

            // When all times are zero there is nothing to draw. The chart is cleared and refreshed
            // and the axes are left as they were.
            if (endX == 0.0d)
            {
                plotModel.Series.Clear();
                plotModel.InvalidatePlot(true);
                return;
            }

            // Speed curve.
            #region
            var speedSeries1 = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };

            // The three segments are separate series that share the speed colour.
            speedSeries1.Points.Add(new DataPoint(0, 0));
            speedSeries1.Points.Add(new DataPoint(t1, n));
            plotModel.Series.Add(speedSeries1);


            var speedSeries2 = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };

            speedSeries2.Points.Add(new DataPoint(t1, n));
            speedSeries2.Points.Add(new DataPoint(t1 + t2, n));
            plotModel.Series.Add(speedSeries2);

            var speedSeries3 = new LineSeries()
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };

            speedSeries3.Points.Add(new DataPoint(t1 + t2, n));
            speedSeries3.Points.Add(new DataPoint(2 * t1 + t2, 0));
            plotModel.Series.Add(speedSeries3);
            #endregion

            //position curve
            #region
            var positionSeries = new FunctionSeries(x =>
            {
                var val = 0.0d;
                // t1 * n / 2 and t2 * n are computed in int, and the division truncates, before
                // conversion to double. t1Pulse is the area under one ramp and t2Pulse the area
                // under the hold.
                double t1Pulse = t1 * n / 2;
                double t2Pulse = t2 * n;

                if (x <= t1)
                {
                    // Position is the running area under the speed curve: quadratic while
                    // accelerating, linear during the hold, mirrored quadratic while decelerating.
                    // Example t1=100, t2=200, n=3000: t1Pulse=150000 and t2Pulse=600000. At x=50
                    // the value is 0.25·150000=37500; at x=400 it is 900000.
                    val = ((x / t1) * (x / t1)) * t1Pulse;
                }
                else if (x <= (t1 + t2))
                {
                    val = t1Pulse + ((x - t1) / t2) * t2Pulse;
                }
                else
                {
                    val = t1Pulse + t2Pulse + t1Pulse - ((t1 + t2 + t1 - x) / t1) * ((t1 + t2 + t1 - x) / t1) * t1Pulse;
                }

                // The area is divided by 60000 for the position axis. In the example, 900000
                // becomes 15 at the end of the move.
                return val / 60000d;
            }, startX, endX, 1.0d * (endX - startX) / 100.0d)
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = POSITION_AXIS,
                Color = _positionColor,
            };

            // The function is sampled from 0 to endX in steps of one hundredth of that range,
            // about 100 steps.
            plotModel.Series.Add(positionSeries);

            #endregion

            // The time axis gets 5% padding on each side. Example: a total of 400 gives -20 to
            // 420.
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Minimum = -(t1 + t1 + t2) * 0.05;
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Maximum = (t1 + t1 + t2) * 1.05;

            // The major step is the padded end divided by 50, rounded down, times 10. Example:
            // 420/50=8.4, giving 80. Any end below 50 gives 0, which falls back to 10.
            double majorStep = Math.Floor((t1 + t1 + t2) * 1.05 / 50) * 10;

            majorStep = majorStep == 0 ? 10 : majorStep;

            plotModel.Axes.First(a => a.Key == TIME_AXIS).MajorStep = majorStep;

            // A negative speed draws the curve below zero, so the time axis moves to the top.
            // Otherwise it sits at the bottom.
            if (n < 0)
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Top;
            }
            else
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Bottom;
            }

            // Passing true makes OxyPlot re-read the series data before redrawing.
            plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Auto detect.
        /// </summary>
        private void AutoDetect()
        {
            // Publishes RequestLoadInertiaEvent with no payload. This view model does nothing else
            // for auto-detect.
            _eventAggregator.GetEvent<RequestLoadInertiaEvent>().Publish();
        }

        /// <summary>
        /// Apply parameters.
        /// </summary>
        public async void Apply()
        {
            // Downloads the six profile inputs one after another, per axis when multi-axis.
            // Value.Value throws InvalidOperationException when a parameter value is null.
            if (!_servo.SupportMultiAxies)
            {
                //将计算所得参数下载
                await _servo.Download(Pn164.PrimaryNo, (int)Pn164.Value.Value);
                await _servo.Download(Pn165.PrimaryNo, (int)Pn165.Value.Value);
                await _servo.Download(Pn167.PrimaryNo, (int)Pn167.Value.Value);
                await _servo.Download(Pn168.PrimaryNo, (int)Pn168.Value.Value);
                await _servo.Download(Pn169.PrimaryNo, (int)Pn169.Value.Value);
                await _servo.Download(Pn171.PrimaryNo, (int)Pn171.Value.Value);
            }
            else
            {
                //将计算所得参数下载
                await _servo.MultiAxisProvider.Download(Pn164.PrimaryNo, (int)Pn164.Value.Value, CurAxis);
                await _servo.MultiAxisProvider.Download(Pn165.PrimaryNo, (int)Pn165.Value.Value, CurAxis);
                await _servo.MultiAxisProvider.Download(Pn167.PrimaryNo, (int)Pn167.Value.Value, CurAxis);
                await _servo.MultiAxisProvider.Download(Pn168.PrimaryNo, (int)Pn168.Value.Value, CurAxis);
                await _servo.MultiAxisProvider.Download(Pn169.PrimaryNo, (int)Pn169.Value.Value, CurAxis);
                await _servo.MultiAxisProvider.Download(Pn171.PrimaryNo, (int)Pn171.Value.Value, CurAxis);
            }

            // Runs only after all six downloads have completed, so the drive's calculation sees
            // the new values.
            await CalculateAsync();
        }

        private async Task CalculateAsync()
        {
            // Writes command 7 to 0x1410, then polls 0x1412 every 10 ms until bit 6 is set.
            // Example: a read of 0x40 gives 0x40 >> 6 = 1, which is odd, so the loop ends.
            if (!_servo.SupportMultiAxies)
            {
                //计算
                await _servo.WriteAsync(0x1410, 7);

                //等待计算
                while ((await _servo.ReadNoErrorAsync(0x1412) >> 6) % 2 != 1)
                {
                    await Task.Delay(10);
                }

                // The six profile registers are read only after the bit has been seen, forward
                // values first.
                PJOG0Acc = await _servo.ReadAsync(0x1062);

                PJOG0Const = await _servo.ReadAsync(0x1063);

                PJOG0Top = await _servo.ReadAsync(0x1064);

                PJOG1Acc = await _servo.ReadAsync(0x1065);

                PJOG1Const = await _servo.ReadAsync(0x1066);

                PJOG1Top = await _servo.ReadAsync(0x1067);
            }
            else
            {
                //使能计算
                await _servo.MultiAxisProvider.WriteAsync(0x1410, 7, CurAxis);

                //等待计算
                while ((await _servo.MultiAxisProvider.ReadNoErrorAsync(0x1412, CurAxis) >> 6) % 2 != 1)
                {
                    await Task.Delay(10);
                }

                PJOG0Acc = await _servo.MultiAxisProvider.ReadAsync(0x1062, CurAxis);

                PJOG0Const = await _servo.MultiAxisProvider.ReadAsync(0x1063, CurAxis);

                PJOG0Top = await _servo.MultiAxisProvider.ReadAsync(0x1064, CurAxis);

                PJOG1Acc = await _servo.MultiAxisProvider.ReadAsync(0x1065, CurAxis);

                PJOG1Const = await _servo.MultiAxisProvider.ReadAsync(0x1066, CurAxis);

                PJOG1Top = await _servo.MultiAxisProvider.ReadAsync(0x1067, CurAxis);
            }

            // Redraws both charts from the values just read. This is the only place the PJOG
            // values are loaded from the drive.
            Plot();
        }

        /// <summary>
        /// Servo on/off.
        /// </summary>
        private async void ServoOnOff(bool? param)
        {
            // A null parameter counts as off for the refusal check.
            bool turnOn = param == true;

            if (!_servo.SupportMultiAxies)
            {
                if (turnOn)
                {
                    // A refused servo-on puts the toggle back to off before any write.
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });

                        ServoOn = false;
                        return;
                    }

                    // Command 1 is written before the on sequence on every path that turns the
                    // servo on.
                    await _servo.WriteAsync(0x1410, 1);
                }

                if (param.Value)
                {
                    // Only the first servo-on after an enable cycle writes 3 first and waits 20
                    // ms. Clearing _canSOffBeforeSOn makes later toggles skip this step.
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.WriteAsync(0x1410, 3);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }

                    await _servo.WriteAsync(0x1410, 2);
                }
                else
                {
                    // Turning off writes 3 and clears ServoRun.
                    await _servo.WriteAsync(0x1410, 3);
                    ServoRun = false;
                }
            }
            else
            {
                if (turnOn)
                {
                    if (!_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                    {
                        _interactionRequest.Raise(new Notification()
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                        });

                        ServoOn = false;
                        return;
                    }
                    await _servo.MultiAxisProvider.WriteAsync(0x1410, 1, CurAxis);
                }

                if (param.Value)
                {
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(0x1410, 3, CurAxis);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }

                    await _servo.MultiAxisProvider.WriteAsync(0x1410, 2, CurAxis);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(0x1410, 3, CurAxis);
                    ServoRun = false;
                }
            }

            // Every toggle that passes the refusal check zeroes the live loop readouts.
            SpeedLoop = 0;
            PositionLoop = 0;
        }

        /// <summary>
        /// Stop servo on.
        /// </summary>
        private async void StopServoOn(object obj = null)
        {
            // With a parameter, the method acts only when it is this page's servo. A non-IServo
            // object becomes null and is compared as null. A null obj (the default) always
            // proceeds.
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }
            if (!_servo.SupportMultiAxies)
            {
                // Writes 3 then 6, the same pair Exit sends, but does not cancel a running
                // WaitTunning.
                await _servo.WriteAsync(0x1410, 3);
                ServoRun = false;

                await _servo.WriteAsync(0x1410, 6);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(0x1410, 3, CurAxis);
                ServoRun = false;

                await _servo.MultiAxisProvider.WriteAsync(0x1410, 6, CurAxis);
            }

        }

        /// <summary>
        /// Run/stop.
        /// </summary>
        private async void RunStop(bool? param)
        {
            // Cancelling first makes a WaitTunning from an earlier start return on its next poll.
            // That earlier RunStop then resumes and also sets CanChangeParameter true and ServoOn
            // false.
            _runStopCts?.Cancel();

            if (!_servo.SupportMultiAxies)
            {
                // The start path locks parameter edits, writes 4, then awaits WaitTunning. That
                // call returns on completion, cancellation, alarm 6 or a read exception, and edits
                // are then unlocked.
                if (param.Value)
                {
                    //点击开始时，即认为伺服已运动
                    _runStopCts = new CancellationTokenSource();
                    //伺服运动，则将参数计算状态标志为false
                    IsFinished = false;
                    CanChangeParameter = false;
                    await _servo.WriteAsync(0x1410, 4);
                    await WaitTunning(_runStopCts.Token);
                    CanChangeParameter = true;
                }
                else
                {
                    // The stop path writes 3. A pending start call was already cancelled above and
                    // finishes on its own.
                    await _servo.WriteAsync(0x1410, 3);
                    CanChangeParameter = true;
                }
            }
            else
            {
                if (param.Value)
                {
                    //点击开始时，即认为伺服已运动
                    _runStopCts = new CancellationTokenSource();
                    //伺服运动，则将参数计算状态标志为false
                    IsFinished = false;
                    CanChangeParameter = false;
                    await _servo.MultiAxisProvider.WriteAsync(0x1410, 4, CurAxis);
                    await WaitTunning(_runStopCts.Token);
                    CanChangeParameter = true;
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(0x1410, 3, CurAxis);
                    CanChangeParameter = true;
                }
            }

            // Reached after both start and stop, so the servo-on toggle ends off whenever this
            // call completes.
            ServoOn = false;
        }

        /// <summary>
        /// 自动刚性
        /// </summary>
        /// <param name="param"></param>
        private async void ToggleAutoRes(bool? param)
        {
            // Writes the toggle state to 0x1411 as 1 or 0. AutoRes itself is not changed by this
            // method.
            if (!_servo.SupportMultiAxies)
            {
                if (param.Value)
                {
                    await _servo.WriteAsync(0x1411, 1);
                }
                else
                {
                    await _servo.WriteAsync(0x1411, 0);
                }
            }
            else
            {
                if (param.Value)
                {
                    await _servo.MultiAxisProvider.WriteAsync(0x1411, 1, CurAxis);
                }
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(0x1411, 0, CurAxis);
                }
            }
        }

        /// <summary>
        /// Save adjust values.
        /// </summary>
        private async void Save()
        {
            // Writes 5 to 0x1410, then re-uploads the eight tuned parameters so the page shows
            // what the drive now holds.
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(0x1410, 5);
                Pn102.Value = await _servo.Upload(Pn102);

                Pn103.Value = await _servo.Upload(Pn103);
                Pn104.Value = await _servo.Upload(Pn104);
                Pn105.Value = await _servo.Upload(Pn105);
                Pn173.Value = await _servo.Upload(Pn173);

                Pn181.Value = await _servo.Upload(Pn181);
                Pn184.Value = await _servo.Upload(Pn184);
                Pn187.Value = await _servo.Upload(Pn187);

                // Reached only if every upload completed. It clears the unsaved-results prompt in
                // OnClosing.
                _saved = true;
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(0x1410, 5, CurAxis);
                Pn102.Value = await _servo.MultiAxisProvider.Upload(Pn102, CurAxis);

                Pn103.Value = await _servo.MultiAxisProvider.Upload(Pn103, CurAxis);
                Pn104.Value = await _servo.MultiAxisProvider.Upload(Pn104, CurAxis);
                Pn105.Value = await _servo.MultiAxisProvider.Upload(Pn105, CurAxis);
                Pn173.Value = await _servo.MultiAxisProvider.Upload(Pn173, CurAxis);

                Pn181.Value = await _servo.MultiAxisProvider.Upload(Pn181, CurAxis);
                Pn184.Value = await _servo.MultiAxisProvider.Upload(Pn184, CurAxis);
                Pn187.Value = await _servo.MultiAxisProvider.Upload(Pn187, CurAxis);

                _saved = true;
            }
        }

        /// <summary>
        /// On navigated.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Setup runs once per instance, guarded by _loaded, and only for a servo that is not
            // idle. An idle servo leaves every Pn property unset.
            if (!_loaded && _servo != null && _servo.Status != ServoStatus.Idle)
            {
                // In operator status the page shows a notice, drops its subscriptions and closes
                // itself.
                if (_servo.Status == ServoStatus.Operator)
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CannotUseTheFunctionAsPanelOp")
                    });

                    UnSubscribeEvent();
                    OnCloseRequested();

                    return;
                }

                // Set before the first await, so a repeated navigation during setup does not run
                // it again.
                _loaded = true;

                // Must run before the mode check and uploads, since every Pn property is null
                // until then.
                InitParameters();

                if (!_servo.SupportMultiAxies)
                {
                    // Bits 11 to 14 of 0x0F01 are compared with 3. Example: 0x1800 >> 11 = 3,
                    // which matches. In that case the page either closes (bit 4 of 0x1412 clear)
                    // or just marks servo on, with no uploads or calculation.
                    int value = await _servo.ReadAsync(0x0F01);
                    if (((value >> 11) & 0x0F) == 3)
                    {
                        value = await _servo.ReadAsync(0x1412);

                        if (((value >> 4) % 2) == 0)
                        {
                            _interactionRequest.Raise(new Notification()
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_Notice1")
                            });

                            UnSubscribeEvent();
                            OnCloseRequested();
                        }
                        else
                        {
                            // The page stays open, but the PJOG values and charts keep their
                            // defaults because CalculateAsync does not run on this path.
                            ServoOn = true;
                        }
                    }
                    else
                    {
                        // 伺服开启
                        await _servo.WriteAsync(0x1410, 1);

                        // 初始化PN参数.
                        Pn164.Value = (short)await _servo.Upload(Pn164);
                        Pn165.Value = await _servo.Upload(Pn165);

                        Pn167.Value = await _servo.Upload(Pn167);
                        // Like Pn164 above, the uploaded value is cast to short. Plot's direction
                        // check then reads its sign from that 16-bit value.
                        Pn168.Value = (short)await _servo.Upload(Pn168);
                        Pn169.Value = await _servo.Upload(Pn169);
                        Pn171.Value = await _servo.Upload(Pn171);

                        Pn102.Value = await _servo.Upload(Pn102);
                        Pn103.Value = await _servo.Upload(Pn103);
                        Pn104.Value = await _servo.Upload(Pn104);
                        Pn105.Value = await _servo.Upload(Pn105);
                        Pn173.Value = await _servo.Upload(Pn173);

                        Pn181.Value = await _servo.Upload(Pn181);
                        Pn184.Value = await _servo.Upload(Pn184);
                        Pn187.Value = await _servo.Upload(Pn187);

                        // Runs after Pn164 and Pn168 are loaded, because it ends with Plot, which
                        // reads their signs.
                        await CalculateAsync();

                        value = await _servo.ReadAsync(0x1411);
                        AutoRes = value;

                        value = await _servo.ReadAsync(0x1412);
                        // Bit 5 of 0x1412 sets the initial state of the servo-on toggle.
                        ServoOn = (value >> 5) % 2 == 1;

                    }

                }
                else
                {
                    // Same sequence as the single-axis branch, with each access addressed to
                    // CurAxis.
                    int value = await _servo.MultiAxisProvider.ReadAsync(0x0F01, CurAxis);
                    if (((value >> 11) & 0x0F) == 3)
                    {
                        value = await _servo.MultiAxisProvider.ReadAsync(0x1412, CurAxis);

                        if (((value >> 4) % 2) == 0)
                        {
                            _interactionRequest.Raise(new Notification()
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_Notice1")
                            });

                            UnSubscribeEvent();
                            OnCloseRequested();
                        }
                        else
                        {
                            ServoOn = true;
                        }
                    }
                    else
                    {
                        // 伺服开启
                        await _servo.MultiAxisProvider.WriteAsync(0x1410, 1, CurAxis);

                        // 初始化PN参数.
                        Pn164.Value = (short)await _servo.MultiAxisProvider.Upload(Pn164, CurAxis);
                        Pn165.Value = await _servo.MultiAxisProvider.Upload(Pn165, CurAxis);

                        Pn167.Value = await _servo.MultiAxisProvider.Upload(Pn167, CurAxis);
                        Pn168.Value = (short)await _servo.MultiAxisProvider.Upload(Pn168, CurAxis);
                        Pn169.Value = await _servo.MultiAxisProvider.Upload(Pn169, CurAxis);
                        Pn171.Value = await _servo.MultiAxisProvider.Upload(Pn171, CurAxis);

                        Pn102.Value = await _servo.MultiAxisProvider.Upload(Pn102, CurAxis);
                        Pn103.Value = await _servo.MultiAxisProvider.Upload(Pn103, CurAxis);
                        Pn104.Value = await _servo.MultiAxisProvider.Upload(Pn104, CurAxis);
                        Pn105.Value = await _servo.MultiAxisProvider.Upload(Pn105, CurAxis);
                        Pn173.Value = await _servo.MultiAxisProvider.Upload(Pn173, CurAxis);

                        Pn181.Value = await _servo.MultiAxisProvider.Upload(Pn181, CurAxis);
                        Pn184.Value = await _servo.MultiAxisProvider.Upload(Pn184, CurAxis);
                        Pn187.Value = await _servo.MultiAxisProvider.Upload(Pn187, CurAxis);

                        await CalculateAsync();

                        value = await _servo.MultiAxisProvider.ReadAsync(0x1411, CurAxis);
                        AutoRes = value;

                        value = await _servo.MultiAxisProvider.ReadAsync(0x1412, CurAxis);
                        ServoOn = (value >> 5) % 2 == 1;
                    }

                }
            }
        }

        private void OnCloseRequested()
        {
            // Releases the page exclusion under the title key, then asks the host to close this
            // document.
            MutexContainer.Close("Tuning_OfflinePara_Auto_Title");
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Init Inertia calculation parameter.
        /// </summary>
        private void InitParameters()
        {
            // Multi-axis lookups keep only CurAxis's parameters. First throws
            // InvalidOperationException when a number is not found.
            Pn164 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 164)) : _servo.Parameters.First(p => (p.PrimaryNo == 164));
            Pn165 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 165)) : _servo.Parameters.First(p => (p.PrimaryNo == 165));

            Pn167 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 167)) : _servo.Parameters.First(p => (p.PrimaryNo == 167));
            Pn168 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 168)) : _servo.Parameters.First(p => (p.PrimaryNo == 168));
            Pn169 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 169)) : _servo.Parameters.First(p => (p.PrimaryNo == 169));
            Pn171 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 171)) : _servo.Parameters.First(p => (p.PrimaryNo == 171));

            Pn102 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => p.PrimaryNo == 102) : _servo.Parameters.First(p => p.PrimaryNo == 102);
            Pn103 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 103)) : _servo.Parameters.First(p => (p.PrimaryNo == 103));
            Pn104 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 104)) : _servo.Parameters.First(p => (p.PrimaryNo == 104));
            Pn105 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 105)) : _servo.Parameters.First(p => (p.PrimaryNo == 105));
            Pn173 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 173)) : _servo.Parameters.First(p => (p.PrimaryNo == 173));

            Pn181 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 181)) : _servo.Parameters.First(p => (p.PrimaryNo == 181));
            Pn184 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 184)) : _servo.Parameters.First(p => (p.PrimaryNo == 184));
            Pn187 = _servo.SupportMultiAxies ? _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).First(p => (p.PrimaryNo == 187)) : _servo.Parameters.First(p => (p.PrimaryNo == 187));
        }

        /// <summary>
        /// Wait result.
        /// </summary>
        private async Task WaitTunning(CancellationToken token)
        {
            // The loop ends when bit 8 of 0x1412 is set. Inside, it returns early on cancellation,
            // on CurrentAlarmID 6, or on any exception from the reads in the try block. Those
            // early returns skip the result message and the result reads.
            if (!_servo.SupportMultiAxies)
            {
                while ((await _servo.ReadNoErrorAsync(0x1412) >> 8) % 2 != 1)
                {
                    // Checked at the top of each pass, so a cancel takes effect within one poll.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_servo.CurrentAlarmID == 6)
                    {
                        return;
                    }

                    // 0x1412 is read twice per pass, once for each filter bit.
                    try
                    {
                        await Task.Delay(10);
                        SpeedLoop = await _servo.ReadAsync(0x1414);
                        PositionLoop = await _servo.ReadAsync(0x1413);
                        TrapWaveFilter = (await _servo.ReadAsync(0x1412) >> 10) % 2 == 1;
                        ResFilter = (await _servo.ReadAsync(0x1412) >> 11) % 2 == 1;
                    }
                    catch
                    {
                        return;
                    }
                }

                // After completion, bit 9 chooses failure or success. Only success sets IsFinished
                // and marks results unsaved, so that OnClosing asks before leaving.
                if ((await _servo.ReadNoErrorAsync(0x1412) >> 9) % 2 == 1)
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_ResultFaild")
                    });
                }
                else
                {
                    InteractionNormalRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_ResultSuccessful")
                    });

                    IsFinished = true;
                    _saved = false;
                }

                // Read after either outcome. PositioRatio comes from 0x1413, the register the loop
                // showed as PositionLoop.
                SpeedRatio = await _servo.ReadAsync(0x1415);
                PositioRatio = await _servo.ReadAsync(0x1413);
                SpeedTimeConst = await _servo.ReadAsync(0x1416);
                TorqueTimeConst = await _servo.ReadAsync(0x1417);
                ResFilterValue = await _servo.ReadAsync(0x1418);
                Filter1 = await _servo.ReadAsync(0x1419);
                Filter2 = await _servo.ReadAsync(0x141A);
                Filter3 = await _servo.ReadAsync(0x141B);
            }
            else
            {
                while ((await _servo.MultiAxisProvider.ReadNoErrorAsync(0x1412, CurAxis) >> 8) % 2 != 1)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_servo.CurrentAlarmID == 6)
                    {
                        return;
                    }

                    try
                    {
                        await Task.Delay(10);
                        SpeedLoop = await _servo.MultiAxisProvider.ReadAsync(0x1414, CurAxis);
                        PositionLoop = await _servo.MultiAxisProvider.ReadAsync(0x1413, CurAxis);
                        TrapWaveFilter = (await _servo.MultiAxisProvider.ReadAsync(0x1412, CurAxis) >> 10) % 2 == 1;
                        ResFilter = (await _servo.MultiAxisProvider.ReadAsync(0x1412, CurAxis) >> 11) % 2 == 1;
                    }
                    catch
                    {
                        return;
                    }
                }

                if ((await _servo.MultiAxisProvider.ReadNoErrorAsync(0x1412, CurAxis) >> 9) % 2 == 1)
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_ResultFaild")
                    });
                }
                else
                {
                    InteractionNormalRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_ResultSuccessful")
                    });

                    IsFinished = true;
                    _saved = false;
                }

                SpeedRatio = await _servo.MultiAxisProvider.ReadAsync(0x1415, CurAxis);
                PositioRatio = await _servo.MultiAxisProvider.ReadAsync(0x1413, CurAxis);
                SpeedTimeConst = await _servo.MultiAxisProvider.ReadAsync(0x1416, CurAxis);
                TorqueTimeConst = await _servo.MultiAxisProvider.ReadAsync(0x1417, CurAxis);
                ResFilterValue = await _servo.MultiAxisProvider.ReadAsync(0x1418, CurAxis);
                Filter1 = await _servo.MultiAxisProvider.ReadAsync(0x1419, CurAxis);
                Filter2 = await _servo.MultiAxisProvider.ReadAsync(0x141A, CurAxis);
                Filter3 = await _servo.MultiAxisProvider.ReadAsync(0x141B, CurAxis);
            }

        }

        /// <summary>
        /// Before closing.
        /// </summary>
        public bool OnClosing(IRegion region)
        {
            // An idle servo closes without prompts or device writes; only the subscriptions are
            // dropped and the page's exclusion released.
            if (_servo.Status == ServoStatus.Idle)
            {
                UnSubscribeEvent();
                MutexContainer.Close("Tuning_OfflinePara_Auto_Title");
                return true;
            }

            // Reads 0x1412 synchronously. The awaits run inside Task.Run, so their continuations
            // do not need the UI thread that .Wait() blocks. A failed read surfaces from Wait as
            // an AggregateException.
            int value = 0;

            Task.Run(async () =>
            {
                if (_servo.SupportMultiAxies)
                {
                    value = await _servo.MultiAxisProvider.ReadAsync(0x1412, CurAxis);
                }
                else
                {
                    value = await _servo.ReadAsync(0x1412);
                }
            }).Wait();

            // Asks with Notice2 only when bits 1 and 3 are clear and bits 4 and 5 are set.
            // Example: 0x30 asks, but 0x32 does not because bit 1 is set. Declining returns false
            // and keeps the page open.
            if (((value >> 1) % 2 == 0) && ((value >> 3) % 2 == 0) && ((value >> 4) % 2 == 1) && ((value >> 5) % 2 == 1))
            {
                var confirmNotif = new Confirmation()
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_Notice2"),
                };

                _interactionRequest.Raise(confirmNotif);

                // Confirmed is read right after Raise returns, so the answer has to be given
                // during the Raise call.
                if (!confirmNotif.Confirmed)
                {
                    return false;
                }
            }

            // Results from a successful run that Save has not stored get a second confirmation.
            if (!_saved)
            {
                var confirmNotif = new Confirmation()
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("Tuning_OfflinePara_Auto_Notice3"),
                };

                _interactionRequest.Raise(confirmNotif);

                if (!confirmNotif.Confirmed)
                {
                    return false;
                }
            }

            // Exit is async void and not awaited, so its writes continue after this method has
            // returned true.
            Exit();
            UnSubscribeEvent();

            MutexContainer.Close("Tuning_OfflinePara_Auto_Title");
            return true;
        }

        /// <summary>
        /// Unsubscribe event.
        /// </summary>
        private void UnSubscribeEvent()
        {
            // Undoes the constructor's command registration and connect subscription, and also
            // removes OnLocalized from LocalizedEvent.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(StopServoOnCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
        }

        /// <summary>
        /// Exit.
        /// </summary>
        private async void Exit()
        {
            // Cancels a pending run so WaitTunning stops polling, then writes 3 and 6 to 0x1410.
            _runStopCts?.Cancel();

            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(0x1410, 3);
                await _servo.WriteAsync(0x1410, 6);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(0x1410, 3, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(0x1410, 6, CurAxis);
            }
        }

        /// <summary>
        /// Only turning the servo on, while ServoOn is still false, can be refused here, with the
        /// same notice ServoOnOff shows. Turning off always passes.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (!_servo.SupportMultiAxies)
            {
                if (!ServoOn && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });

                    return false;
                }
            }
            else
            {
                if (!ServoOn && !_servo.MultiAxisProvider.CanAxisServoOn(CurAxis))
                {
                    _interactionRequest.Raise(new Notification()
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name)
                    });

                    return false;
                }
            }

            return true;
        }


        #region
        /// <summary>
        /// Result.
        /// </summary>
        private List<DataGridRow> _result;
        /// <summary>
        /// SetProperty raises change notification only when the list instance is replaced, not when
        /// its items change.
        /// </summary>
        public List<DataGridRow> Result
        {
            get { return _result; }
            set { SetProperty(ref _result, value); }
        }

        #endregion
    }
}
