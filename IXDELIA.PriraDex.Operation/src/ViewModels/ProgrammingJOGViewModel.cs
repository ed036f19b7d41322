/*
 * Edits eight drive parameters for two motion curves (PJOG0 and PJOG1), writes them to a
 * single-axis servo or to the current axis of a multi-axis one, has the drive compute timing
 * results and plots each curve as speed and position over time. Both OnNavigatedTo (upload path)
 * and Apply end in CalculateAsync, which polls MOTION_STATUS, reads six results and calls Plot.
 * Every device call branches on SupportMultiAxies between _servo itself and MultiAxisProvider with
 * CurAxis. Servo on/off and run/stop write codes to MOTION_COMMAND, and two flags shared with
 * OnConnect allow one extra ServoOFF after a fresh connect. Closing or a disconnecting composite
 * command turns the servo off, and closing also removes the handlers registered in the
 * constructor.
 */
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using OxyPlot;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using OxyPlot.Axes;
using System.Windows;

namespace IXDELIA.PriraDex.Operation.ViewModels
{
    public class ProgrammingJOGViewModel : DocumentViewModel, IDocumentCloseRequest, IDocumentCloseAware, INeedServoON
    {
        /// <summary>
        /// Keys that bind each series to its axis; Plot also finds the time axis by TIME_AXIS to
        /// reset its range, step and position, so InitPlot and Plot must use the same keys.
        /// </summary>
        private const string TIME_AXIS = "TimeAxis";
        private const string SPEED_AXIS = "SpeedAxis";
        private const string POSITION_AXIS = "PositionAxis";
        private bool _servoOnOff;
        private bool _servoRunStop;
        private PlotModel _forwardPlotModel;
        private PlotModel _backwardPlotModel;
        private Parameter _pn164;
        private Parameter _pn165;
        private Parameter _pn166;
        private Parameter _pn167;
        private Parameter _pn168;
        private Parameter _pn169;
        private Parameter _pn170;
        private Parameter _pn171;
        /// <summary>
        /// Six results read from the drive after PJOGCalculate, three per curve; Plot passes Acc as
        /// the ramp time t1, Const as the flat time t2 and Top as the peak n.
        /// </summary>
        private int _pjog0Acc;
        private int _pjog0Const;
        private int _pjog0Top;
        private int _pjog1Acc;
        private int _pjog1Const;
        private int _pjog1Top;
        /// <summary>
        /// _isOnConnected marks that an enabled connect has been seen; _canSOffBeforeSOn is set at
        /// the same moment and lets one ServoON request send a ServoOFF first. Both return to false
        /// when a connect arrives with Enabled false.
        /// </summary>
        private bool _canSOffBeforeSOn;
        private bool _isOnConnected;
        /// <summary>
        /// Registered with OnDisconnectingCompositeCommand in the constructor and unregistered in
        /// UnSubscribeEvent; ServoOffAsync compares its argument with _servo.
        /// </summary>
        private ICommand ServoOffCommand { get; }
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequest => _interactionRequest;
        /// <summary>
        /// _speedColor paints the speed axis and the three speed segments, _positionColor the
        /// position axis and curve, and _whiteColor the titles and the time axis.
        /// </summary>
        OxyColor _speedColor = OxyColor.FromRgb(33, 149, 242);
        OxyColor _positionColor = OxyColor.FromRgb(243, 67, 54);
        OxyColor _whiteColor = OxyColor.FromRgb(255, 255, 255);

        public ProgrammingJOGViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            // _servo must be set before InitPlot runs, since each speed and position axis title
            // calls _servo.IsLinearMotorType().
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            TitleKey = "Run_ProgrammingJOG";
            Icon = Controls.XamlIcon.XamlEnum.cog_outline;
            ApplyCommand = new DelegateCommand(Apply);
            OnOffCommand = new DelegateCommand<bool?>(ToggleOnOff);
            RunStopCommand = new DelegateCommand<bool?>(ToggleRunStop);
            ServoOffCommand = new DelegateCommand<object>(ServoOffAsync);
            // This registration and the ConnectEvent subscription are both removed by
            // UnSubscribeEvent using the same references.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(ServoOffCommand);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            this.InitPlot();
        }

        /// <summary>
        /// New plot models replace the old ones so titles are re-read in the new language. Once
        /// the parameters are assigned, Plot redraws them, since the new models have no series.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            this.InitPlot();
            if (this.Pn164 != null && this.Pn168 != null)
            {
                this.Plot();
            }
        }

        private void OnConnect(ConnectEventArgs args)
        {
            // Only connects for the servo this view was opened on are handled; events for other
            // servos change nothing here.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                // Each check below reads Enabled after SetSonEnabled(args) has run with this
                // event.
                SetSonEnabled(args);
                // A disabled connect clears both flags, so the next ServoON skips the extra
                // ServoOFF, and turns the on/off toggle off without writing to the drive.
                if (!Enabled)
                {
                    _isOnConnected = false;
                    _canSOffBeforeSOn = false;
                    if (ServoOnOff)
                    {
                        ServoOnOff = false;
                    }
                }
                // The run toggle is cleared only when Enabled is false and the status is RUNNING;
                // an enabled connect leaves it unchanged.
                if (!Enabled && _servo.Status == ServoStatus.RUNNING)
                {
                    ServoRunStop = false;
                }
                // The first enabled connect after a reset arms the ServoOFF that ToggleOnOff sends
                // before ServoON; later enabled connects change nothing until a disabled one
                // clears _isOnConnected.
                if (Enabled && !_isOnConnected)
                {
                    _isOnConnected = true;
                    _canSOffBeforeSOn = true;
                }
            }
        }

        /// <summary>
        /// Setting this only changes view state and raises change notification; the drive is
        /// written to by ToggleOnOff, ServoOffAsync and ToggleRunStop.
        /// </summary>
        public bool ServoOnOff
        {
            get => _servoOnOff;
            set => SetProperty(ref _servoOnOff, value);
        }

        public bool ServoRunStop
        {
            get => _servoRunStop;
            set => SetProperty(ref _servoRunStop, value);
        }

        /// <summary>
        /// Replaced as a whole by InitPlot; the setter's notification hands the new instance to
        /// bindings after a language change.
        /// </summary>
        public PlotModel ForwardPlotModel
        {
            get => _forwardPlotModel;
            set => SetProperty(ref _forwardPlotModel, value);
        }

        public PlotModel BackwardPlotModel
        {
            get => _backwardPlotModel;
            set => SetProperty(ref _backwardPlotModel, value);
        }

        /// <summary>
        /// Raised with empty arguments when the view closes itself (panel operation or Notice2);
        /// UnSubscribeEvent is called just before each raise.
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Taken from the servo's parameter list in OnNavigatedTo and null until then, which
        /// OnLocalized checks before redrawing. Apply downloads each Value and Plot reads the sign
        /// of Pn164 and Pn168.
        /// </summary>
        public Parameter Pn164
        {
            get => _pn164;
            set => SetProperty(ref _pn164, value);
        }

        public Parameter Pn165
        {
            get => _pn165;
            set => SetProperty(ref _pn165, value);
        }

        public Parameter Pn166
        {
            get => _pn166;
            set => SetProperty(ref _pn166, value);
        }

        public Parameter Pn167
        {
            get => _pn167;
            set => SetProperty(ref _pn167, value);
        }

        public Parameter Pn168
        {
            get => _pn168;
            set => SetProperty(ref _pn168, value);
        }

        public Parameter Pn169
        {
            get => _pn169;
            set => SetProperty(ref _pn169, value);
        }

        public Parameter Pn170
        {
            get => _pn170;
            set => SetProperty(ref _pn170, value);
        }

        public Parameter Pn171
        {
            get => _pn171;
            set => SetProperty(ref _pn171, value);
        }

        /// <summary>
        /// Set only by CalculateAsync, so they keep the last calculation until the next Apply or
        /// navigation upload.
        /// </summary>
        public int PJOG0Acc
        {
            get => _pjog0Acc;
            set => SetProperty(ref _pjog0Acc, value);
        }

        public int PJOG0Const
        {
            get => _pjog0Const;
            set => SetProperty(ref _pjog0Const, value);
        }

        public int PJOG0Top
        {
            get => _pjog0Top;
            set => SetProperty(ref _pjog0Top, value);
        }

        public int PJOG1Acc
        {
            get => _pjog1Acc;
            set => SetProperty(ref _pjog1Acc, value);
        }

        public int PJOG1Const
        {
            get => _pjog1Const;
            set => SetProperty(ref _pjog1Const, value);
        }

        public int PJOG1Top
        {
            get => _pjog1Top;
            set => SetProperty(ref _pjog1Top, value);
        }

        /// <summary>
        /// Builds fresh models each time, so any series drawn earlier go away with the old models.
        /// Forward starts with its time axis at the bottom and backward at the top; Plot moves each
        /// by the sign of its peak.
        /// </summary>
        private void InitPlot()
        {
            this.ForwardPlotModel = new PlotModel
            {
                Title = _localizationManager.GetString("Run_ProgrammingJOG_PJOG0Curve"),
                TitleColor = _whiteColor
            };
            this.ForwardPlotModel.Axes.Add(new LinearAxis
            {
                Key = TIME_AXIS,
                Position = AxisPosition.Bottom,
                Title = _localizationManager.GetString("Run_ProgrammingJOG_TimeAxis"),
                MajorGridlineStyle = LineStyle.Solid,
                AxislineColor = this._whiteColor,
                ExtraGridlineColor = this._whiteColor,
                MajorGridlineColor = this._whiteColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._whiteColor,
                MinorTicklineColor = this._whiteColor,
                TextColor = this._whiteColor,
                TicklineColor = this._whiteColor,
                TitleColor = this._whiteColor
            });
            // The title uses the _Linear resource key when _servo.IsLinearMotorType() is true; the
            // same choice is made for all four speed and position axes.
            this.ForwardPlotModel.Axes.Add(new LinearAxis
            {
                Key = SPEED_AXIS,
                Position = AxisPosition.Left,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),
                MajorGridlineStyle = LineStyle.Solid,
                AxislineColor = this._speedColor,
                ExtraGridlineColor = this._speedColor,
                MajorGridlineColor = this._speedColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._speedColor,
                MinorTicklineColor = this._speedColor,
                TextColor = this._speedColor,
                TicklineColor = this._speedColor,
                TitleColor = this._speedColor
            });
            // Only the time and speed axes set MajorGridlineStyle to Solid; the position axis
            // keeps OxyPlot's default of no major gridlines, so its gridline colors draw nothing.
            this.ForwardPlotModel.Axes.Add(new LinearAxis
            {
                Key = POSITION_AXIS,
                Position = AxisPosition.Right,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = this._positionColor,
                ExtraGridlineColor = this._positionColor,
                MajorGridlineColor = this._positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._positionColor,
                MinorTicklineColor = this._positionColor,
                TextColor = this._positionColor,
                TicklineColor = this._positionColor,
                TitleColor = this._positionColor
            });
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
                MajorGridlineStyle = LineStyle.Solid,
                AxislineColor = this._whiteColor,
                ExtraGridlineColor = this._whiteColor,
                MajorGridlineColor = this._whiteColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._whiteColor,
                MinorTicklineColor = this._whiteColor,
                TextColor = this._whiteColor,
                TicklineColor = this._whiteColor,
                TitleColor = this._whiteColor
            });
            this.BackwardPlotModel.Axes.Add(new LinearAxis
            {
                Key = SPEED_AXIS,
                Position = AxisPosition.Left,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_SpeedAxis"),
                MajorGridlineStyle = LineStyle.Solid,
                AxislineColor = this._speedColor,
                ExtraGridlineColor = this._speedColor,
                MajorGridlineColor = this._speedColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._speedColor,
                MinorTicklineColor = this._speedColor,
                TextColor = this._speedColor,
                TicklineColor = this._speedColor,
                TitleColor = this._speedColor
            });
            this.BackwardPlotModel.Axes.Add(new LinearAxis
            {
                Key = POSITION_AXIS,
                Position = AxisPosition.Right,
                Title = _servo.IsLinearMotorType() ? _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis_Linear") : _localizationManager.GetString("Run_ProgrammingJOG_PositionAxis"),
                AxislineColor = this._positionColor,
                ExtraGridlineColor = this._positionColor,
                MajorGridlineColor = this._positionColor.ChangeIntensity(0.5),
                MinorGridlineColor = this._positionColor,
                MinorTicklineColor = this._positionColor,
                TextColor = this._positionColor,
                TicklineColor = this._positionColor,
                TitleColor = this._positionColor
            });
        }

        public ICommand ApplyCommand { get; }

        /// <summary>
        /// Writes the eight parameters in ascending number order, each awaited before the next,
        /// then recomputes and replots. A download that throws stops the sequence before
        /// CalculateAsync, so the curves are not redrawn.
        /// </summary>
        private async void Apply()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.Download(Pn164.PrimaryNo, (int)Pn164.Value.Value);
                await _servo.Download(Pn165.PrimaryNo, (int)Pn165.Value.Value);
                await _servo.Download(Pn166.PrimaryNo, (int)Pn166.Value.Value);
                await _servo.Download(Pn167.PrimaryNo, (int)Pn167.Value.Value);
                await _servo.Download(Pn168.PrimaryNo, (int)Pn168.Value.Value);
                await _servo.Download(Pn169.PrimaryNo, (int)Pn169.Value.Value);
                await _servo.Download(Pn170.PrimaryNo, (int)Pn170.Value.Value);
                await _servo.Download(Pn171.PrimaryNo, (int)Pn171.Value.Value);
            }
            else
            {
                // Same eight writes, addressed to CurAxis.AxisInfo.
                await _servo.MultiAxisProvider.Download(Pn164.PrimaryNo,
                    (int)Pn164.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn165.PrimaryNo,
                    (int)Pn165.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn166.PrimaryNo,
                    (int)Pn166.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn167.PrimaryNo,
                    (int)Pn167.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn168.PrimaryNo,
                    (int)Pn168.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn169.PrimaryNo,
                    (int)Pn169.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn170.PrimaryNo,
                    (int)Pn170.Value.Value, CurAxis.AxisInfo);
                await _servo.MultiAxisProvider.Download(Pn171.PrimaryNo,
                    (int)Pn171.Value.Value, CurAxis.AxisInfo);
            }

            // Results are read from the drive rather than computed here, so the curves change only
            // after the drive holds the new values.
            await CalculateAsync();
        }

        /// <summary>
        /// Called last by Apply and by the upload path of OnNavigatedTo, after the parameters are
        /// on the drive or freshly read; it ends by redrawing both curves.
        /// </summary>
        private async Task CalculateAsync()
        {
            if (!_servo.SupportMultiAxies)
            {
                // ServoCommand.PJOGCalculate is written first. The results at 4194..4199 are read only
                // once MOTION_STATUS meets the condition below.
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGCalculate);

                // Shifting by 6 keeps bit 6 and everything above it, so the wait ends only when
                // bit 6 is set and all higher bits are clear: 0x40 and 0x7F give 1 and pass, 0xC0
                // gives 3 and keeps waiting. The loop has no attempt limit.
                while ((await _servo.ReadNoErrorAsync(AddressConstant.MOTION_STATUS) >> 6) != 1)
                {
                    await Task.Delay(10);
                }

                PJOG0Acc = await _servo.ReadAsync(4194);
                PJOG0Const = await _servo.ReadAsync(4195);
                PJOG0Top = await _servo.ReadAsync(4196);
                PJOG1Acc = await _servo.ReadAsync(4197);
                PJOG1Const = await _servo.ReadAsync(4198);
                PJOG1Top = await _servo.ReadAsync(4199);
            }
            else
            {
                // Same sequence for the selected axis: command, poll every 10 ms on the same
                // condition, then the six reads from 4194 to 4199.
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGCalculate, CurAxis);

                while ((await _servo.MultiAxisProvider.ReadNoErrorAsync(AddressConstant.MOTION_STATUS,
                    CurAxis.AxisInfo) >> 6) != 1)
                {
                    await Task.Delay(10);
                }

                PJOG0Acc = await _servo.MultiAxisProvider.ReadAsync(4194,
                    CurAxis.AxisInfo);
                PJOG0Const = await _servo.MultiAxisProvider.ReadAsync(4195,
                    CurAxis.AxisInfo);
                PJOG0Top = await _servo.MultiAxisProvider.ReadAsync(4196,
                    CurAxis.AxisInfo);
                PJOG1Acc = await _servo.MultiAxisProvider.ReadAsync(4197,
                    CurAxis.AxisInfo);
                PJOG1Const = await _servo.MultiAxisProvider.ReadAsync(4198,
                    CurAxis.AxisInfo);
                PJOG1Top = await _servo.MultiAxisProvider.ReadAsync(4199,
                    CurAxis.AxisInfo);
            }

            // Plot runs after all six values are set, so both curves use one calculation.
            Plot();
        }

        /// <summary>
        /// The peak's sign comes from the parameter, not from the read result: a negative Pn164
        /// negates PJOG0Top and a negative Pn168 negates PJOG1Top. With Pn164 = -500 and PJOG0Top =
        /// 1200 the forward peak is drawn at -1200.
        /// </summary>
        private void Plot()
        {
            if (this.Pn164.Value < 0)
            {
                Plot(this.ForwardPlotModel, this.PJOG0Acc, this.PJOG0Const, -this.PJOG0Top);
            }
            else
            {
                Plot(this.ForwardPlotModel, this.PJOG0Acc, this.PJOG0Const, this.PJOG0Top);
            }

            if (this.Pn168.Value < 0)
            {
                Plot(this.BackwardPlotModel, this.PJOG1Acc, this.PJOG1Const, -this.PJOG1Top);
            }
            else
            {
                Plot(this.BackwardPlotModel, this.PJOG1Acc, this.PJOG1Const, this.PJOG1Top);
            }
        }

        /// <summary>
        /// Draws a trapezoidal speed profile as three segments (ramp up over t1, flat for t2, ramp
        /// down over t1) plus its running integral on the position axis, then fits the time axis to
        /// the span 2*t1 + t2.
        /// </summary>
        private void Plot(PlotModel plotModel, int t1, int t2, int n)
        {
            plotModel.Series.Clear();
            int start = 0;
            // Total duration; t1 = 100 and t2 = 200 give 400.
            double end = 2 * t1 + t2;
            // A zero span, e.g. t1 = t2 = 0, leaves the model empty and skips the axis changes, so
            // the time axis keeps the range from the previous draw.
            if (end == 0)
            {
                plotModel.Series.Clear();
                plotModel.InvalidatePlot(true);
                return;
            }

            LineSeries line1 = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = this._speedColor
            };
            // Ramp from rest at time 0 to n at t1.
            line1.Points.Add(new DataPoint(0, 0));
            line1.Points.Add(new DataPoint(t1, n));
            plotModel.Series.Add(line1);

            LineSeries line2 = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = this._speedColor
            };
            line2.Points.Add(new DataPoint(t1, n));
            line2.Points.Add(new DataPoint(t1 + t2, n));
            plotModel.Series.Add(line2);

            LineSeries line3 = new LineSeries
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = SPEED_AXIS,
                Color = this._speedColor
            };
            line3.Points.Add(new DataPoint(t1 + t2, n));
            // Deceleration mirrors the ramp and reaches rest at 2*t1 + t2, the same value as end.
            line3.Points.Add(new DataPoint(2 * t1 + t2, 0));
            plotModel.Series.Add(line3);

            // Position is the area under the speed trapezoid: a parabola during each ramp and a
            // straight line during the flat part, so the pieces join without jumps. With t1 = 100,
            // t2 = 200, n = 3000: Area1 = 150000 and Area2 = 600000; x = 50 gives 37500, x = 300
            // gives 750000 and x = 400 gives 900000.
            FunctionSeries function = new FunctionSeries(x =>
            {
                double v;
                // t1 * n / 2 is evaluated in int arithmetic before becoming double, so an odd
                // product loses its half: t1 = 3, n = 5 gives 7, not 7.5.
                double Area1 = t1 * n / 2;
                double Area2 = t2 * n;
                if (x <= t1)
                {
                    v = ((x / t1) * (x / t1)) * Area1;
                }
                else if (x <= t1 + t2)
                {
                    // With t2 = 0 this branch is never taken, since no x is above t1 and at most
                    // t1 at once, so the division by t2 does not occur.
                    v = Area1 + ((x - t1) / t2) * Area2;
                }
                else
                {
                    // t1 + t2 + t1 - x is the time left before rest; subtracting its squared share
                    // of t1 times Area1 from the full area mirrors the first ramp, so the curve
                    // flattens as speed returns to 0.
                    v = Area1 + Area2 + Area1 - ((t1 + t2 + t1 - x) / t1) * ((t1 + t2 + t1 - x) / t1) * Area1;
                }
                // The area is divided by 60000 before plotting, turning 37500, 750000 and 900000
                // above into 0.625, 12.5 and 15. The arguments after the lambda sample from start
                // to end in steps of (end - start) / 100, e.g. 4 when end is 400.
                return v / 60000;
            }, start, end, 1.0 * (end - start) / 100)
            {
                XAxisKey = TIME_AXIS,
                YAxisKey = POSITION_AXIS,
                Color = this._positionColor
            };
            plotModel.Series.Add(function);

            // Pads the time range by 5% on each side: a span of 400 gives -20 to 420.
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Minimum = -(t1 + t1 + t2) * 0.05;
            plotModel.Axes.First(a => a.Key == TIME_AXIS).Maximum = (t1 + t1 + t2) * 1.05;
            // The step is a multiple of 10 giving about five steps over the padded span: 420 / 50
            // = 8.4, floored to 8, times 10 is 80.
            double spacing = Math.Floor((t1 + t1 + t2) * 1.05 / 50) * 10;
            // Padded spans under 50 floor to 0, e.g. 42 / 50 = 0.84, so a step of 10 is used
            // instead of zero.
            if (spacing == 0)
            {
                spacing = 10;
            }

            plotModel.Axes.First(a => a.Key == TIME_AXIS).MajorStep = spacing;
            // A negative peak draws the speed below zero and puts the time axis at the top; a zero
            // or positive peak puts it at the bottom, overriding the position set in InitPlot.
            if (n < 0)
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Top;
            }
            else
            {
                plotModel.Axes.First(a => a.Key == TIME_AXIS).Position = AxisPosition.Bottom;
            }

            // Passing true makes OxyPlot re-read series data, needed because the series were
            // replaced, not just restyled.
            plotModel.InvalidatePlot(true);
        }

        public DelegateCommand<bool?> OnOffCommand { get; }

        /// <summary>
        /// The command parameter must hold a value; casting a null bool? throws before anything is
        /// written.
        /// </summary>
        private async void ToggleOnOff(bool? param)
        {
            if ((bool)param)
            {
                // Turn-on order: refuse with a notice and reset the toggle if the servo cannot be
                // turned on, send the armed ServoOFF, then CONNECT, then ServoON, each awaited.
                if (!_servo.SupportMultiAxies)
                {
                    if (!_servo.CanServoOn)
                    {
                        _interactionRequest.Raise(
                                 new Notification { Title = _localizationManager.GetString(TitleKey), Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name) });

                        ServoOnOff = false;
                        return;
                    }

                    // The flag is cleared right after the ServoOFF write and before the 20 ms
                    // pause, so later ServoON requests skip this step until OnConnect arms it
                    // again.
                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }

                    // CONNECT is written before every ServoON, not only the first.
                    await MakeConnection();

                    await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON);
                }
                else
                {
                    // Here the check is CurAxis.CanServoOn; the notice still names the servo.
                    if (!CurAxis.CanServoOn)
                    {
                        _interactionRequest.Raise(
                                 new Notification { Title = _localizationManager.GetString(TitleKey), Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name) });

                        ServoOnOff = false;
                        return;
                    }

                    if (_isOnConnected && _canSOffBeforeSOn)
                    {
                        await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis.AxisInfo);
                        _canSOffBeforeSOn = false;
                        await Task.Delay(20);
                    }

                    await MakeConnection();

                    await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoON, CurAxis.AxisInfo);
                }
            }
            else
            {
                // ServoOffAsync is async void and not awaited, so ServoRunStop is cleared at once
                // while the ServoOFF write may still be pending; ServoOnOff goes false when that
                // write finishes.
                ServoOffAsync();
                ServoRunStop = false;
            }
        }
        /// <summary>
        /// Called before each ServoON and before the parameter uploads in OnNavigatedTo.
        /// </summary>
        private async Task MakeConnection()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.CONNECT);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.CONNECT, CurAxis.AxisInfo);
            }
        }

        /// <summary>
        /// Called without an argument from ToggleOnOff, and through the disconnecting composite
        /// command with an argument; a non-null argument that does not equal _servo leaves
        /// everything untouched.
        /// </summary>
        private async void ServoOffAsync(object obj = null)
        {
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis.AxisInfo);
            }
            // The toggle goes off only after the write completes; if the write throws, ServoOnOff
            // keeps its value.
            ServoOnOff = false;
        }


        public DelegateCommand<bool?> RunStopCommand { get; }

        /// <summary>
        /// true writes PJOGContinuous; false writes ServoOFF and also turns the on/off toggle off.
        /// param must hold a value, since .Value on a null bool? throws.
        /// </summary>
        private async void ToggleRunStop(bool? param)
        {
            if (!_servo.SupportMultiAxies)
            {
                if (param.Value)
                {
                    await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGContinuous);
                }
                else
                {
                    await _servo.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF);
                    ServoOnOff = false;
                }
            }
            else
            {
                if (param.Value)
                    await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.PJOGContinuous, CurAxis.AxisInfo);
                else
                {
                    await _servo.MultiAxisProvider.WriteAsync(AddressConstant.MOTION_COMMAND, ServoCommand.ServoOFF, CurAxis.AxisInfo);
                    ServoOnOff = false;
                }
            }
        }

        /// <summary>
        /// Uses the OldServoCommand form of ReadAsync with only Address set.
        /// </summary>
        private async Task<int> GetPJOGAsync()
        {
            if (!_servo.SupportMultiAxies)
            {
                // Returns MOTION_STATUS shifted right by 5, keeping every bit from 5 upward.
                return await _servo.ReadAsync(new OldServoCommand
                {
                    Address = AddressConstant.MOTION_STATUS
                }) >> 5;
            }
            else
            {
                return await _servo.MultiAxisProvider.ReadAsync(new OldServoCommand
                {
                    Address = AddressConstant.MOTION_STATUS
                }, CurAxis) >> 5;
            }
        }

        private async Task<bool> GetIsServoOnAsync()
        {
            if (!_servo.SupportMultiAxies)
            {
                // The shift keeps bit 7 and all above it, so the result is true only when bit 7 is
                // set and every higher bit is clear: 0x80 gives true, 0x180 gives 3 and so false;
                // lower bits are ignored.
                return await _servo.ReadAsync(AddressConstant.DRIVER_STATUS) >> 7 == 1;
            }
            else
            {
                return await _servo.MultiAxisProvider.ReadAsync(AddressConstant.DRIVER_STATUS,
                    CurAxis) >> 7 == 1;
            }
        }

        /// <summary>
        /// Runs on each navigation but loads once, guarded by _loaded. Being async void, it returns
        /// to the navigation caller at the first await while reads and uploads continue.
        /// </summary>
        public async override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any exception in the body, such as First finding no parameter with a given number or
            // a failed read, is caught and dropped, leaving whatever was already set.
            try
            {
                // Panel operation closes the document after a notice and unsubscribing, before
                // anything is read.
                if (_servo.Status == ServoStatus.PANELOP)
                {
                    _interactionRequest.Raise(
                              new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("CannotUseTheFunctionAsPanelOp") });

                    UnSubscribeEvent();
                    CloseRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }
                if (!_loaded && _servo != null)
                {
                    // A disconnected servo leaves the parameters null and _loaded false, so a
                    // later navigation can load them.
                    if (_servo.Status != ServoStatus.DISCONNECT)
                    {
                        if (!_servo.SupportMultiAxies)
                        {
                            this.Pn164 = this._servo.Parameters.First(p => p.PrimaryNo == 164);
                            this.Pn165 = this._servo.Parameters.First(p => p.PrimaryNo == 165);
                            this.Pn166 = this._servo.Parameters.First(p => p.PrimaryNo == 166);
                            this.Pn167 = this._servo.Parameters.First(p => p.PrimaryNo == 167);
                            this.Pn168 = this._servo.Parameters.First(p => p.PrimaryNo == 168);
                            this.Pn169 = this._servo.Parameters.First(p => p.PrimaryNo == 169);
                            this.Pn170 = this._servo.Parameters.First(p => p.PrimaryNo == 170);
                            this.Pn171 = this._servo.Parameters.First(p => p.PrimaryNo == 171);
                            // _loaded is set before any device read, so a failure later in this
                            // block is not retried on the next navigation.
                            this._loaded = true;

                            // Bits 11..14 of DRIVER_STATUS choose the path. Any value other than 3 uploads
                            // the parameters and computes. A value of 3 keeps what is on the
                            // device and only checks bit 4 of MOTION_STATUS.
                            if (((await _servo.ReadAsync(AddressConstant.DRIVER_STATUS) >> 11) & 0xF) != 3)
                            {
                                // Reached when the field is not 3: DRIVER_STATUS 0x0800 gives
                                // (0x0800 >> 11) & 0xF = 1 and comes here, while 0x1800 gives 3
                                // and takes the else branch.
                                await MakeConnection();
                                // Pn164 and Pn168 are cast to short, and these are the two whose
                                // sign Plot reads; in the default unchecked context an integer
                                // result of 65535 becomes -1.
                                Pn164.Value = (short)(await _servo.Upload(Pn164));
                                Pn165.Value = await _servo.Upload(Pn165);
                                Pn166.Value = await _servo.Upload(Pn166);
                                Pn167.Value = await _servo.Upload(Pn167);
                                Pn168.Value = (short)(await _servo.Upload(Pn168));
                                Pn169.Value = await _servo.Upload(Pn169);
                                Pn170.Value = await _servo.Upload(Pn170);
                                Pn171.Value = await _servo.Upload(Pn171);
                                await CalculateAsync();
                            }
                            else
                            {
                                // If bit 4 of MOTION_STATUS is clear, Notice2 is shown and the document
                                // closes. If it is set, the on/off toggle is shown as on.
                                if (((await _servo.ReadAsync(AddressConstant.MOTION_STATUS) >> 4) % 2) == 0)
                                {
                                    // Notice2, unsubscribe and close happen in that order; the
                                    // parameters stay assigned and _loaded stays true.
                                    _interactionRequest.Raise(
                                            new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("Run_ProgrammingJOG_Notice2") });
                                    UnSubscribeEvent();
                                    CloseRequested?.Invoke(this, EventArgs.Empty);
                                }
                                else
                                {
                                    ServoOnOff = true;
                                }
                            }
                        }
                        else
                        {
                            // Only the motor whose AxisInfo matches CurAxis is loaded; if none
                            // matches, nothing is assigned and _loaded stays false.
                            foreach (var axis in _servo.Motors)
                            {
                                if (axis.AxisInfo == CurAxis.AxisInfo)
                                {
                                    // Filtering by AxisNo first means each number is looked up
                                    // within this axis's own parameters.
                                    List<Parameter> P = base.Servo.Parameters.Where(s =>
                                        s.AxisNo == (int)axis.AxisNumber).ToList<Parameter>();
                                    this.Pn164 = P.First(p => p.PrimaryNo == 164);
                                    this.Pn165 = P.First(p => p.PrimaryNo == 165);
                                    this.Pn166 = P.First(p => p.PrimaryNo == 166);
                                    this.Pn167 = P.First(p => p.PrimaryNo == 167);
                                    this.Pn168 = P.First(p => p.PrimaryNo == 168);
                                    this.Pn169 = P.First(p => p.PrimaryNo == 169);
                                    this.Pn170 = P.First(p => p.PrimaryNo == 170);
                                    this.Pn171 = P.First(p => p.PrimaryNo == 171);
                                    this._loaded = true;

                                    // Same DRIVER_STATUS field and value 3 as the single-axis
                                    // path, read from the selected axis.
                                    if (((await _servo.MultiAxisProvider.ReadAsync(AddressConstant.DRIVER_STATUS, CurAxis.AxisInfo) >> 11) & 0xF) != 3)
                                    {
                                        await MakeConnection();
                                        Pn164.Value = (short)(await _servo.MultiAxisProvider.Upload(Pn164, CurAxis.AxisInfo));
                                        Pn165.Value = await _servo.MultiAxisProvider.Upload(Pn165, CurAxis.AxisInfo);
                                        Pn166.Value = await _servo.MultiAxisProvider.Upload(Pn166, CurAxis.AxisInfo);
                                        Pn167.Value = await _servo.MultiAxisProvider.Upload(Pn167, CurAxis.AxisInfo);
                                        Pn168.Value = (short)(await _servo.MultiAxisProvider.Upload(Pn168, CurAxis.AxisInfo));
                                        Pn169.Value = await _servo.MultiAxisProvider.Upload(Pn169, CurAxis.AxisInfo);
                                        Pn170.Value = await _servo.MultiAxisProvider.Upload(Pn170, CurAxis.AxisInfo);
                                        Pn171.Value = await _servo.MultiAxisProvider.Upload(Pn171, CurAxis.AxisInfo);
                                        await CalculateAsync();
                                    }
                                    else
                                    {
                                        // Same bit 4 test as the single-axis path: MOTION_STATUS
                                        // 0x10 gives 1, odd, and turns the toggle on; 0x20 gives
                                        // 2, even, and closes with Notice2.
                                        if (((await _servo.MultiAxisProvider.ReadAsync(AddressConstant.MOTION_STATUS, CurAxis.AxisInfo) >> 4) % 2) == 0)
                                        {
                                            _interactionRequest.Raise(
                                                    new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("Run_ProgrammingJOG_Notice2") });
                                            UnSubscribeEvent();
                                            this.CloseRequested?.Invoke(this, EventArgs.Empty);
                                        }
                                        else
                                        {
                                            this.ServoOnOff = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Always returns true, so closing is never blocked; handlers are removed first either way.
        /// A disconnected servo gets no writes, otherwise Exit starts its two writes without being
        /// awaited.
        /// </summary>
        public bool OnClosing(IRegion region)
        {
            this.UnSubscribeEvent();
            if (_servo.Status == ServoStatus.DISCONNECT)
            {
                return true;
            }
            Exit();
            return true;
        }

        private void UnSubscribeEvent()
        {
            // Undoes the constructor's two registrations and also removes the OnLocalized handler,
            // so after this a language change no longer rebuilds the plots.
            this._containerProvider.Resolve<OnDisconnectingCompositeCommand>().UnregisterCommand(ServoOffCommand);
            this._eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            this._eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(this.OnLocalized);
        }

        /// <summary>
        /// Writes the value ServoOffAsync writes first, then ServoCommand.PJOGDisconnect, in that order.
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
        /// Only turning on is checked: when ServoOnOff is already true this returns true at once.
        /// When it is false and the servo refuses, a notice is shown and false is returned.
        /// </summary>
        public bool CanToggleServoONStatus()
        {
            if (!_servo.SupportMultiAxies)
            {
                if (!ServoOnOff && !_servo.CanServoOn)
                {
                    _interactionRequest.Raise(
                              new Notification { Title = _localizationManager.GetString(TitleKey), Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name) });
                    return false;
                }
            }
            else
            {
                // For multi-axis devices the check goes through MultiAxisProvider.CanAxisServoOn
                // for the current axis.
                if (!ServoOnOff && !_servo.MultiAxisProvider.CanAxisServoOn(CurAxis.AxisInfo))
                {
                    _interactionRequest.Raise(
                              new Notification { Title = _localizationManager.GetString(TitleKey), Content = string.Format(_localizationManager.GetString("CannotServoOn"), _servo.Name) });
                    return false;
                }
            }

            return true;
        }
    }
}
