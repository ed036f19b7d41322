/*
 * Holds the state behind an offline manual tuning screen: a set of test settings and nine servo
 * parameters edited in a property grid, plus an OxyPlot chart with an X axis, a left and a right Y
 * axis, and two line series on each Y axis. Reset builds that chart and has to run before any
 * member that looks up axes or series, because those lookups read PlotModel and throw when an axis
 * or series is absent. InitializeParameters picks the parameter objects from Servo.Parameters,
 * after which ReadParametersAsync and WriteParametersAsync move the settings between this model
 * and the servo through IServo, one awaited register access at a time. Start clears the chart and
 * Stop copies the captured points into backup lists; the sample-type setters restore these when
 * the chosen type equals the one recorded at capture. A background loop started by Reset copies
 * the axes' actual ranges into the range properties every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Enumerations;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Infrastructure.ToolKit;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Tune.Enumerations;
using IXDELIA.Controls.UserControls;
using NLog;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Utility.Interfaces;
using RangeAttribute = IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors.RangeAttribute;

namespace IXDELIA.PriraDex.Tune.DataModels
{
    /// <summary>
    /// The category names set the order of the grid groups: the command wave group first, then test
    /// and servo parameters, then the three axis groups. They match the Prompt values in the
    /// Display attributes below, which place each property in its group.
    /// </summary>
    [CategoryOrder("TestCommandWave", 0)]
    [CategoryOrder("TestParameters", 1)]
    [CategoryOrder("ServoParameters", 2)]
    [CategoryOrder("XAxis", 3)]
    [CategoryOrder("LeftAxis", 4)]
    [CategoryOrder("RightAxis", 5)]
    public class OfflineManualTuningModel : INotifyPropertyChanged, IRulerYAxisKeyProvider
    {
        #region Logger

        /// <summary>
        /// NLog logger shared by all instances; the read and write methods log IO failures through
        /// it before rethrowing, and WriteSampleTypesAsync logs an unsupported left type.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Keys that tie the axes and series together. The lookup properties LeftYAxis, RightYAxis,
        /// XAxis and the four line-series properties find their targets by these strings, so Reset
        /// must build the chart with the same keys.
        /// </summary>
        private const string LeftYAxisKey = "LeftYAxis";
        private const string RightYAxisKey = "RightYAxis";
        private const string XAxisKey = "XAxis";

        /// <summary>
        /// Token source of the range-monitoring loop. StartMonitorXyRange cancels, disposes and
        /// replaces it on each call, so after each Reset only the newest loop keeps running past
        /// its next delay.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private int _acceleratedSpeed;
        private string _busyHeader;
        /// <summary>
        /// Copies of the points of the four line series, taken by BackupChannelPoints when a run
        /// stops. The sample-type setters copy a list back into its series only when that series'
        /// Tag, set at the same time, equals the newly chosen type.
        /// </summary>
        private List<DataPoint> _backupLeftFirstLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupLeftSecondLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupRightFirstLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupRightSecondLinePoints = new List<DataPoint>();
        private int _frequency;
        private bool _isBusy;
        private bool _isOneWay;
        private bool _isServoOn;
        private Color _leftLineColor;
        private double _leftMaximumY;
        private double _leftMinimumY;
        private SampleType _leftSampleType;
        private double _maximumX;
        private double _minimumX;
        private PlotModel _plotModel;
        private Parameter _pn101;
        private Parameter _pn102;
        private Parameter _pn103;
        private Parameter _pn104;
        private Parameter _pn105;
        private Parameter _pn106;
        private Parameter _pn111;
        private Parameter _pn112;
        private Parameter _pn113;
        private Parameter _pn114;
        private Parameter _pn127;
        private double _progressValue;
        private int _repeatTimes;
        private Color _rightLineColor;
        private double _rightMaximumY;
        private double _rightMinimumY;
        private SampleType _rightSampleType;
        private Axis _selectedRulerYAxis;
        private bool _showTooltip;
        private bool _showDataPoints;
        private bool _userRuler;
        private bool _useCursor;
        private int _speed;
        private int _stepwiseTime;
        private int _stopTime;
        private TestCommandWave _testCommandWaveType;
        private int _travelDistance;
        private bool _isParametersReady;
        private readonly ILocalizationManager _localizationManager;
        /// <summary>
        /// Set at the end of Reset. OnLocalized checks it so that the call from the constructor
        /// does not touch PlotModel, which is still null at that point.
        /// </summary>
        private bool _initialized;

        #endregion

        #region The Implementation of INotifyChanged

        /// <summary>
        /// Raised by the setters with the caller's name, and by RefreshXyRangeProperties with
        /// explicit names; the setters raise it even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by UpdatePropertyGridProperties after attributes on this type have been changed
        /// at run time, so a listening grid can rebuild its rows with the new visibility, ranges
        /// and item sources.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the servo.
        /// </summary>
        /// <value>The servo.</value>
        [Browsable(false)]
        public IServo Servo { get; set; }

        /// <summary>
        ///     Whether all parameters are ready
        /// </summary>
        [Browsable(false)]
        public bool IsParametersReady
        {
            get => _isParametersReady;
            set
            {
                _isParametersReady = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The Range and DefaultValue attributes serve the grid editor only; the setter stores
        /// whatever it is given without clamping. TestCommandWaveType shows this property only for
        /// the SpeedTrapezoid wave.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "AcceleratedSpeed")]
        [PropertyOrder(6)]
        [Range(1, 65535)]
        [DefaultValue(1000)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int AcceleratedSpeed
        {
            get => _acceleratedSpeed;
            set
            {
                _acceleratedSpeed = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public string BusyHeader
        {
            get => _busyHeader;
            set
            {
                _busyHeader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown in the grid only for the PositionSine wave; TestCommandWaveType hides it for every
        /// other wave type it handles.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "OfflineManualTuning_Frequency")]
        [PropertyOrder(4)]
        [Range(1, 50)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int Frequency
        {
            get => _frequency;
            set
            {
                _frequency = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when at least one line series holds a point. Series of other types fall out through
        /// the as-cast, and an empty Series list gives false; a null PlotModel throws.
        /// </summary>
        [Browsable(false)] public bool HasDataPoint => PlotModel.Series.Any(a => (a as LineSeries)?.Points.Any() == true);

        /// <summary>
        /// Set by Start and cleared by Stop; no member here checks it before changing the chart.
        /// </summary>
        [Browsable(false)]
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written to the servo as 1 or 0 by WriteTestParametersAsync, and read back as true only
        /// when the stored register value equals 1.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "IsOneWay")]
        [PropertyOrder(7)]
        public bool IsOneWay
        {
            get => _isOneWay;
            set
            {
                _isOneWay = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool IsServoOn
        {
            get => _isServoOn;
            set
            {
                _isServoOn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// First series bound to the left Y axis. Reset adds the solid left series before the
        /// dotted one, so this returns the solid line; it throws KeyNotFoundException when no left
        /// series exists.
        /// </summary>
        [Browsable(false)]
        public LineSeries LeftFirstLineSeries =>
            PlotModel.Series.FirstOrDefault(a => (a as LineSeries)?.YAxisKey == LeftYAxisKey) as LineSeries ??
            throw new KeyNotFoundException("Cannot find first left line series.");

        /// <summary>
        /// The grid edits this colour; the setter converts it to an OxyColor through its text form
        /// and uses it for the left axis and both left series.
        /// </summary>
        [Display(Prompt = "LeftAxis", ShortName = "LineColor")]
        [PropertyOrder(1)]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public Color LeftLineColor
        {
            get => _leftLineColor;
            set
            {
                _leftLineColor = value;
                // Color.ToString gives the #AARRGGBB form, which OxyColor.Parse reads, so the
                // alpha channel is carried over too.
                var lineColor = OxyColor.Parse(_leftLineColor.ToString());
                LeftYAxis.TitleColor = LeftYAxis.TextColor = LeftYAxis.TicklineColor = LeftYAxis.AxislineColor = lineColor;
                // The axis colours above are assigned outside UpdatePlotProperty; the redraw that
                // follows the series recolouring repaints the axis as well.
                UpdatePlotProperty(() =>
                {
                    LeftFirstLineSeries.Color = OxyColor.Parse(value.ToString());
                    LeftSecondLineSeries.Color = OxyColor.Parse(value.ToString());
                });

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two-way bound with the left axis: the setter pushes the range into the axis, while
        /// RefreshXyRangeProperties writes the field directly when the user zooms or pans.
        /// </summary>
        [Display(Prompt = "LeftAxis", ShortName = "MaximumY")]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMaximumY
        {
            get => _leftMaximumY;
            set
            {
                _leftMaximumY = value;
                CheckAxisValueRange(ref _leftMaximumY);

                // Keeps the left range at least 1 wide: when the new maximum is not at least 1
                // above the minimum, the minimum is moved to maximum - 1 through its own setter.
                // For example, with minimum 5 and a new maximum of 5.4, the minimum becomes 4.4.
                if (_leftMaximumY <= LeftMinimumY || _leftMaximumY - LeftMinimumY < 1)
                {
                    LeftMinimumY = _leftMaximumY - 1;
                }

                // Rounding comes after the width check. With minimum 9.5 and a new maximum of
                // 10.004, the minimum is set to 9.004 and rounded by its setter to 9, then the
                // maximum is rounded to 10.
                _leftMaximumY = Math.Round(_leftMaximumY, 2);
                // Both bounds are written again and Axis.Reset drops the user's zoom or pan, so
                // the axis shows exactly the stored range after the redraw.
                UpdatePlotProperty(() =>
                {
                    LeftYAxis.Maximum = _leftMaximumY;
                    LeftYAxis.Minimum = LeftMinimumY;
                    LeftYAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        [Display(Prompt = "LeftAxis", ShortName = "MinimumY")]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMinimumY
        {
            get => _leftMinimumY;
            set
            {
                _leftMinimumY = value;
                CheckAxisValueRange(ref _leftMinimumY);

                // Unlike the maximum setter, this one never moves the other bound: a minimum
                // above, equal to or within 1 of the maximum is pulled down to maximum - 1. With
                // maximum 10, a requested minimum of 12 or of 9.5 is stored as 9.
                if (_leftMinimumY >= LeftMaximumY || LeftMaximumY - _leftMinimumY < 1)
                {
                    _leftMinimumY = LeftMaximumY - 1;
                }

                _leftMinimumY = Math.Round(_leftMinimumY, 2);
                UpdatePlotProperty(() =>
                {
                    LeftYAxis.Minimum = _leftMinimumY;
                    LeftYAxis.Maximum = LeftMaximumY;
                    LeftYAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The drop-down offers neither Offset nor None here, and the switch below throws for them,
        /// so the left side only takes Velocity or Position.
        /// </summary>
        [Display(Prompt = "LeftAxis", ShortName = "SampleType")]
        [PropertyOrder(0)]
        [ItemsSource(typeof(ItemsSources.SampleTypeItemsSourceWithoutOffsetAndNone))]
        public SampleType LeftSampleType
        {
            get => _leftSampleType;
            set
            {
                _leftSampleType = value;
                // Both left lines are emptied and refilled from the backups only when the Tag set
                // at the last Stop equals the new type, so switching away and back redraws the
                // captured data, while a different type shows empty lines.
                LeftFirstLineSeries.Points.Clear();
                if (LeftFirstLineSeries?.Tag?.Equals(LeftSampleType) == true)
                    LeftFirstLineSeries.Points.AddRange(_backupLeftFirstLinePoints);

                LeftSecondLineSeries.Points.Clear();
                if (LeftSecondLineSeries?.Tag?.Equals(LeftSampleType) == true)
                    LeftSecondLineSeries.Points.AddRange(_backupLeftSecondLinePoints);

                switch (_leftSampleType)
                {
                    // Velocity on the left swaps the right drop-down to the list without Velocity
                    // and moves a right Velocity to Position; Position does the reverse. This
                    // keeps the two sides on different types.
                    case SampleType.Velocity:
                        SetPropertyWithItemsSourceType(nameof(RightSampleType),
                            typeof(ItemsSources.SampleTypeItemsSourceWithoutVelocity));
                        UpdatePropertyGridProperties();
                        if (RightSampleType == SampleType.Velocity)
                        {
                            // The right setter assigns Velocity back to LeftSampleType, which
                            // re-enters this setter once; that nested pass finds RightSampleType
                            // already equal to Position and does not assign it again, so the
                            // recursion ends.
                            RightSampleType = SampleType.Position;
                        }

                        break;
                    case SampleType.Position:
                        SetPropertyWithItemsSourceType(nameof(RightSampleType),
                            typeof(ItemsSources.SampleTypeItemsSourceWithoutPosition));
                        UpdatePropertyGridProperties();
                        if (RightSampleType == SampleType.Position)
                        {
                            RightSampleType = SampleType.Velocity;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Titles, units, tracker texts and the ruler axis list are rebuilt after every
                // type change, and the selected ruler axis is restored by index.
                SetAxisTitleAndUnit();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last series bound to the left Y axis, which Reset adds second with a dotted line. It
        /// throws KeyNotFoundException when no left series exists.
        /// </summary>
        [Browsable(false)]
        public LineSeries LeftSecondLineSeries =>
            PlotModel.Series.LastOrDefault(a => (a as LineSeries)?.YAxisKey == LeftYAxisKey) as LineSeries ??
            throw new KeyNotFoundException("Cannot find last left line series.");

        /// <summary>
        /// Looked up by key on each access, so after Reset replaces PlotModel it returns the new
        /// chart's left axis.
        /// </summary>
        [Browsable(false)]
        public Axis LeftYAxis =>
            PlotModel.Axes.FirstOrDefault(a => a.Key == LeftYAxisKey) ??
            throw new KeyNotFoundException("Cannot find left y axis.");

        /// <summary>
        /// Follows the same rule as LeftMaximumY on the X axis: a maximum not at least 1 above the
        /// minimum drags the minimum down to maximum - 1 before both are rounded to two decimals.
        /// </summary>
        [Display(Prompt = "XAxis", ShortName = "MaximumX")]
        [PropertyOrder(1)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumX
        {
            get => _maximumX;
            set
            {
                _maximumX = value;
                CheckAxisValueRange(ref _maximumX);

                if (_maximumX <= MinimumX || _maximumX - MinimumX < 1)
                {
                    MinimumX = _maximumX - 1;
                }

                _maximumX = Math.Round(_maximumX, 2);
                UpdatePlotProperty(() =>
                {
                    XAxis.Maximum = _maximumX;
                    XAxis.Minimum = MinimumX;
                    XAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        [Display(Prompt = "XAxis", ShortName = "MinimumX")]
        [PropertyOrder(0)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumX
        {
            get => _minimumX;
            set
            {
                _minimumX = value;
                CheckAxisValueRange(ref _minimumX);

                // The minimum never moves the maximum; with maximum 100, a requested minimum of
                // 150 becomes 99.
                if (_minimumX >= MaximumX || MaximumX - _minimumX < 1)
                {
                    _minimumX = MaximumX - 1;
                }

                _minimumX = Math.Round(_minimumX, 2);
                UpdatePlotProperty(() =>
                {
                    XAxis.Minimum = _minimumX;
                    XAxis.Maximum = MaximumX;
                    XAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced by Reset. Every axis and series lookup reads through this property, so a new
        /// model takes effect for them at once, and bindings are told through PropertyChanged.
        /// </summary>
        [Browsable(false)]
        public PlotModel PlotModel
        {
            get => _plotModel;
            set
            {
                _plotModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The Pn properties hold the Parameter objects taken from Servo.Parameters by
        /// InitializeParameters. ReadServoParametersAsync fills their Value, and
        /// WriteServoParametersAsync needs all nine Values set.
        /// </summary>
        [Display(Prompt = "ServoParameters", ShortName = "SpeedLoopGain")]
        [PropertyOrder(102)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn102
        {
            get => _pn102;
            set
            {
                _pn102 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "SpeedLoopIntegralTime")]
        [PropertyOrder(103)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn103
        {
            get => _pn103;
            set
            {
                _pn103 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "PositionLoopGain")]
        [PropertyOrder(104)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn104
        {
            get => _pn104;
            set
            {
                _pn104 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "TorqueReferenceFilterTime")]
        [PropertyOrder(105)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn105
        {
            get => _pn105;
            set
            {
                _pn105 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "LoadInertiaPercentage")]
        [PropertyOrder(106)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn106
        {
            get => _pn106;
            set
            {
                _pn106 = value;
                OnPropertyChanged();
            }
        }
        [Display(Prompt = "ServoParameters", ShortName = "SpeedFeedforward")]
        [PropertyOrder(112)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn112
        {
            get => _pn112;
            set
            {
                _pn112 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "SpeedFeedforwardFilterTime")]
        [PropertyOrder(113)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn113
        {
            get => _pn113;
            set
            {
                _pn113 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "TorqueFeedforward")]
        [PropertyOrder(114)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn114
        {
            get => _pn114;
            set
            {
                _pn114 = value;
                OnPropertyChanged();
            }
        }

        [Display(Prompt = "ServoParameters", ShortName = "LowSpeedFilter")]
        [PropertyOrder(127)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn127
        {
            get => _pn127;
            set
            {
                _pn127 = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The grid limits this to 1 through 10, yet Reset stores 0 and ReadTestParametersAsync
        /// stores the servo's value as read.
        /// </summary>
        [Browsable(true)]
        [Display(Prompt = "TestParameters", ShortName = "RepeatTimes")]
        [PropertyOrder(1)]
        [Range(1, 10)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int RepeatTimes
        {
            get => _repeatTimes;
            set
            {
                _repeatTimes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// First series bound to the right Y axis, the solid line from Reset; it throws
        /// KeyNotFoundException when no right series exists.
        /// </summary>
        [Browsable(false)]
        public LineSeries RightFirstLineSeries =>
            PlotModel.Series.FirstOrDefault(a => (a as LineSeries)?.YAxisKey == RightYAxisKey) as LineSeries ??
            throw new KeyNotFoundException("Cannot find first right line series.");

        /// <summary>
        /// Works as LeftLineColor does on the right side: the axis text, ticks and line take the
        /// colour, and both right series are recoloured and redrawn.
        /// </summary>
        [Display(Prompt = "RightAxis", ShortName = "LineColor")]
        [PropertyOrder(1)]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public Color RightLineColor
        {
            get => _rightLineColor;
            set
            {
                _rightLineColor = value;
                var lineColor = OxyColor.Parse(_rightLineColor.ToString());
                RightYAxis.TitleColor = RightYAxis.TextColor = RightYAxis.TicklineColor = RightYAxis.AxislineColor = lineColor;
                UpdatePlotProperty(() =>
                {
                    RightFirstLineSeries.Color = OxyColor.Parse(value.ToString());
                    RightSecondLineSeries.Color = OxyColor.Parse(value.ToString());
                });

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same width rule as LeftMaximumY, applied to the right axis.
        /// </summary>
        [Display(Prompt = "RightAxis", ShortName = "MaximumY")]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMaximumY
        {
            get => _rightMaximumY;
            set
            {
                _rightMaximumY = value;
                CheckAxisValueRange(ref _rightMaximumY);

                if (_rightMaximumY <= RightMinimumY || _rightMaximumY - RightMinimumY < 1)
                {
                    RightMinimumY = _rightMaximumY - 1;
                }

                _rightMaximumY = Math.Round(_rightMaximumY, 2);
                UpdatePlotProperty(() =>
                {
                    RightYAxis.Maximum = _rightMaximumY;
                    RightYAxis.Minimum = RightMinimumY;
                    RightYAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        [Display(Prompt = "RightAxis", ShortName = "MinimumY")]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMinimumY
        {
            get => _rightMinimumY;
            set
            {
                _rightMinimumY = value;
                CheckAxisValueRange(ref _rightMinimumY);

                // Same rule as LeftMinimumY: a minimum that is not at least 1 below the right
                // maximum becomes maximum - 1.
                if (_rightMinimumY >= RightMaximumY || RightMaximumY - _rightMinimumY < 1)
                {
                    _rightMinimumY = RightMaximumY - 1;
                }

                _rightMinimumY = Math.Round(_rightMinimumY, 2);
                UpdatePlotProperty(() =>
                {
                    RightYAxis.Minimum = _rightMinimumY;
                    RightYAxis.Maximum = RightMaximumY;
                    RightYAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The drop-down starts without Velocity, matching the left side's initial Velocity; the
        /// left setter swaps this item source as the left type changes.
        /// </summary>
        [Display(Prompt = "RightAxis", ShortName = "SampleType")]
        [PropertyOrder(0)]
        [ItemsSource(typeof(ItemsSources.SampleTypeItemsSourceWithoutVelocity))]
        public SampleType RightSampleType
        {
            get => _rightSampleType;
            set
            {
                _rightSampleType = value;
                // Same restore rule as on the left: both right lines are emptied and refilled from
                // the backups only when the tagged type matches.
                RightFirstLineSeries.Points.Clear();
                if (RightFirstLineSeries?.Tag?.Equals(RightSampleType) == true)
                    RightFirstLineSeries.Points.AddRange(_backupRightFirstLinePoints);

                RightSecondLineSeries.Points.Clear();
                if (RightSecondLineSeries?.Tag?.Equals(RightSampleType) == true)
                    RightSecondLineSeries.Points.AddRange(_backupRightSecondLinePoints);

                // Velocity or Position on the right forces the opposite type on the left. None and
                // Offset leave the left side alone, and any other value throws
                // ArgumentOutOfRangeException.
                switch (_rightSampleType)
                {
                    case SampleType.Velocity:
                        // This does not loop back here: _rightSampleType already holds the new
                        // value, so the left setter's check against RightSampleType fails and it
                        // leaves the right side alone.
                        LeftSampleType = SampleType.Position;
                        break;
                    case SampleType.Position:
                        LeftSampleType = SampleType.Velocity;
                        break;
                    case SampleType.None:
                    case SampleType.Offset:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                SetAxisTitleAndUnit();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last series bound to the right Y axis, the dotted one; SetAxisTitleAndUnit hides it for
        /// None and Offset.
        /// </summary>
        [Browsable(false)]
        public LineSeries RightSecondLineSeries =>
            PlotModel.Series.LastOrDefault(a => (a as LineSeries)?.YAxisKey == RightYAxisKey) as LineSeries ??
            throw new KeyNotFoundException("Cannot find last right line series.");

        [Browsable(false)]
        public Axis RightYAxis =>
            PlotModel.Axes.FirstOrDefault(a => a.Key == RightYAxisKey) ??
            throw new KeyNotFoundException("Cannot find right y axis.");

        /// <summary>
        /// Null when no ruler axis is selected, which SetAxisTitleAndUnit does only when the ruler
        /// list is empty.
        /// </summary>
        [Browsable(false)]
        public string RulerYAxisKey => SelectedRulerYAxis?.Key;

        /// <summary>
        /// The shown Y axes with the colour of their lines, left first, as the cursor readouts
        /// list them.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Tuple<string, Color>> EnabledYAxisKeys =>
            RulerYAxises.Select(a => Tuple.Create(a.Key, a.Key == LeftYAxisKey ? LeftLineColor : RightLineColor));

        [Browsable(false)]
        public bool UseCursor
        {
            get => _useCursor;
            set
            {
                _useCursor = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public Axis SelectedRulerYAxis
        {
            get => _selectedRulerYAxis;
            set
            {
                _selectedRulerYAxis = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool ShowTooltip
        {
            get => _showTooltip;
            set
            {
                _showTooltip = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool ShowDataPoints
        {
            get => _showDataPoints;
            set
            {
                _showDataPoints = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool UseRuler
        {
            get => _userRuler;
            set
            {
                _userRuler = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown only for PositionSlope and SpeedTrapezoid; the other wave types hide it.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "Speed")]
        [PropertyOrder(3)]
        [Range(0, 3000)]
        [DefaultValue(100)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int Speed
        {
            get => _speed;
            set
            {
                _speed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown only for the PositionStepwise wave.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "StepwiseTime")]
        [PropertyOrder(5)]
        [Range(1, 32767)]
        [DefaultValue(100)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int StepwiseTime
        {
            get => _stepwiseTime;
            set
            {
                _stepwiseTime = value;
                OnPropertyChanged();
            }
        }

        [Browsable(true)]
        [Display(Prompt = "TestParameters", ShortName = "StopTime")]
        [PropertyOrder(2)]
        [Range(0, 32767)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int StopTime
        {
            get => _stopTime;
            set
            {
                _stopTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each wave type shows only the fields it uses, by flipping the AutoGenerateField flag of
        /// their Display attributes, and sets the range and label of TravelDistance.
        /// </summary>
        [Display(Prompt = "TestCommandWave", ShortName = "TestCommandWave")]
        [ItemsSource(typeof(EnumItemsSource<TestCommandWave>))]
        public TestCommandWave TestCommandWaveType
        {
            get => _testCommandWaveType;
            set
            {
                _testCommandWaveType = value;
                switch (_testCommandWaveType)
                {
                    case TestCommandWave.PositionSlope:
                        // PositionSlope keeps Speed and hides Frequency, StepwiseTime and
                        // AcceleratedSpeed; TravelDistance gets the wide range and the
                        // TravelDistance1 label.
                        HideProperties(nameof(Frequency), nameof(StepwiseTime), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(Speed));
                        ChangeTravelDistanceRange("TravelDistance1", -9999999, 9999999);
                        break;
                    case TestCommandWave.PositionSine:
                        HideProperties(nameof(Speed), nameof(StepwiseTime), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(Frequency));
                        ChangeTravelDistanceRange("TravelDistance1", -9999999, 9999999);
                        break;
                    case TestCommandWave.PositionStepwise:
                        HideProperties(nameof(Speed), nameof(Frequency), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(StepwiseTime));
                        // PositionStepwise narrows TravelDistance to -327680..327670. A distance
                        // whose magnitude is above 327670 is replaced by 10000 with its sign, so
                        // 500000 becomes 10000 and -400000 becomes -10000; values inside are kept.
                        ChangeTravelDistanceRange("TravelDistance2", -327680, 327670);
                        TravelDistance = Math.Abs(TravelDistance) > 327670
                            ? 10000 * (TravelDistance > 0 ? 1 : -1)
                            : TravelDistance;
                        break;
                    case TestCommandWave.SpeedTrapezoid:
                        // SpeedTrapezoid is the only case that shows two fields, Speed and
                        // AcceleratedSpeed.
                        HideProperties(nameof(Frequency), nameof(StepwiseTime));
                        ShowProperties(nameof(Speed), nameof(AcceleratedSpeed));
                        ChangeTravelDistanceRange("TravelDistance1", -9999999, 9999999);
                        break;
                    // A value outside the four handled waves, for example an unknown number read
                    // from the servo, throws here before the grid is updated.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The grid is told to rebuild only after all attribute changes, so it picks up the
                // new visibility and range together.
                UpdatePropertyGridProperties();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The Range and ShortName here are starting values; ChangeTravelDistanceRange rewrites
        /// them for each wave type. The value travels to the servo as two 16-bit words.
        /// </summary>
        [Display(Prompt = "TestParameters", ShortName = "TravelDistance1")]
        [PropertyOrder(0)]
        [DefaultValue(10000)]
        [Range(-10000000, 10000000)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int TravelDistance
        {
            get => _travelDistance;
            set
            {
                _travelDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     The Dictionary for property title
        /// </summary>
        public Dictionary<string, string> TitleDictionary { get; set; } = new Dictionary<string, string>();

        /// <summary>
        ///     Gets the XAxis.
        /// </summary>
        [Browsable(false)]
        public Axis XAxis => PlotModel.Axes.FirstOrDefault(a => a.Key == XAxisKey) ??
                             throw new KeyNotFoundException("Cannot find x axis.");

        /// <summary>
        ///     Gets the rulerYAxes.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<Axis> RulerYAxises { get; } = new ObservableCollection<Axis>();

        #endregion

        #region Constructors

        /// <summary>
        /// OnLocalized runs here while _initialized is false, so it only localizes the attributes
        /// and leaves the still-null PlotModel alone. Reset must be called before any chart member
        /// is used.
        /// </summary>
        public OfflineManualTuningModel(ILocalizationManager localizationManager)
        {
            _localizationManager = localizationManager;
            OnLocalized();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh chart and restores the defaults. The order matters: PlotModel is assigned
        /// first because the sample-type and colour setters find axes and series through it, and
        /// the loop and the flag come last.
        /// </summary>
        public void Reset()
        {
            // Black background with light text and border; the legend sits outside the plot area
            // at the top left, laid out horizontally.
            var plotModel = new PlotModel
            {
                LegendPosition = LegendPosition.TopLeft,
                LegendPlacement = LegendPlacement.Outside,
                LegendItemAlignment = HorizontalAlignment.Left,
                LegendOrientation = LegendOrientation.Horizontal,
                DefaultFont = ConstantValues.DefaultFont,
                DefaultFontSize = ConstantValues.DefaultFontSize,
                Background = OxyColor.Parse("#000000"),
                PlotAreaBorderColor = OxyColor.Parse("#C5C5C5"),
                LegendTextColor = OxyColor.Parse("#FFFFFF"),
                LegendFontWeight = 800,
            };
            // MinimumRange and MaximumRange bound the zoom, so the visible time span stays between
            // 0.1 and 1,000,000. The title and unit come from the localization manager and
            // OnLocalized rewrites them.
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                Key = XAxisKey,
                Title = _localizationManager.GetString("Time"),
                Unit = _localizationManager.GetString("Millisecond"),
                MaximumRange = Math.Pow(10, 6),
                MinimumRange = Math.Pow(10, -1),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800,
                FontWeight = 800
            });
            // Both Y axes allow spans from 0.1 up to 1e20. No title or unit is set here, because
            // SetAxisTitleAndUnit fills them from the sample type.
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                Key = LeftYAxisKey,
                Angle = -90,
                MaximumRange = Math.Pow(10, 20),
                MinimumRange = Math.Pow(10, -1),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800,
                FontWeight = 800
            });
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Right,
                MajorGridlineStyle = LineStyle.Solid,
                Key = RightYAxisKey,
                Angle = -90,
                MaximumRange = Math.Pow(10, 20),
                MinimumRange = Math.Pow(10, -1),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800,
                FontWeight = 800
            });
            // Series order matters: per axis key the solid series comes first and the dotted one
            // last, which is how the First and Second series properties tell them apart.
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = LeftYAxisKey });
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = LeftYAxisKey, LineStyle = LineStyle.Dot });
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = RightYAxisKey });
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = RightYAxisKey, LineStyle = LineStyle.Dot });

            // Must come before the setters below, which look up axes and series in the new chart.
            PlotModel = plotModel;
            // The list still holds axes of the old chart; once it is empty, SetAxisTitleAndUnit
            // finds the old selected axis at index -1 and selects the first new axis.
            RulerYAxises.Clear();
            // Left goes first: Velocity narrows the right drop-down and moves a Velocity right
            // type to Position. The right assignment then sets the left side to Velocity again
            // through its setter.
            LeftSampleType = SampleType.Velocity;
            RightSampleType = SampleType.Position;
            // The first two entries of AvailableColors.ColorItems colour the left and right sides.
            LeftLineColor = AvailableColors.ColorItems[0];
            RightLineColor = AvailableColors.ColorItems[1];
            TestCommandWaveType = TestCommandWave.PositionSine;
            // The numbers are zeroed after the wave type, so their final values are 0 whatever the
            // wave setter did to TravelDistance.
            TravelDistance = 0;
            RepeatTimes = 0;
            StopTime = 0;
            Speed = 0;
            IsOneWay = false;
            Frequency = 0;
            StepwiseTime = 0;
            AcceleratedSpeed = 0;
            // Restarts the loop that copies the axes' actual ranges into the range properties; the
            // previous loop's token is cancelled first.
            StartMonitorXyRange();
            _initialized = true;
        }

        /// <summary>
        /// Counts channels for sample types passed as ints: None and Offset add 0, Velocity adds 2
        /// and Position adds 4. So (Velocity, Position) gives 6, (Position, None) gives 4 and no
        /// arguments give 0; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public int CalculateChannelsCount(params int[] sampleTypes)
        {
            var result = 0;
            foreach (var sampleType in sampleTypes)
            {
                switch ((SampleType)sampleType)
                {
                    case SampleType.None:
                    case SampleType.Offset:
                        break;
                    case SampleType.Velocity:
                        result += 1 * 2;
                        break;
                    case SampleType.Position:
                        result += 2 * 2;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(sampleType));
                }
            }

            return result;
        }

        /// <summary>
        /// Setting both limits to NaN lets OxyPlot compute each axis range from the data again, and
        /// Axis.Reset drops any zoom or pan. The null check lets this run before Reset has built a
        /// chart.
        /// </summary>
        public void Center()
        {
            UpdatePlotProperty(() =>
            {
                if (PlotModel != null)
                {
                    foreach (var a in PlotModel.Axes)
                    {
                        a.Minimum = double.NaN;
                        a.Maximum = double.NaN;
                        a.Reset();
                    }
                }
            });
        }

        /// <summary>
        /// Clears every line series, recentres all axes and removes all annotations. The backup
        /// lists are not touched, so restoring a sample type can still bring back the previous run
        /// until Stop replaces them.
        /// </summary>
        public void Erase()
        {
            UpdatePlotProperty(() =>
            {
                PlotModel.Series.ForEach(a => (a as LineSeries)?.Points.Clear());
            });
            Center();
            PlotModel.Annotations.Clear();
        }

        /// <summary>
        /// Servo must be set first. First throws InvalidOperationException if any of the nine
        /// PrimaryNo values is missing, and that happens before any property is assigned. Values
        /// are not read here.
        /// </summary>
        public void InitializeParameters()
        {
            var pn102 = Servo.Parameters.First(p => p.PrimaryNo == 102);
            var pn103 = Servo.Parameters.First(p => p.PrimaryNo == 103);
            var pn104 = Servo.Parameters.First(p => p.PrimaryNo == 104);
            var pn105 = Servo.Parameters.First(p => p.PrimaryNo == 105);
            var pn106 = Servo.Parameters.First(p => p.PrimaryNo == 106);
            var pn112 = Servo.Parameters.First(p => p.PrimaryNo == 112);
            var pn113 = Servo.Parameters.First(p => p.PrimaryNo == 113);
            var pn114 = Servo.Parameters.First(p => p.PrimaryNo == 114);
            var pn127 = Servo.Parameters.First(p => p.PrimaryNo == 127);

            Pn102 = pn102;
            Pn103 = pn103;
            Pn104 = pn104;
            Pn105 = pn105;
            Pn106 = pn106;
            Pn112 =pn112;
            Pn113 = pn113;
            Pn114 = pn114;
            Pn127 = pn127;

            UpdatePropertyGridProperties();
        }

        /// <summary>
        /// The wave type is read before the test values because its setter may clamp
        /// TravelDistance, which the test read then overwrites with the servo's value. An
        /// IOException in any step stops the steps after it.
        /// </summary>
        public async Task ReadParametersAsync()
        {
            await ReadTestCommandWaveAsync();
            await ReadTestParametersAsync();
            await ReadServoParametersAsync();
        }

        /// <summary>
        /// Marks the model busy and clears the chart; the backup lists keep the previous run's
        /// points until Stop copies the new ones.
        /// </summary>
        public void Start()
        {
            IsBusy = true;
            Erase();
        }

        /// <summary>
        /// Clears the busy flag, then saves the captured points with their sample types. Any
        /// exception from the backup, such as a missing series, is swallowed, so Stop still
        /// completes.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
            try
            {
                BackupChannelPoints();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes the wave type, the test values, the servo parameters and then the sample channel
        /// mapping, one awaited write at a time. A failure stops the sequence, and writes already
        /// made are not undone here.
        /// </summary>
        public async Task WriteParametersAsync()
        {
            await WriteTestCommandWaveAsync();
            await WriteTestParametersAsync();
            await WriteServoParametersAsync();
            await WriteSampleTypesAsync();
        }

        /// <summary>
        ///     Called when localization changed.
        /// </summary>
        internal void OnLocalized()
        {
            // The attribute localization runs on every call. The chart titles are only
            // retranslated once Reset has built the chart.
            MethodsToolkit.LocalizeProperty(GetType());
            if (_initialized)
            {
                // The X axis is found by position instead of by key; Reset creates only one bottom
                // axis, so this is the same axis XAxis returns.
                var axis = PlotModel.Axes.First(a => a.Position == AxisPosition.Bottom);
                axis.Title = _localizationManager.GetString("Time");
                axis.Unit = _localizationManager.GetString("Millisecond");
                SetAxisTitleAndUnit();
            }
        }

        /// <summary>
        ///     Checks the axis value range.
        /// </summary>
        /// <param name="axisValue">The axis value.</param>
        private void CheckAxisValueRange(ref double axisValue)
        {
            // Clamps the magnitude to ulong.MaxValue, about 1.8e19, keeping the sign: 3e19 becomes
            // about 1.8e19 and -3e19 its negative, and infinities are clamped too. NaN fails the
            // comparison and is left as it is.
            const ulong maxValue = ulong.MaxValue;
            var symbol = axisValue < 0 ? -1 : 1;
            if (Math.Abs(axisValue) > maxValue)
            {
                axisValue = symbol < 0 ? -1d * maxValue : maxValue;
            }
        }

        /// <summary>
        /// Hides grid rows by setting AutoGenerateField to false on each named property's Display
        /// attribute; a grid sees the change only after UpdatePropertyGridProperties.
        /// </summary>
        private void HideProperties(params string[] propertyNames)
        {
            var type = GetType();
            foreach (var propertyName in propertyNames)
            {
                Methods.SetPropertyAttribute<DisplayAttribute>(type, propertyName, "AutoGenerateField", false);
            }
        }

        /// <summary>
        ///     Called when [PropertyChanged].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the name when a setter calls with no argument;
            // RefreshXyRangeProperties passes names itself because it writes fields outside the
            // setters.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Backs up the points of the channel lines together with their sample types.
        /// </summary>
        private void BackupChannelPoints()
        {
            // Each series is tagged with the type shown while its points were captured, left
            // series with the left type and right series with the right type. The sample-type
            // setters compare this tag before restoring a backup list.
            LeftFirstLineSeries.Tag = LeftSampleType;
            _backupLeftFirstLinePoints.Clear();
            _backupLeftFirstLinePoints.AddRange(LeftFirstLineSeries.Points);

            LeftSecondLineSeries.Tag = LeftSampleType;
            _backupLeftSecondLinePoints.Clear();
            _backupLeftSecondLinePoints.AddRange(LeftSecondLineSeries.Points);

            RightFirstLineSeries.Tag = RightSampleType;
            _backupRightFirstLinePoints.Clear();
            _backupRightFirstLinePoints.AddRange(RightFirstLineSeries.Points);

            RightSecondLineSeries.Tag = RightSampleType;
            _backupRightSecondLinePoints.Clear();
            _backupRightSecondLinePoints.AddRange(RightSecondLineSeries.Points);
        }

        /// <summary>
        ///     Reads the value of the servo parameters asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task ReadServoParametersAsync()
        {
            try
            {
                // Uploads one parameter at a time in a fixed order. An IOException is logged and
                // stops the sequence, leaving the Values updated so far in place; other exceptions
                // pass through without logging.
                Pn102.Value = await Servo.Upload(Pn102);
                Pn103.Value = await Servo.Upload(Pn103);
                Pn104.Value = await Servo.Upload(Pn104);
                Pn105.Value = await Servo.Upload(Pn105);
                Pn106.Value = await Servo.Upload(Pn106);
                Pn112.Value = await Servo.Upload(Pn112);
                Pn113.Value = await Servo.Upload(Pn113);
                Pn114.Value = await Servo.Upload(Pn114);
                Pn127.Value = await Servo.Upload(Pn127);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read servo parameters.");
                throw ex;
            }
        }

        /// <summary>
        ///     Reads the wave type asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task ReadTestCommandWaveAsync()
        {
            try
            {
                // The read value is cast straight to TestCommandWave. A number outside the four
                // handled waves makes the setter throw ArgumentOutOfRangeException, which this
                // IOException catch does not log.
                var testCommandWave = await Servo.ReadAsync(Servo.ServoConfig.OldServoCommands
                    .ManualParametersTuning_TestCommandWaveCommand.Address);
                TestCommandWaveType = (TestCommandWave)testCommandWave;
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read test command wave.");
                throw ex;
            }
        }

        /// <summary>
        ///     Reads the test parameters asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task ReadTestParametersAsync()
        {
            try
            {
                // Address order must match the assignments below: the first two entries are the
                // high-order and low-order halves of the travel distance.
                var addresses = new[]
                {
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_TravelDistanceHighOrderCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_TravelDistanceLowOrderCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SpeedCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_AcceleratedSpeedCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_FrequencyCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_RepeatTimesCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_StepwiseTimeCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_StopTimeCommand.Address,
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_IsOneWayCommand.Address
                };
                // All nine reads finish before any property is assigned, so a failed read leaves
                // every test property as it was.
                var value0 = await Servo.ReadAsync(addresses[0]);
                var value1 = await Servo.ReadAsync(addresses[1]);
                var value2 = await Servo.ReadAsync(addresses[2]);
                var value3 = await Servo.ReadAsync(addresses[3]);
                var value4 = await Servo.ReadAsync(addresses[4]);
                var value5 = await Servo.ReadAsync(addresses[5]);
                var value6 = await Servo.ReadAsync(addresses[6]);
                var value7 = await Servo.ReadAsync(addresses[7]);
                var value8 = await Servo.ReadAsync(addresses[8]);
                // value0, read from the high-order address, and value1, from the low-order
                // address, are passed in that order after a cast to ushort.
                TravelDistance = Methods.CombineTwo16Bits((ushort)value0, (ushort)value1);
                // The remaining values are stored as read, without the Range limits the grid
                // editors apply, so a servo value outside an editor's range is kept.
                Speed = value2;
                AcceleratedSpeed = value3;
                Frequency = value4;
                RepeatTimes = value5;
                StepwiseTime = value6;
                StopTime = value7;
                IsOneWay = value8 == 1;
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read test parameters.");
                throw ex;
            }
        }

        /// <summary>
        ///     Refreshs the plot.
        /// </summary>
        private void RefreshPlot()
        {
            // InvalidatePlot(true) makes OxyPlot update series data before redrawing, so cleared
            // or restored points and changed settings show up.
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        ///     Resets the property with localized.
        /// </summary>
        private void ResetTitleDictionary()
        {
            // Refilled from the localization manager on each call, so titles follow the current
            // language. SetAxisTitleAndUnit reads all eight keys right after this, and a key
            // missing here would throw KeyNotFoundException there.
            TitleDictionary.Clear();
            TitleDictionary["SpeedFeedback"] = _localizationManager.GetString("SpeedFeedback");
            TitleDictionary["SpeedSetting"] = _localizationManager.GetString("SpeedSetting");
            TitleDictionary["PositionFeedback"] = _localizationManager.GetString("PositionFeedback");
            TitleDictionary["PositionSetting"] = _localizationManager.GetString("PositionSetting");
            TitleDictionary["VelocityAxisTitle"] = _localizationManager.GetString("VelocityAxisTitle");
            TitleDictionary["PositionAxisTitle"] = _localizationManager.GetString("PositionAxisTitle");
            TitleDictionary["VelocityOffset"] = _localizationManager.GetString("VelocityOffset");
            TitleDictionary["PositionOffset"] = _localizationManager.GetString("PositionOffset");
        }

        /// <summary>
        ///     Sets the Unit and Title of the axis with different sample type.
        /// </summary>
        private void SetAxisTitleAndUnit()
        {
            // Records the slot of the selected ruler axis before the list is rebuilt, so the same
            // slot, left or right, stays selected when it still exists afterwards.
            var selectedIndex = RulerYAxises.IndexOf(SelectedRulerYAxis);

            RulerYAxises.Clear();
            ResetTitleDictionary();
            var velocityAxisTitle = TitleDictionary["VelocityAxisTitle"];
            var speedFeedback = TitleDictionary["SpeedFeedback"];
            var speedSetting = TitleDictionary["SpeedSetting"];
            var positionAxisTitle = TitleDictionary["PositionAxisTitle"];
            var positionFeedback = TitleDictionary["PositionFeedback"];
            var positionSetting = TitleDictionary["PositionSetting"];
            var velocityOffset = TitleDictionary["VelocityOffset"];
            var positionOffset = TitleDictionary["PositionOffset"];
            var velocityUnit = "rpm";
            var positionUnit = "cts";
            // The left axis shows Velocity or Position and is added to the ruler list first; any
            // other left type throws.
            switch (LeftSampleType)
            {
                case SampleType.Velocity:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = velocityAxisTitle;
                        LeftYAxis.Unit = velocityUnit;
                        RulerYAxises.Add(LeftYAxis);
                        LeftFirstLineSeries.Title = speedFeedback;
                        LeftSecondLineSeries.Title = speedSetting;
                        // In OxyPlot's line-series tracker text, {1} is the X axis title, {2} the
                        // X value and {4} the Y value, each followed here by its unit and shown
                        // with two decimals.
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + speedFeedback + ": {4:0.00} " + LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + speedSetting + ": {4:0.00} " + LeftYAxis.Unit;
                    });
                    break;
                case SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = positionAxisTitle;
                        LeftYAxis.Unit = positionUnit;
                        RulerYAxises.Add(LeftYAxis);
                        LeftFirstLineSeries.Title = positionFeedback;
                        LeftSecondLineSeries.Title = positionSetting;
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + positionFeedback + ": {4:0.00} " + LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + positionSetting + ": {4:0.00} " + LeftYAxis.Unit;
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // None hides the right axis and both right series and adds no ruler axis, so the ruler
            // list then holds only the left axis.
            switch (RightSampleType)
            {
                case SampleType.None:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = false;
                        RightYAxis.Tag = "None";
                        RightFirstLineSeries.IsVisible = false;
                        RightSecondLineSeries.IsVisible = false;
                    });
                    break;
                case SampleType.Velocity:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = true;
                        RightYAxis.Title = velocityAxisTitle;
                        RightYAxis.Unit = velocityUnit;
                        RulerYAxises.Add(RightYAxis);
                        RightFirstLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = speedFeedback;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + speedFeedback + ": {4:0.00} " + RightYAxis.Unit;
                        RightSecondLineSeries.IsVisible = true;
                        RightSecondLineSeries.Title = speedSetting;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + speedSetting + ": {4:0.00} " + RightYAxis.Unit;
                    });
                    break;
                case SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = true;
                        RightYAxis.Title = positionAxisTitle;
                        RightYAxis.Unit = positionUnit;
                        RulerYAxises.Add(RightYAxis);
                        RightFirstLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = positionFeedback;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + positionFeedback + ": {4:0.00} " + RightYAxis.Unit;
                        RightSecondLineSeries.IsVisible = true;
                        RightSecondLineSeries.Title = positionSetting;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + positionSetting + ": {4:0.00} " + RightYAxis.Unit;
                    });
                    break;
                // Offset takes its title from the left type and shows only the solid right series;
                // the dotted second series is hidden.
                case SampleType.Offset:
                    switch (LeftSampleType)
                    {
                        case SampleType.Velocity:
                            UpdatePlotProperty(() =>
                            {
                                RightYAxis.IsAxisVisible = true;
                                RightYAxis.Title = velocityOffset;
                                RightYAxis.Unit = velocityUnit;
                                RulerYAxises.Add(RightYAxis);
                                RightFirstLineSeries.IsVisible = true;
                                RightFirstLineSeries.Title = velocityOffset;
                                RightFirstLineSeries.TrackerFormatString =
                                    "{1}: {2:0.00} " + XAxis.Unit + "\n" + velocityOffset + ": {4:0.00} " +
                                    RightYAxis.Unit;
                                RightSecondLineSeries.IsVisible = false;
                            });
                            break;
                        case SampleType.Position:
                            UpdatePlotProperty(() =>
                            {
                                RightYAxis.IsAxisVisible = true;
                                RightYAxis.Title = positionOffset;
                                RightYAxis.Unit = velocityUnit;
                                RulerYAxises.Add(RightYAxis);
                                RightFirstLineSeries.IsVisible = true;
                                RightFirstLineSeries.Title = positionOffset;
                                RightFirstLineSeries.TrackerFormatString =
                                    "{1}: {2:0.00} " + XAxis.Unit + "\n" + positionOffset + ": {4:0.00} " +
                                    RightYAxis.Unit;
                                RightSecondLineSeries.IsVisible = false;
                            });
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // An index from before the rebuild is reused when it is still in range, otherwise the
            // first axis is chosen. If the right axis was selected, index 1, and the right type
            // becomes None, one axis remains and the left axis is selected.
            if (RulerYAxises.Count == 0)
            {
                SelectedRulerYAxis = null;
            }
            else
            {
                if (selectedIndex < 0 || selectedIndex >= RulerYAxises.Count)
                {
                    selectedIndex = 0;
                }

                SelectedRulerYAxis = RulerYAxises[selectedIndex];
            }
        }

        /// <summary>
        ///     Sets the type of the property items source.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="itemsSourceType">Type of the items source.</param>
        private void SetPropertyWithItemsSourceType(string propertyName, Type itemsSourceType)
        {
            // Swaps the ItemsSource type a grid drop-down uses for the named property. An unknown
            // property, or one without that attribute, is skipped silently.
            var property = Methods.GetProperty(GetType(), propertyName);
            if (property != null)
            {
                var itemsSource = Methods.GetAttribute<ItemsSourceAttribute>(property);
                if (itemsSource != null)
                {
                    itemsSource.Type = itemsSourceType;
                }
            }
        }

        /// <summary>
        /// Counterpart of HideProperties: sets AutoGenerateField to true so the named rows appear
        /// after the next grid rebuild.
        /// </summary>
        private void ShowProperties(params string[] propertyNames)
        {
            var type = GetType();
            foreach (var propertyName in propertyNames)
            {
                Methods.SetPropertyAttribute<DisplayAttribute>(type, propertyName, "AutoGenerateField", true);
            }
        }

        /// <summary>
        /// Rewrites the Range limits, the localized description looked up as displayName plus
        /// Description (TravelDistance1Description, for example) and the ShortName of
        /// TravelDistance, so the label and limits follow the wave type.
        /// </summary>
        private void ChangeTravelDistanceRange(string displayName, int minimum, int maximum)
        {
            var type = GetType();
            Methods.SetPropertyAttribute<RangeAttribute>(type, nameof(TravelDistance), "Minimum", minimum);
            Methods.SetPropertyAttribute<RangeAttribute>(type, nameof(TravelDistance), "Maximum", maximum);
            var description = _localizationManager.GetString(displayName + "Description");
            Methods.SetPropertyAttribute<DisplayAttribute>(type, nameof(TravelDistance), "Description",
                description);
            Methods.SetPropertyAttribute<DisplayAttribute>(type, nameof(TravelDistance), "ShortName", displayName);
        }

        /// <summary>
        /// Runs the change, then redraws with a data update; most chart changes in this class go
        /// through here so that each is followed by a redraw.
        /// </summary>
        private void UpdatePlotProperty(Action action)
        {
            action();
            RefreshPlot();
        }

        /// <summary>
        /// Maps the sample types onto four oscilloscope channel registers: channels 0 and 1 carry
        /// the left feedback and setting, channels 2 and 3 the right ones. Each register receives
        /// the Address of a sample command, cast to int, and Offset or None write 0 to channels 2
        /// and 3.
        /// </summary>
        private async Task WriteSampleTypesAsync()
        {
            var addressValues = new List<Tuple<uint, int>>();
            // The left side accepts only Velocity or Position; anything else is logged and raised
            // as IOException.
            switch (LeftSampleType)
            {
                case SampleType.Velocity:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleVelocityFeedbackCommand
                                .Address),
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleVelocitySettingCommand
                                .Address)
                    });
                    break;
                case SampleType.Position:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter0Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SamplePositionFeedbackCommand
                                .Address),
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter1Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SamplePositionSettingCommand
                                .Address)
                    });
                    break;
                default:
                    Logger.Error("Not support left sample type {0}.", LeftSampleType);
                    throw new IOException();
            }

            switch (RightSampleType)
            {
                case SampleType.Velocity:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleVelocityFeedbackCommand
                                .Address),
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SampleVelocitySettingCommand
                                .Address)
                    });
                    break;
                case SampleType.Position:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SamplePositionFeedbackCommand
                                .Address),
                        Tuple.Create(
                            Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address,
                            (int)Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SamplePositionSettingCommand
                                .Address)
                    });
                    break;
                case SampleType.Offset:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address, 0),
                        Tuple.Create(Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address, 0)
                    });
                    break;
                case SampleType.None:
                    addressValues.AddRange(new[]
                    {
                        Tuple.Create(Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter2Command.Address, 0),
                        Tuple.Create(Servo.ServoConfig.OldServoCommands.Oscilloscope_SampleParameter3Command.Address, 0)
                    });
                    break;
                default:
                    Logger.Error("Not support left sample type {0}.", LeftSampleType);
                    throw new IOException();
            }

            // The full list is built before the first write, so an unsupported type writes
            // nothing. Writes then run in list order, left channels first.
            try
            {
                foreach (var item in addressValues)
                {
                    await Servo.WriteAsync(item.Item1, item.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write sample type.");
                throw ex;
            }
        }

        /// <summary>
        /// Checks that all nine Values are set, logging and throwing IOException otherwise, before
        /// anything is written. Each value is split into two 16-bit words: GetLow16Bit goes to the
        /// parameter's Address and GetHigh16Bit to Address + 1, all in one awaited sequence.
        /// </summary>
        public async Task WriteServoParametersAsync()
        {
            if (!Pn102.Value.HasValue || !Pn103.Value.HasValue || !Pn104.Value.HasValue || !Pn105.Value.HasValue ||
                !Pn106.Value.HasValue || !Pn112.Value.HasValue || !Pn113.Value.HasValue || !Pn114.Value.HasValue ||
                !Pn127.Value.HasValue)
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }

            var addressValues = new List<Tuple<uint, int>>
            {
                Tuple.Create((uint)Pn102.Address, (int)Pn102.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn102.Address + 1), (int)Pn102.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn103.Address, (int)Pn103.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn103.Address + 1), (int)Pn103.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn104.Address, (int)Pn104.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn104.Address + 1), (int)Pn104.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn105.Address, (int)Pn105.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn105.Address + 1), (int)Pn105.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn106.Address, (int)Pn106.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn106.Address + 1), (int)Pn106.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn112.Address, (int)Pn112.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn112.Address + 1), (int)Pn112.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn113.Address, (int)Pn113.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn113.Address + 1), (int)Pn113.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn114.Address, (int)Pn114.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn114.Address + 1), (int)Pn114.Value.Value.GetHigh16Bit()),
                Tuple.Create((uint)Pn127.Address, (int)Pn127.Value.Value.GetLow16Bit()),
                Tuple.Create((uint)(Pn127.Address + 1), (int)Pn127.Value.Value.GetHigh16Bit())
            };

            try
            {
                foreach (var item in addressValues)
                {
                    await Servo.WriteAsync(item.Item1, item.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write servo parameters.");
                throw ex;
            }
        }

        /// <summary>
        ///     Starts monitoring the ranges of the axes.
        /// </summary>
        private void StartMonitorXyRange()
        {
            // The previous loop's token is cancelled and its source disposed before a new one is
            // created. The loop runs on the thread pool, refreshes the range properties, then
            // waits 100 ms; cancelling the token makes Task.Delay throw, which ends that loop.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Task.Run(async () =>
            {
                while (true)
                {
                    RefreshXyRangeProperties();
                    await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                }
            }, token);
        }

        /// <summary>
        ///     Refreshes the range properties from the actual ranges of the axes.
        /// </summary>
        private void RefreshXyRangeProperties()
        {
            // Writes the backing fields rather than the setters, so a user's zoom or pan reaches
            // the bindings without the setters pushing values back into the axes and resetting the
            // view. A change counts only when the rounded value differs by more than 0.001: an
            // ActualMinimum of -12.3456 is stored as -12.35 once, and later passes see no
            // difference.
            var axisMinValue = Math.Round(XAxis.ActualMinimum, 2);
            if (Math.Abs(axisMinValue - _minimumX) > 0.001)
            {
                _minimumX = axisMinValue;
                OnPropertyChanged(nameof(MinimumX));
            }

            var axisMaxValue = Math.Round(XAxis.ActualMaximum, 2);
            if (Math.Abs(axisMaxValue - _maximumX) > 0.001)
            {
                _maximumX = axisMaxValue;
                OnPropertyChanged(nameof(MaximumX));
            }

            axisMinValue = Math.Round(LeftYAxis.ActualMinimum, 2);
            if (Math.Abs(axisMinValue - _leftMinimumY) > 0.001)
            {
                _leftMinimumY = axisMinValue;
                OnPropertyChanged(nameof(LeftMinimumY));
            }

            axisMaxValue = Math.Round(LeftYAxis.ActualMaximum, 2);
            if (Math.Abs(axisMaxValue - _leftMaximumY) > 0.001)
            {
                _leftMaximumY = axisMaxValue;
                OnPropertyChanged(nameof(LeftMaximumY));
            }

            axisMinValue = Math.Round(RightYAxis.ActualMinimum, 2);
            if (Math.Abs(axisMinValue - _rightMinimumY) > 0.001)
            {
                _rightMinimumY = axisMinValue;
                OnPropertyChanged(nameof(RightMinimumY));
            }

            axisMaxValue = Math.Round(RightYAxis.ActualMaximum, 2);
            if (Math.Abs(axisMaxValue - _rightMaximumY) > 0.001)
            {
                _rightMaximumY = axisMaxValue;
                OnPropertyChanged(nameof(RightMaximumY));
            }
        }

        private async Task WriteTestCommandWaveAsync()
        {
            try
            {
                // The enum's numeric value is written to the wave register;
                // ReadTestCommandWaveAsync casts the register value back the same way.
                await Servo.WriteAsync(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_TestCommandWaveCommand
                    .Address, (int)TestCommandWaveType);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write test command wave.");
                throw ex;
            }
        }

        private async Task WriteTestParametersAsync()
        {
            // TravelDistance is cast to uint before it is split, so a negative distance is sent in
            // two's complement: -1 becomes 0xFFFFFFFF before the split. The addresses follow the
            // same order ReadTestParametersAsync reads, and IsOneWay goes out as 1 or 0.
            var addressValues = new List<Tuple<uint, int>>
            {
                Tuple.Create(
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_TravelDistanceHighOrderCommand.Address,
                    (int)Methods.GetHigh16Bit((uint)TravelDistance)),
                Tuple.Create(
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_TravelDistanceLowOrderCommand.Address,
                    (int)Methods.GetLow16Bit((uint)TravelDistance)),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_SpeedCommand.Address, Speed),
                Tuple.Create(
                    Servo.ServoConfig.OldServoCommands.ManualParametersTuning_AcceleratedSpeedCommand.Address,
                    AcceleratedSpeed),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_FrequencyCommand.Address,
                    Frequency),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_RepeatTimesCommand.Address,
                    RepeatTimes),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_StepwiseTimeCommand.Address,
                    StepwiseTime),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_StopTimeCommand.Address,
                    StopTime),
                Tuple.Create(Servo.ServoConfig.OldServoCommands.ManualParametersTuning_IsOneWayCommand.Address,
                    IsOneWay ? 1 : 0)
            };

            try
            {
                // An IOException stops the remaining writes and is logged and rethrown; writes
                // already sent are not undone here.
                foreach (var item in addressValues)
                {
                    await Servo.WriteAsync(item.Item1, item.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write test parameters.");
                throw ex;
            }
        }

        /// <summary>
        ///     Updates the property grid properties.
        /// </summary>
        private void UpdatePropertyGridProperties()
        {
            // Does nothing when no handler is attached; TestCommandWaveType, LeftSampleType and
            // InitializeParameters call it after they change attributes or parameters.
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
