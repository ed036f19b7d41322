/*
 * Drives a servo's programmed-jog page. It loads thirteen jog parameters from the current servo,
 * writes them back on Apply, and issues PJOGCalculate. It then draws forward and backward speed
 * and position curves from six registers read back. Every servo access branches on
 * SupportMultiAxies, going straight to the servo or through MultiAxisProvider for CurAxis.
 * OnNavigatedTo must run first: it binds the Parameter fields, syncs the servo-on toggle and calls
 * CalculateAsync, which fills the PJOG fields that Plot reads. Run, stop, single step, servo
 * on/off and apply each write motion commands; closing the page and the disconnecting composite
 * command both lead to a ServoOFF write.
 */
namespace IXDELIA.PriraDex.Operation.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using IXDELIA.PriraDex.Infrastructure.Extensions;
    using IXDELIA.PriraDex.Infrastructure.ViewModels;
    using IXDELIA.PriraDex.Models.Connection;
    using IXDELIA.PriraDex.Models.DataModels;
    using IXDELIA.PriraDex.Models.Device;
    using IXDELIA.PriraDex.Models.Enums;
    using IXDELIA.PriraDex.Models.Interfaces;
    using IXDELIA.PriraDex.Utility.Commands;
    using IXDELIA.PriraDex.Utility.Interfaces;
    using Prism.Commands;
    using Prism.Interactivity.InteractionRequest;
    using Prism.Ioc;
    using Prism.Regions;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System.Windows;

    /// <summary>
    /// CloseRequested, OnClosing and CanToggleServoONStatus are the members that tie this class to
    /// the close and servo-on interfaces it implements.
    /// </summary>
    public class SinglePJOGViewModel : DocumentViewModel ,IDocumentCloseRequest, IDocumentCloseAware, INeedServoON
    {
        /// <summary>
        /// Raised with a localized Notification when servo-on is refused or the page opens while
        /// the operator panel is online; exposed to the view through InteractionRequest.
        /// </summary>
        private readonly InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// The list order fixes the index stored in SelectedMode: RunExecute sends PJOGContinuous
        /// for index 0 and PJOGStep for index 1, so reordering these strings swaps the commands.
        /// </summary>
        public ObservableCollection<string> Modes { get; } = new ObservableCollection<string>() { "Continuous", "SingleStep" };

        public IInteractionRequest InteractionRequest
        {
            get { return this._interactionRequest; }
        }

        /// <summary>
        /// Axis keys link each series to its axis through XAxisKey and YAxisKey and let Plot find
        /// the time axis with Axes.First, so InitPlot must add an axis for every key in both
        /// models.
        /// </summary>
        private const string TIME_AXIS = "TimeAxis";
        private const string SPEED_AXIS = "SpeedAxis";
        private const string POSITION_AXIS = "PositionAxis";

        private int _selectedMode;

        /// <summary>
        /// Writes PJOGRecover only when the value actually changes, because SetProperty returns
        /// false for an equal value. The write runs on a thread-pool task that the setter does not
        /// wait for, so the change notification is raised before the command reaches the servo.
        /// </summary>
        public int SelectedMode
        {
            get { return this._selectedMode; }
            set
            {
                if (this.SetProperty(ref this._selectedMode, value))
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            if (!_servo.SupportMultiAxies)
                            {
                                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover);
                            }
                            else
                            {
                                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover, CurAxis);
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the servo-on state for the toggle. OnNavigatedTo sets it from SON_STATUS and
        /// SingleStep sets it true. ServoOffAsync, a refused servo-on and a disabled connect event
        /// set it false. CanToggleServoONStatus reads it to tell whether a toggle means turning on.
        /// </summary>
        private bool _servoOnOff;

        public bool ServoOnOff
        {
            get
            {
                return this._servoOnOff;
            }
            set
            {
                this.SetProperty(ref this._servoOnOff, value);
            }
        }

        /// <summary>
        /// Cleared when the servo is switched off through ToggleOnOff and when a connect event
        /// finds the page disabled while the servo reports Online.
        /// </summary>
        private bool _servoRunStop;

        public bool ServoRunStop
        {
            get
            {
                return this._servoRunStop;
            }
            set
            {
                this.SetProperty(ref this._servoRunStop, value);
            }
        }

        /// <summary>
        /// InitPlot replaces this instance, so a binding sees a new model after each localization
        /// change; it holds the curves drawn from the PJOG0 fields.
        /// </summary>
        private PlotModel _forwardPlotModel;

        public PlotModel ForwardPlotModel
        {
            get
            {
                return this._forwardPlotModel;
            }
            set
            {
                this.SetProperty(ref this._forwardPlotModel, value);
            }
        }

        /// <summary>
        /// Same layout as the forward model but drawn from the PJOG1 fields, with its time axis
        /// starting at the top.
        /// </summary>
        private PlotModel _backwardPlotModel;

        public PlotModel BackwardPlotModel
        {
            get
            {
                return this._backwardPlotModel;
            }
            set
            {
                this.SetProperty(ref this._backwardPlotModel, value);
            }
        }

        /// <summary>
        /// Raised from OnNavigatedTo when the servo is in OpPanelOnline state, after events have
        /// been unsubscribed, so the host can close the page.
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Registered with OnDisconnectingCompositeCommand in the constructor and removed in
        /// UnSubscribeEvent; while registered, executing that composite command runs ServoOffAsync.
        /// </summary>
        private ICommand ServoOffCommand { get; }

        /// <summary>
        /// The Parameter fields stay null until OnNavigatedTo binds them. Apply dereferences all of
        /// them, while Plot checks only Pn164 and Pn168, so both depend on navigation having
        /// finished.
        /// </summary>
        private Parameter _pn164;

        private Parameter _pn165;

        private Parameter _pn166;

        private Parameter _pn167;

        private Parameter _pn168;

        private Parameter _pn169;

        private Parameter _pn170;

        private Parameter _pn171;

        /// <summary>
        /// These three travel with the others through binding, upload and download, but Plot never
        /// reads them.
        /// </summary>
        private Parameter _pn146;
        private Parameter _pn147;
        private Parameter _pn148;

        /// <summary>
        /// Chooses the last command Apply writes after the downloads: true sends JOGP1Reciprocate,
        /// false sends JOGRecipCancel. Changing it alone sends nothing until Apply runs.
        /// </summary>
        public bool IsRecoprpcate
        {
            get { return this._isRecoprpcate; }
            set
            {
                this.SetProperty(ref this._isRecoprpcate, value);
            }
        }

        /// <summary>
        /// Its sign picks the direction of the forward curve: a negative Value makes Plot negate
        /// PJOG0Top, which also moves the forward time axis to the top.
        /// </summary>
        public Parameter Pn164
        {
            get
            {
                return this._pn164;
            }
            set
            {
                this.SetProperty(ref this._pn164, value);
            }
        }

        public Parameter Pn165
        {
            get
            {
                return this._pn165;
            }
            set
            {
                this.SetProperty(ref this._pn165, value);
            }
        }

        public Parameter Pn166
        {
            get
            {
                return this._pn166;
            }
            set
            {
                this.SetProperty(ref this._pn166, value);
            }
        }

        public Parameter Pn167
        {
            get
            {
                return this._pn167;
            }
            set
            {
                this.SetProperty(ref this._pn167, value);
            }
        }

        /// <summary>
        /// The sign of its Value flips the backward curve the same way, through PJOG1Top.
        /// </summary>
        public Parameter Pn168
        {
            get
            {
                return this._pn168;
            }
            set
            {
                this.SetProperty(ref this._pn168, value);
            }
        }

        public Parameter Pn169
        {
            get
            {
                return this._pn169;
            }
            set
            {
                this.SetProperty(ref this._pn169, value);
            }
        }

        public Parameter Pn170
        {
            get
            {
                return this._pn170;
            }
            set
            {
                this.SetProperty(ref this._pn170, value);
            }
        }

        public Parameter Pn171
        {
            get
            {
                return this._pn171;
            }
            set
            {
                this.SetProperty(ref this._pn171, value);
            }
        }

        public Parameter Pn148
        {
            get
            {
                return _pn148;
            }
            set
            {
                this.SetProperty(ref _pn148, value);
            }
        }

        /// <summary>
        /// Downloaded and uploaded with the other parameters; its backing field is declared with
        /// the colour fields further down.
        /// </summary>
        public Parameter Pn223
        {
            get
            {
                return this._pn223;
            }
            set
            {
                this.SetProperty(ref this._pn223, value);
            }
        }

        public Parameter Pn224
        {
            get
            {
                return this._pn224;
            }
            set
            {
                this.SetProperty(ref this._pn224, value);
            }
        }

        public Parameter Pn146
        {
            get
            {
                return this._pn146;
            }
            set
            {
                this.SetProperty(ref this._pn146, value);
            }
        }

        public Parameter Pn147
        {
            get
            {
                return this._pn147;
            }
            set
            {
                this.SetProperty(ref this._pn147, value);
            }
        }

        /// <summary>
        /// Set only by CalculateAsync from register 4194. Plot uses it as t1, the length of both
        /// the ramp-up and ramp-down segments of the forward curve.
        /// </summary>
        private int _pjog0Acc;

        public int PJOG0Acc
        {
            get
            {
                return this._pjog0Acc;
            }
            set
            {
                this.SetProperty(ref this._pjog0Acc, value);
            }
        }

        /// <summary>
        /// Read from register 4195 and used as t2, the constant-speed span, so the forward curve
        /// lasts 2 × PJOG0Acc + PJOG0Const.
        /// </summary>
        private int _pjog0Const;

        public int PJOG0Const
        {
            get
            {
                return this._pjog0Const;
            }
            set
            {
                this.SetProperty(ref this._pjog0Const, value);
            }
        }

        /// <summary>
        /// Read from register 4196 and used as the plateau height n; Plot takes the sign from Pn164
        /// rather than from this value, negating it when Pn164 is negative.
        /// </summary>
        private int _pjog0Top;

        public int PJOG0Top
        {
            get
            {
                return this._pjog0Top;
            }
            set
            {
                this.SetProperty(ref this._pjog0Top, value);
            }
        }

        /// <summary>
        /// Registers 4197, 4198 and 4199 fill PJOG1Acc, PJOG1Const and PJOG1Top, which play the
        /// same roles for the backward curve, with the sign taken from Pn168.
        /// </summary>
        private int _pjog1Acc;

        public int PJOG1Acc
        {
            get
            {
                return this._pjog1Acc;
            }
            set
            {
                this.SetProperty(ref this._pjog1Acc, value);
            }
        }

        private int _pjog1Const;

        public int PJOG1Const
        {
            get
            {
                return this._pjog1Const;
            }
            set
            {
                this.SetProperty(ref this._pjog1Const, value);
            }
        }

        private int _pjog1Top;

        public int PJOG1Top
        {
            get
            {
                return this._pjog1Top;
            }
            set
            {
                this.SetProperty(ref this._pjog1Top, value);
            }
        }

        /// <summary>
        /// Bound to Apply, which downloads the parameters and then recomputes and redraws the
        /// curves.
        /// </summary>
        public ICommand ApplyCommand { get; }

        /// <summary>
        /// Carries the requested toggle state; ToggleOnOff reads param.Value, so the command
        /// expects true or false rather than null.
        /// </summary>
        public DelegateCommand<bool?> OnOffCommand { get; }

        public DelegateCommand<bool?> RunStopCommand { get; }

        /// <summary>
        /// RunCommand starts motion in the mode picked by SelectedMode; StopCommand writes
        /// PJOGRecover, the same command a mode change sends.
        /// </summary>
        public ICommand RunCommand { get; }

        public ICommand StopCommand { get; }

        /// <summary>
        /// Unlike RunCommand in step mode, this writes PJOGRecover before PJOGStep.
        /// </summary>
        public ICommand SingleStepCommand { get; }

        /// <summary>
        /// Set true by OnConnect on the first enabled event after a disabled one; cleared by a
        /// disabled event and at the start of each servo-on sequence in ToggleOnOff.
        /// </summary>
        private bool _canSOffBeforeSOn;

        /// <summary>
        /// Latch that makes the enabled branch of OnConnect run once per transition: it is set
        /// there and cleared only when a connect event finds the page disabled.
        /// </summary>
        private bool _isOnConnected;

        private bool _isRecoprpcate;
        /// <summary>
        /// Each colour is shared by an axis and the series drawn against it, so the speed lines
        /// match the left axis and the position curve the right; white serves the titles and the
        /// time axis.
        /// </summary>
        private OxyColor _speedColor = OxyColor.FromRgb(33, 149, 242);
        private OxyColor _positionColor = OxyColor.FromRgb(243, 67, 54);
        private OxyColor _whiteColor = OxyColor.FromRgb(255, 255, 255);
        private Parameter _pn223;
        private Parameter _pn224;

        /// <summary>
        /// Resolves the current servo once, and every later command goes to this _servo. _servo is
        /// assigned before InitPlot because the axis titles call IsLinearMotorType on it.
        /// </summary>
        public SinglePJOGViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            this._servo = this._containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            this._servoName = this._servo.Name;
            this.TitleKey = "Run_ProgrammingJOG";
            this.Icon = IXDELIA.Controls.XamlIcon.XamlEnum.fa_cog;
            this.ApplyCommand = new DelegateCommand(Apply);
            this.OnOffCommand = new DelegateCommand<bool?>(ToggleOnOff);

            this.RunCommand = new DelegateCommand(RunExecute);
            this.StopCommand = new DelegateCommand(StopExecute);
            this.ServoOffCommand = new DelegateCommand<object>(ServoOffAsync);
            // This registration and the ConnectEvent subscription are undone in UnSubscribeEvent,
            // which runs from OnClosing and from the panel-online path of OnNavigatedTo.
            this._containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(this.ServoOffCommand);
            this._eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            // Builds empty axes only; curves appear once CalculateAsync calls Plot.
            InitPlot();
            this.SingleStepCommand = new DelegateCommand(SingleStep);
        }

        /// <summary>
        /// Writes PJOGRecover to the servo, or to CurAxis through MultiAxisProvider on multi-axis
        /// drives; the command handler returns before the write finishes.
        /// </summary>
        private async void StopExecute()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover, CurAxis);
            }
        }

        /// <summary>
        /// Maps SelectedMode to the motion command: 0 sends PJOGContinuous and 1 sends PJOGStep.
        /// Any other index matches no case and writes nothing.
        /// </summary>
        private async void RunExecute()
        {
            switch (SelectedMode)
            {
                //Continuous
                case 0:
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGContinuous);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGContinuous, CurAxis);
                    }
                    break;
                //SingleStep
                case 1:
                    if (!_servo.SupportMultiAxies)
                    {
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGStep);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGStep, CurAxis);
                    }
                    break;
            }
        }

        /// <summary>
        /// Always writes PJOGRecover, waits 10 ms, then writes PJOGStep, keeping the two writes to
        /// the same MOTION_COMMAND address apart. After both writes ServoOnOff is set true without
        /// reading SON_STATUS.
        /// </summary>
        private async void SingleStep()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover);
                await Task.Delay(10);
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGStep);
                this.ServoOnOff = true;
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGRecover, CurAxis);
                await Task.Delay(10);
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGStep, CurAxis);
                this.ServoOnOff = true;
            }
        }

        /// <summary>
        /// InitPlot rebuilds both models with titles in the new language, then Plot redraws from
        /// the stored PJOG values without reading the servo again. Calling Plot first would draw
        /// into models about to be replaced.
        /// </summary>
        protected override void OnLocalized(Utility.Localization.LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            InitPlot();
            Plot();
        }

        /// <summary>
        /// Acts only on events for the servo this page was opened with, compared by Equals, and
        /// then keeps the event's instance. SetNoneSonEnabled runs first, so the checks below read
        /// the Enabled value it leaves.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(this._servo))
            {
                this._servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
                // While disabled, both latches reset and the servo-on toggle is forced off, so a
                // later enabled event runs the last branch again.
                if (!this.Enabled)
                {
                    this._isOnConnected = false;
                    this._canSOffBeforeSOn = false;
                    if (this.ServoOnOff)
                    {
                        this.ServoOnOff = false;
                    }
                }

                // Run/stop is cleared only when the page is disabled and the servo still reports
                // Online.
                if (!this.Enabled && this._servo.Status == ServoStatus.Online)
                {
                    this.ServoRunStop = false;
                }
                // Runs once after each disabled period, because _isOnConnected stays true until a
                // disabled event clears it. For example, the sequence disabled, enabled, enabled
                // sets the flags on the second event only.
                if (this.Enabled && !this._isOnConnected)
                {
                    this._isOnConnected = true;
                    this._canSOffBeforeSOn = true;
                }
            }
        }

        /// <summary>
        /// Creates both plot models with three keyed axes each: a white time axis, speed on the
        /// left and position on the right. The forward time axis starts at the bottom and the
        /// backward one at the top, though Plot later moves each by the sign of the plotted speed.
        /// Speed and position titles switch to the linear texts when IsLinearMotorType is true.
        /// </summary>
        private void InitPlot()
        {
            this.ForwardPlotModel = new PlotModel
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG0Curve"),
                TitleColor = _whiteColor
            };

            // Only the time and speed axes get dash-dot-dot major gridlines; the position axis
            // keeps the default style.
            this.ForwardPlotModel.Axes.Add(new LinearAxis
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

            this.ForwardPlotModel.Axes.Add(new LinearAxis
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

            this.ForwardPlotModel.Axes.Add(new LinearAxis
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

            // The backward model repeats the forward layout except for its title and a time axis
            // that starts at the top.
            this.BackwardPlotModel = new PlotModel
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG1Curve"),
                TitleColor = _whiteColor
            };

            this.BackwardPlotModel.Axes.Add(new LinearAxis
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

            this.BackwardPlotModel.Axes.Add(new LinearAxis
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

            this.BackwardPlotModel.Axes.Add(new LinearAxis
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
        }

        /// <summary>
        /// Downloads the thirteen parameter values in a fixed order, writes the reciprocate choice,
        /// then calls CalculateAsync so the PJOG fields and curves follow what the drive now holds.
        /// Each step is awaited, so a failure stops the rest; the empty catch then hides it,
        /// leaving earlier downloads on the drive and the curves unchanged.
        /// </summary>
        private async void Apply()
        {
            try
            {
                //set param
                if (!_servo.SupportMultiAxies)
                {
                    // Value is cast to int for download; a negative Value, as Pn164 or Pn168 can
                    // hold after OnNavigatedTo, is passed on as a negative int.
                    await _servo.Download(this.Pn164.PrimaryNo, (int)this.Pn164.Value);
                    await _servo.Download(this.Pn165.PrimaryNo, (int)this.Pn165.Value);
                    await _servo.Download(this.Pn166.PrimaryNo, (int)this.Pn166.Value);
                    await _servo.Download(this.Pn167.PrimaryNo, (int)this.Pn167.Value);
                    await _servo.Download(this.Pn168.PrimaryNo, (int)this.Pn168.Value);
                    await _servo.Download(this.Pn169.PrimaryNo, (int)this.Pn169.Value);
                    await _servo.Download(this.Pn170.PrimaryNo, (int)this.Pn170.Value);
                    await _servo.Download(this.Pn171.PrimaryNo, (int)this.Pn171.Value);
                    await _servo.Download(this.Pn223.PrimaryNo, (int)this.Pn223.Value);
                    await _servo.Download(this.Pn224.PrimaryNo, (int)this.Pn224.Value);
                    await _servo.Download(this.Pn146.PrimaryNo, (int)this.Pn146.Value);
                    await _servo.Download(this.Pn147.PrimaryNo, (int)this.Pn147.Value);
                    await _servo.Download(this.Pn148.PrimaryNo, (int)this.Pn148.Value);

                    //set command
                    if (IsRecoprpcate)
                    {
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGP1Reciprocate);
                    }
                    else
                    {
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGRecipCancel);
                    }
                }
                else
                {
                    // The multi-axis branch sends the same values in the same order through
                    // MultiAxisProvider, tagged with CurAxis.
                    await _servo.MultiAxisProvider.Download(this.Pn164.PrimaryNo, (int)this.Pn164.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn165.PrimaryNo, (int)this.Pn165.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn166.PrimaryNo, (int)this.Pn166.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn167.PrimaryNo, (int)this.Pn167.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn168.PrimaryNo, (int)this.Pn168.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn169.PrimaryNo, (int)this.Pn169.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn170.PrimaryNo, (int)this.Pn170.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn171.PrimaryNo, (int)this.Pn171.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn223.PrimaryNo, (int)this.Pn223.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn224.PrimaryNo, (int)this.Pn224.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn146.PrimaryNo, (int)this.Pn146.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn147.PrimaryNo, (int)this.Pn147.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(this.Pn148.PrimaryNo, (int)this.Pn148.Value, CurAxis);

                    //set command
                    if (IsRecoprpcate)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGP1Reciprocate, CurAxis);
                    }
                    else
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.JOGRecipCancel, CurAxis);
                    }
                }

                // Awaited inside the try, so a failure during the calculation is swallowed as
                // well.
                await this.CalculateAsync();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Writes PJOGCalculate, waits, then reads six registers into the PJOG fields and redraws.
        /// The wait polls MOTION_STATUS every 10 ms until the value shifted right by six bits
        /// equals exactly 1. For example, 64 or 65 ends the wait, while 0 stays at 0 and 192 shifts
        /// to 3, so both keep it polling.
        /// </summary>
        private async Task CalculateAsync()
        {
            int value;
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGCalculate);
                while ((await _servo.ReadNoErrorAsync(AddressConstant.MOTION_STATUS) >> 6) != 1)
                {
                    await Task.Delay(10);
                }

                // Registers 4194 to 4196 feed the forward fields and 4197 to 4199 the backward
                // ones, read one at a time in this order.
                value = await _servo.ReadAsync(4194);
                this.PJOG0Acc = value;
                value = await _servo.ReadAsync(4195);
                this.PJOG0Const = value;
                value = await _servo.ReadAsync(4196);
                this.PJOG0Top = value;
                value = await _servo.ReadAsync(4197);
                this.PJOG1Acc = value;
                value = await _servo.ReadAsync(4198);
                this.PJOG1Const = value;
                value = await _servo.ReadAsync(4199);
                this.PJOG1Top = value;
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGCalculate, CurAxis);
                // This poll passes CurAxis.AxisInfo rather than CurAxis, unlike the other
                // MultiAxisProvider calls in this method.
                while ((await _servo.MultiAxisProvider.ReadNoErrorAsync(AddressConstant.MOTION_STATUS, CurAxis.AxisInfo) >> 6) != 1)
                {
                    await Task.Delay(10);
                }

                value = await _servo.MultiAxisProvider.ReadAsync(4194, CurAxis);
                this.PJOG0Acc = value;
                value = await _servo.MultiAxisProvider.ReadAsync(4195, CurAxis);
                this.PJOG0Const = value;
                value = await _servo.MultiAxisProvider.ReadAsync(4196, CurAxis);
                this.PJOG0Top = value;
                value = await _servo.MultiAxisProvider.ReadAsync(4197, CurAxis);
                this.PJOG1Acc = value;
                value = await _servo.MultiAxisProvider.ReadAsync(4198, CurAxis);
                this.PJOG1Const = value;
                value = await _servo.MultiAxisProvider.ReadAsync(4199, CurAxis);
                this.PJOG1Top = value;
            }

            // Plot runs only after all six fields are set, so both curves come from the same
            // calculation.
            this.Plot();
        }

        /// <summary>
        /// Returns without drawing until OnNavigatedTo has bound Pn164 and Pn168, for example when
        /// OnLocalized runs first. Otherwise it draws the forward curve from the PJOG0 fields and
        /// the backward one from the PJOG1 fields. Top is negated when the matching parameter is
        /// negative: Pn164 = -1 with PJOG0Top = 3000 plots a plateau at -3000.
        /// </summary>
        private void Plot()
        {
            if (this.Pn164 == null || this.Pn168 == null)
            {
                return;
            }

            if (this.Pn164.Value < 0)
            {
                this.Plot(this.ForwardPlotModel, this.PJOG0Acc, this.PJOG0Const, -this.PJOG0Top);
            }
            else
            {
                this.Plot(this.ForwardPlotModel, this.PJOG0Acc, this.PJOG0Const, this.PJOG0Top);
            }
            if (this.Pn168.Value < 0)
            {
                this.Plot(this.BackwardPlotModel, this.PJOG1Acc, this.PJOG1Const, -this.PJOG1Top);
            }
            else
            {
                this.Plot(this.BackwardPlotModel, this.PJOG1Acc, this.PJOG1Const, this.PJOG1Top);
            }
        }

        /// <summary>
        /// Draws a trapezoid speed profile and its integral. Speed rises from 0 to n over t1, holds
        /// n for t2 and falls back to 0 over another t1, as three line series sharing end points.
        /// Position is the area under that speed, divided by 60000. Example t1 = 100, t2 = 200, n =
        /// 3000: the span is 400, and position reaches 2.5 at x = 100, 12.5 at 300 and 15 at 400.
        /// </summary>
        private void Plot(PlotModel plotModel, int t1, int t2, int n)
        {
            plotModel.Series.Clear();
            double minX = 0;
            // maxX is the total duration; when it is 0, for example t1 = t2 = 0, the model is left
            // empty and refreshed so earlier curves disappear.
            double maxX = 2 * t1 + t2;

            if (maxX == 0)
            {
                plotModel.Series.Clear();
                plotModel.InvalidatePlot(true);
                return;
            }
            var speedStart = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            speedStart.Points.Add(new DataPoint(0, 0));
            speedStart.Points.Add(new DataPoint(t1, n));
            plotModel.Series.Add(speedStart);

            var speedConst = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            speedConst.Points.Add(new DataPoint(t1, n));
            speedConst.Points.Add(new DataPoint(t1 + t2, n));
            plotModel.Series.Add(speedConst);

            var speedEnd = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = _speedColor
            };
            speedEnd.Points.Add(new DataPoint(t1 + t2, n));
            speedEnd.Points.Add(new DataPoint(2 * t1 + t2, 0));
            plotModel.Series.Add(speedEnd);

            // FunctionSeries samples the lambda from 0 to maxX in steps of one hundredth of the
            // span, so a span of 400 gives a point every 4 units.
            var positionSeries = new FunctionSeries(x =>
            {
                double value;
                // s1 is the ramp area t1 × n / 2 and s2 the plateau area t2 × n. Both products are
                // computed in int before widening to double, so t1 = 3, n = 5 gives s1 = 7, not
                // 7.5.
                double s1 = t1 * n / 2;
                double s2 = t2 * n;
                if (x <= t1)
                {
                    // x / t1 is double division because x is double; on the ramp the area grows
                    // with the square of elapsed time, so x = 50 of t1 = 100 gives 0.25 × s1.
                    value = (x / t1) * (x / t1) * s1;
                }
                else if (x <= t1 + t2)
                {
                    value = s1 + ((x - t1) / t2) * s2;
                }
                else
                {
                    // Deceleration mirrors the ramp: the area of the time still left before 2 × t1
                    // + t2 is subtracted from the full 2 × s1 + s2, so the value reaches exactly
                    // that total at the end.
                    value = s1 + s2 + s1 - (((t1 + t2 + t1 - x) / t1) * ((t1 + t2 + t1 - x) / t1)) * s1;
                }

                // Dividing by 60000 scales the area for the position axis; in the example the end
                // area 900000 becomes 15.
                return value / 60000;
            }, minX, maxX, 1d * (maxX - minX) / 100)
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = POSITION_AXIS,
                Color = _positionColor
            };

            plotModel.Series.Add(positionSeries);


            // The time axis gets 5% padding on both sides, so a span of 400 shows -20 to 420. The
            // major step is the padded maximum divided by 50, floored and times 10: 420 / 50 =
            // 8.4, then 8, then 80. Spans of 47 or less floor to 0, so the fallback step of 10
            // applies.
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Minimum = -(t1 + t1 + t2) * 0.05;
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Maximum = (t1 + t1 + t2) * 1.05;
            double step = Math.Floor((t1 + t1 + t2) * 1.05 / 50) * 10;
            if (step == 0)
            {
                step = 10;
            }

            plotModel.Axes.First(a => a.Key == TIME_AXIS).MajorStep = step;
            // A negative plateau puts the curve below zero, so the time axis moves to the top
            // edge; otherwise it goes to the bottom, overriding the position InitPlot gave each
            // model.
            if (n < 0)
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Top;
            }
            else
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Bottom;
            }

            // InvalidatePlot(true) updates the data so the new series and axis limits are drawn.
            plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// true turns the servo on and false turns it off. On the single-axis path it returns at
        /// once when SON_STATUS already reads 1. If servo-on is refused, it shows the CannotServoOn
        /// notice with the servo name and sets the toggle back to false. Otherwise it writes
        /// ServoOFF, waits 20 ms, writes CONNECT through MakeConnection and then ServoON, so each
        /// servo-on starts from an off command.
        /// </summary>
        private async void ToggleOnOff(bool? param)
        {
            //On
            if (param.Value)
            {
                if (!_servo.SupportMultiAxies)
                {
                    if ((await _servo.ReadAsync(AddressConstant.SON_STATUS)) == 1)
                        return;
                    if (!_servo.CanServoOn)
                    {
                        this._interactionRequest.Raise(
                            new Notification
                            {
                                Title = this._localizationManager.GetString(this.TitleKey),
                                Content = string.Format(this._localizationManager.GetString(@"CannotServoOn"), this._servo.Name),
                            });
                        this.ServoOnOff = false;
                        return;
                    }

                    await this._servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                    this._canSOffBeforeSOn = false;
                    await Task.Delay(20);
                    await this.MakeConnection();
                    await this._servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON); //S-on
                }
                else
                {
                    // The multi-axis path checks CurAxis.CanServoOn and does not read SON_STATUS
                    // first.
                    if (!CurAxis.CanServoOn)
                    {
                        this._interactionRequest.Raise(
                            new Notification
                            {
                                Title = this._localizationManager.GetString(this.TitleKey),
                                Content = string.Format(this._localizationManager.GetString(@"CannotServoOn"), this._servo.Name),
                            });
                        this.ServoOnOff = false;
                        return;
                    }

                    await this._servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis);
                    this._canSOffBeforeSOn = false;
                    await Task.Delay(20);
                    await this.MakeConnection();
                    await this._servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON, CurAxis); //S-on
                }
            }
            //Off
            else
            {
                // ServoOffAsync is not awaited, so ServoRunStop is cleared at once while the
                // toggle turns false only after the write completes.
                ServoOffAsync();
                this.ServoRunStop = false;
            }
        }

        /// <summary>
        /// Writes CONNECT to the servo or current axis; OnNavigatedTo calls it before its status
        /// reads, and ToggleOnOff calls it between ServoOFF and ServoON.
        /// </summary>
        private async Task MakeConnection()
        {
            if (!_servo.SupportMultiAxies)
            {
                await this._servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.CONNECT); //Make connection                
            }
            else
            {
                await this._servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.CONNECT, CurAxis); //Make connection                
            }
        }

        /// <summary>
        /// The object parameter, defaulting to null, lets this method serve both as the
        /// DelegateCommand&lt;object&gt; handler for ServoOffCommand and as a plain call from
        /// ToggleOnOff.
        /// </summary>
        private async void ServoOffAsync(object obj = null)
        {
            if (!_servo.SupportMultiAxies)
            {
                await this._servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
            }
            else
            {
                await this._servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis);
            }

            //This must be invoked after communicate with the servo successfully.
            this.ServoOnOff = false;
        }

        /// <summary>
        /// Prepares the page on each navigation. With the operator panel online, it notifies,
        /// unsubscribes and asks to close. Otherwise, unless the servo is offline, it binds the
        /// thirteen Parameter fields, connects, may send ServoON, and syncs the toggle with
        /// SON_STATUS. It then uploads each parameter value and runs CalculateAsync. Any exception,
        /// such as First finding no matching parameter, ends the sequence silently with whatever
        /// was already set.
        /// </summary>
        public async override void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (this._servo.Status == ServoStatus.OpPanelOnline)
                {
                    this._interactionRequest.Raise(
                            new Notification
                            {
                                Title = this._localizationManager.GetString(this.TitleKey),
                                Content = this._localizationManager.GetString(@"CannotUseTheFunctionAsPanelOp"),
                            });
                    this.UnSubscribeEvent();
                    this.CloseRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // When the servo is offline nothing is bound, so the Pn fields stay null and Plot
                // draws nothing.
                if (_servo != null && _servo.Status != ServoStatus.Offline)
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        this.Pn164 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn164);
                        this.Pn165 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn165);
                        this.Pn166 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn166);
                        this.Pn167 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn167);
                        this.Pn168 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn168);
                        this.Pn169 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn169);
                        this.Pn170 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn170);
                        this.Pn171 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn171);
                        this.Pn223 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn223);
                        this.Pn224 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn224);
                        this.Pn146 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn146);
                        this.Pn147 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn147);
                        this.Pn148 = _servo.Parameters.First(p => p.PrimaryNo == ParamAddress.Pn148);

                        this._loaded = true;
                        await this.MakeConnection();

                        // Reads DRIVER_STATUS, keeps the four bits starting at bit 11, and sends
                        // ServoON when they equal 3. For example, 0x1800 shifts to 3 and
                        // qualifies, while 0x2000 shifts to 4 and does not.
                        if (((await this._servo.ReadAsync(AddressConstant.DRIVER_STATUS)) >> 11 & 0x0F) == 3)
                        {
                            await this._servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON);
                        }

                        // The toggle follows SON_STATUS: 1 means on, any other value off.
                        if (await this._servo.ReadAsync(AddressConstant.SON_STATUS) == 1)
                        {
                            this.ServoOnOff = true;
                        }
                        else
                        {
                            this.ServoOnOff = false;
                        }

                        // Uploaded values overwrite each bound parameter's Value; Pn164 gets the
                        // same signed short reading that the comment below describes for Pn168.
                        this.Pn164.Value = (short)await _servo.Upload(Pn164);
                        this.Pn165.Value = await _servo.Upload(Pn165);
                        this.Pn166.Value = await _servo.Upload(Pn166);
                        this.Pn167.Value = await _servo.Upload(Pn167);
                        // The (short) cast reads the uploaded value as signed 16-bit, so a raw
                        // 65535 becomes -1 and the sign test in Plot treats it as negative.
                        this.Pn168.Value = (short)await _servo.Upload(Pn168);
                        this.Pn169.Value = await _servo.Upload(Pn169);
                        this.Pn170.Value = await _servo.Upload(Pn170);
                        this.Pn171.Value = await _servo.Upload(Pn171);
                        this.Pn223.Value = await _servo.Upload(Pn223);
                        this.Pn224.Value = await _servo.Upload(Pn224);
                        this.Pn146.Value = await _servo.Upload(Pn146);
                        this.Pn147.Value = await _servo.Upload(Pn147);
                        this.Pn148.Value = await _servo.Upload(Pn148);

                        // Writes PJOGCalculate and draws both curves from the registers it then
                        // reads.
                        await CalculateAsync();
                    }
                    else
                    {
                        // The servo's parameter list is filtered to entries whose AxisNo matches
                        // the current axis before each parameter is picked out by number.
                        var axis = CurAxis.AxisInfo;
                        var paramList = Servo.Parameters.Where(s => s.AxisNo == axis.AxisNumber).ToList();
                        this.Pn164 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn164);
                        this.Pn165 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn165);
                        this.Pn166 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn166);
                        this.Pn167 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn167);
                        this.Pn168 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn168);
                        this.Pn169 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn169);
                        this.Pn170 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn170);
                        this.Pn171 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn171);
                        this.Pn223 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn223);
                        this.Pn224 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn224);
                        this.Pn146 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn146);
                        this.Pn147 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn147);
                        this.Pn148 = paramList.First(p => p.PrimaryNo == ParamAddress.Pn148);

                        await this.MakeConnection();

                        if (((await _servo.MultiAxisProvider.ReadAsync(AddressConstant.DRIVER_STATUS, CurAxis)) >> 11 & 0x0F) == 3)
                        {
                            await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON, CurAxis);
                        }

                        if (await this._servo.MultiAxisProvider.ReadAsync(AddressConstant.SON_STATUS, CurAxis) == 1)
                        {
                            this.ServoOnOff = true;
                        }
                        else
                        {
                            this.ServoOnOff = false;
                        }

                        // The multi-axis uploads apply the same short casts to Pn164 and Pn168, so
                        // their signs reach Plot.
                        Pn164.Value = (short)await _servo.MultiAxisProvider.Upload(Pn164, CurAxis);
                        Pn165.Value = await _servo.MultiAxisProvider.Upload(Pn165, CurAxis);
                        Pn166.Value = await _servo.MultiAxisProvider.Upload(Pn166, CurAxis);
                        Pn167.Value = await _servo.MultiAxisProvider.Upload(Pn167, CurAxis);
                        Pn168.Value = (short)await _servo.MultiAxisProvider.Upload(Pn168, CurAxis);
                        Pn169.Value = await _servo.MultiAxisProvider.Upload(Pn169, CurAxis);
                        Pn170.Value = await _servo.MultiAxisProvider.Upload(Pn170, CurAxis);
                        Pn171.Value = await _servo.MultiAxisProvider.Upload(Pn171, CurAxis);
                        Pn223.Value = await _servo.MultiAxisProvider.Upload(Pn223, CurAxis);
                        Pn224.Value = await _servo.MultiAxisProvider.Upload(Pn224, CurAxis);
                        Pn146.Value = await _servo.MultiAxisProvider.Upload(Pn146, CurAxis);
                        Pn147.Value = await _servo.MultiAxisProvider.Upload(Pn147, CurAxis);
                        Pn148.Value = await _servo.MultiAxisProvider.Upload(Pn148, CurAxis);

                        await CalculateAsync();
                    }

                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Always returns true, so closing is never blocked. Events are released first. An offline
        /// servo gets no commands; otherwise Exit starts without being awaited and the page closes
        /// while it runs.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            UnSubscribeEvent();
            if (_servo.Status == ServoStatus.Offline)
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
        /// Undoes the disconnect-command registration and ConnectEvent subscription made in the
        /// constructor, and also unsubscribes OnLocalized from LocalizedEvent; both the
        /// panel-online path and OnClosing call it.
        /// </summary>
        private void UnSubscribeEvent()
        {
            this._containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(this.ServoOffCommand);
            this._eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            this._eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(this.OnLocalized);
        }

        /// <summary>
        /// Writes ServoOFF and then PJOGDisconnect, in that order, to the servo or the current
        /// axis.
        /// </summary>
        private async void Exit()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGDisconnect);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis);
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGDisconnect, CurAxis);
            }
        }

        /// <summary>
        /// Returns false, after showing the CannotServoOn notice, only when the toggle is off and
        /// the servo cannot be turned on. On multi-axis drives that check is CanAxisServoOn for the
        /// current axis. Turning off is always allowed: with ServoOnOff true the method returns
        /// true without further checks.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (!_servo.SupportMultiAxies)
            {
                if (!ServoOnOff && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(
                           new Notification
                           {
                               Title = _localizationManager.GetString(TitleKey),
                               Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                           });
                    return false;
                }
            }
            else if (!ServoOnOff && !_servo.MultiAxisProvider.CanAxisServoOn(CurAxis.AxisInfo))
            {
                _interactionRequest.Raise(
                           new Notification
                           {
                               Title = _localizationManager.GetString(TitleKey),
                               Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name),
                           });
                return false;
            }

            return true;
        }
    }
}
