/*
 * Backs a manual servo tuning screen. It holds the test command wave, the test parameters and
 * eleven servo parameters shown in a property grid, moves them to and from the drive through
 * Instances.Adapter, and drives an OxyPlot chart with a time axis, a left and a right Y axis, and
 * two line series on each Y axis. Reset must run first: it builds the PlotModel that every axis
 * and series lookup searches by key, and it starts a 100 ms loop that copies the axes' actual
 * ranges back into the range properties. InitializeParametersAsync must finish before
 * ReadParametersAsync or WriteParametersAsync, since both dereference the Pn parameters it loads.
 * Start and Stop bracket a sampling run: Start clears the chart, and Stop copies the plotted
 * points into backups that the sample type setters restore when the same type is chosen again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Annotations;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations;
using IXDELIA.PriraDex.Business.ManualParametersTuning.ItemsSources;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Properties;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.Models
{
    /// <summary>
    /// The category order in property grid.
    /// </summary>
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.TestCommandWave), 0)]
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.TestParameters), 1)]
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.ServoParameters), 2)]
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.XAxis), 3)]
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.LeftAxis), 4)]
    [LocalizableCategoryOrder(typeof(Resources), nameof(Resources.RightAxis), 5)]
    public sealed class ManualParametersTuningModel : INotifyPropertyChanged, IRulerYAxisKeyProvider
    {
        /// <summary>
        /// Cancels the running axis-range monitor loop. StartMonitorXyRange cancels, disposes and
        /// replaces it each time it starts a new loop, so only one loop runs per instance.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Copies of each series' points made by BackupChannelPoints at Stop. The sample type
        /// setters put a list back into its series only when that series' Tag equals the newly
        /// chosen type; otherwise the series stays empty.
        /// </summary>
        private List<DataPoint> _backupLeftFirstLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupLeftSecondLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupRightFirstLinePoints = new List<DataPoint>();
        private List<DataPoint> _backupRightSecondLinePoints = new List<DataPoint>();
        /// <summary>
        /// Keys that tie axes to series. Reset gives each axis one of these keys and each series
        /// the matching XAxisKey and YAxisKey, and every axis and series lookup property searches
        /// the PlotModel by them.
        /// </summary>
        private const string LeftYAxisKey = "LeftYAxis";
        private const string RightYAxisKey = "RightYAxis";
        private const string XAxisKey = "XAxis";
        private int _acceleratedSpeed;
        private string _busyHeader;
        private int _frequency;
        private bool _isBusy;
        private bool _isOneWay;
        private bool _isServoOn;
        private Color _leftLineColor;
        private double _leftMaximumY;
        private double _leftMinimumY;
        private int _leftSampleType;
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
        private int _rightSampleType;
        private Axis _selectedRulerYAxis;
        private bool _showTooltip;
        private bool _showDataPoints;
        /// <summary>
        /// Backing field of UseRuler.
        /// </summary>
        private bool _userRuler;
        private int _speed;
        private int _stepwiseTime;
        private int _stopTime;
        private int _testCommandWaveType;
        private int _travelDistance;
        private bool _isParametersReady;

        #region 日志

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion 日志

        #region 事件

        /// <summary>
        /// The event is raised when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised when some parameters of <see cref="PropertyGrid"/> are changed.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        #endregion 事件

        #region 属性

        /// <summary>
        /// Gets or sets the value indicating if servo's parameters are ready.
        /// </summary>
        [Browsable(false)]
        public bool IsParametersReady
        {
            get { return _isParametersReady; }
            set
            {
                _isParametersReady = value;

                OnPropertyChanged(nameof(IsParametersReady));
            }
        }

        /// <summary>
        /// Shown only for the SpeedTrapezoid wave; TestCommandWaveType toggles its visibility. The
        /// setter stores any value without checking it against the Range attribute. The value goes
        /// to the drive in WriteTestParametersAsync and is loaded back in ReadTestParametersAsync.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.AcceleratedSpeed))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.AcceleratedSpeedDescription))]
        [PropertyOrder(6)]
        [Range(1, 65535)]
        [DefaultValue(1000)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int AcceleratedSpeed
        {
            get { return _acceleratedSpeed; }
            set
            {
                _acceleratedSpeed = value;

                OnPropertyChanged(nameof(AcceleratedSpeed));
            }
        }

        /// <summary>
        /// Gets or sets the busy header.
        /// </summary>
        [Browsable(false)]
        public string BusyHeader
        {
            get { return _busyHeader; }
            set
            {
                _busyHeader = value;

                OnPropertyChanged(nameof(BusyHeader));
            }
        }

        /// <summary>
        /// Shown only for the PositionSine wave; the other three wave cases hide it. The setter
        /// itself applies no range check.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.Frequency))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.FrequencyDescription))]
        [PropertyOrder(4)]
        [Range(1, 50)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;

                OnPropertyChanged(nameof(Frequency));
            }
        }

        /// <summary>
        /// Gets the value indicating if there is data point.
        /// </summary>
        [Browsable(false)]
        public bool HasDataPoint => PlotModel.Series.Any(a =>
            a is LineSeries lineSeries && lineSeries.Points.Any());

        /// <summary>
        /// Gets or sets the value indicating if the scope is busy.
        /// </summary>
        [Browsable(false)]
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Mirrors the flag onto the shared current device's IsSampling, so state outside
                // this model follows it. Start sets it to true and Stop sets it to false.
                Global.Shared.Instances.CurrentDevice.IsSampling = _isBusy;

                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// On the drive this flag is stored as 1 for true and 0 for false. When it is read back,
        /// only the value 1 gives true.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.IsOneWay))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.IsOneWayDescription))]
        [PropertyOrder(7)]
        public bool IsOneWay
        {
            get { return _isOneWay; }
            set
            {
                _isOneWay = value;

                OnPropertyChanged(nameof(IsOneWay));
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the servo is on.
        /// </summary>
        [Browsable(false)]
        public bool IsServoOn
        {
            get { return _isServoOn; }
            set
            {
                _isServoOn = value;
                // Mirrors the flag onto the shared current device's IsServoOn before change
                // notification is raised.
                Global.Shared.Instances.CurrentDevice.IsServoOn = _isServoOn;

                OnPropertyChanged(nameof(IsServoOn));
            }
        }

        /// <summary>
        /// Gets the left first line series <see cref="OxyPlot.Series.LineSeries"/>.
        /// </summary>
        [Browsable(false)]
        public LineSeries LeftFirstLineSeries
        {
            get
            {
                // Takes the first line series keyed to the left Y axis, which for the series Reset
                // adds is the solid line. LeftSecondLineSeries takes the last one, the dotted
                // line. This needs Reset to have built the PlotModel, and a model with no
                // left-keyed series gives KeyNotFoundException.
                if (PlotModel.Series.FirstOrDefault(s => s is LineSeries series &&
                                                        series.YAxisKey == LeftYAxisKey) is LineSeries item)
                {
                    return item;
                }

                throw new KeyNotFoundException("Cannot find first left line series.");
            }
        }

        /// <summary>
        /// Colors the left axis title, labels, ticks and axis line, and both left series, with the
        /// chosen color. A WPF Color prints as an #AARRGGBB string, which OxyColor.Parse reads. The
        /// axis colors are set before UpdatePlotProperty, so its redraw shows them together with
        /// the new series colors.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.LeftAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.LineColor))]
        [PropertyOrder(1)]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public Color LeftLineColor
        {
            get { return _leftLineColor; }
            set
            {
                _leftLineColor = value;

                LeftYAxis.TitleColor = LeftYAxis.TextColor = LeftYAxis.TicklineColor =
                    LeftYAxis.AxislineColor = OxyColor.Parse(_leftLineColor.ToString());
                UpdatePlotProperty(() =>
                {
                    LeftFirstLineSeries.Color = OxyColor.Parse(value.ToString());
                    LeftSecondLineSeries.Color = OxyColor.Parse(value.ToString());
                });

                OnPropertyChanged(nameof(LeftLineColor));
            }
        }

        /// <summary>
        /// Keeps the left axis span at least 1 by lowering the minimum when needed. Example: with a
        /// minimum of 5, a new maximum of 5.5 leaves a gap of 0.5, so LeftMinimumY is set to 4.5
        /// through its own setter. That setter sees a gap of exactly 1 and keeps it. Both bounds
        /// are then written to the axis.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.LeftAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MaximumY))]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMaximumY
        {
            get { return _leftMaximumY; }
            set
            {
                _leftMaximumY = value;
                // Clamps magnitudes beyond ulong.MaxValue, keeping the sign; see
                // CheckAxisValueRange.
                CheckAxisValueRange(ref _leftMaximumY);
                if (_leftMaximumY <= LeftMinimumY || _leftMaximumY - LeftMinimumY < 1)
                {
                    // Goes through the LeftMinimumY setter, which rounds the new minimum, writes
                    // it to the axis and redraws before this setter continues.
                    LeftMinimumY = _leftMaximumY - 1;
                }

                // Rounding comes after the minimum has been moved, so the minimum is derived from
                // the unrounded maximum.
                _leftMaximumY = Math.Round(_leftMaximumY, 2);

                UpdatePlotProperty(() =>
                {
                    LeftYAxis.Maximum = _leftMaximumY;
                    LeftYAxis.Minimum = LeftMinimumY;
                    // Axis.Reset drops any zoom or pan, so the axis shows exactly the range from
                    // Minimum to Maximum just assigned.
                    LeftYAxis.Reset();
                });

                OnPropertyChanged(nameof(LeftMaximumY));
            }
        }

        /// <summary>
        /// Unlike the maximum setter, this one never moves the other bound. A minimum that would
        /// leave a gap under 1 is replaced by the maximum minus 1. Example: with a maximum of 10, a
        /// new minimum of 9.7 stores 9, and a new minimum of 12 also stores 9.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.LeftAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MinimumY))]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMinimumY
        {
            get { return _leftMinimumY; }
            set
            {
                _leftMinimumY = value;
                CheckAxisValueRange(ref  _leftMinimumY);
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

                OnPropertyChanged(nameof(LeftMinimumY));
            }
        }

        /// <summary>
        /// Chooses what the left axis plots, either Velocity or Position; its items source leaves
        /// out Offset and None, and SetAxisTitleAndUnit throws for them. Setting it also limits the
        /// right axis to other quantities by swapping the ItemsSource type on RightSampleType, and
        /// it moves RightSampleType off any clash.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.LeftAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.SampleType))]
        [PropertyOrder(0)]
        [ItemsSource(typeof(SampleTypeItemsSourceWithoutOffsetAndNone))]
        [RefreshProperties(RefreshProperties.All)]
        public int LeftSampleType
        {
            get { return _leftSampleType; }
            set
            {
                _leftSampleType = value;

                // Clears both left series, then refills each one from its backup only if
                // BackupChannelPoints tagged it with this same type. Example: after a stop while
                // on Velocity, switching to Position shows empty lines, and switching back to
                // Velocity restores the last run's points.
                LeftFirstLineSeries.Points.Clear();
                if (LeftFirstLineSeries?.Tag?.Equals(LeftSampleType) == true)
                {
                    LeftFirstLineSeries.Points.AddRange(_backupLeftFirstLinePoints);
                }

                LeftSecondLineSeries.Points.Clear();
                if (LeftSecondLineSeries?.Tag?.Equals(LeftSampleType) == true)
                {
                    LeftSecondLineSeries.Points.AddRange(_backupLeftSecondLinePoints);
                }

                // None and Offset change nothing here. An unknown value throws only after the
                // field has been assigned and the series cleared.
                switch ((SampleType)_leftSampleType)
                {
                    case SampleType.None:
                        break;
                    case SampleType.Offset:
                        break;
                    case SampleType.Velocity:
                        // With Velocity on the left, the right grid row no longer lists Velocity,
                        // and a right Velocity becomes Position. The nested RightSampleType setter
                        // then sets LeftSampleType to Velocity again. That inner call finds
                        // RightSampleType already Position, so the recursion stops after one
                        // level.
                        SetPropertyWithItemsSourceType(nameof(RightSampleType),
                            typeof(SampleTypeItemsSourceWithoutVelocity));
                        if (RightSampleType == (int)SampleType.Velocity)
                        {
                            RightSampleType = (int)SampleType.Position;
                        }
                        break;
                    case SampleType.Position:
                        SetPropertyWithItemsSourceType(nameof(RightSampleType),
                            typeof(SampleTypeItemsSourceWithoutPosition));
                        if (RightSampleType == (int)SampleType.Position)
                        {
                            RightSampleType = (int)SampleType.Velocity;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Rebuilds axis titles, units, series titles, tracker text and the ruler axis list
                // for the new pair of types.
                SetAxisTitleAndUnit();

                OnPropertyChanged(nameof(LeftSampleType));
            }
        }

        /// <summary>
        /// Gets the last left line series <see cref="OxyPlot.Series.LineSeries"/>.
        /// </summary>
        [Browsable(false)]
        public LineSeries LeftSecondLineSeries
        {
            get
            {
                // Last left-keyed line series, the dotted one from Reset. If only one left series
                // existed, this property and LeftFirstLineSeries would return the same series.
                if (PlotModel.Series.LastOrDefault(s => s is LineSeries series &&
                                                         series.YAxisKey == LeftYAxisKey) is LineSeries item)
                {
                    return item;
                }

                throw new KeyNotFoundException("Cannot find last left line series.");
            }
        }

        /// <summary>
        /// Gets the left y axis <see cref="OxyPlot.Axes.Axis"/>.
        /// </summary>
        [Browsable(false)]
        public Axis LeftYAxis
        {
            get
            {
                // Looked up by key on every access, so after Reset replaces the PlotModel it
                // returns the new model's axis.
                if (PlotModel.Axes.FirstOrDefault(a => a.Key == LeftYAxisKey) is Axis axis)
                {
                    return axis;
                }

                throw new KeyNotFoundException("Cannot find left y axis.");
            }
        }

        /// <summary>
        /// Same rule as LeftMaximumY, applied to the time axis: the span is kept at least 1 by
        /// lowering MinimumX. RefreshXyRangeProperties also writes _maximumX every 100 ms from the
        /// axis's actual range, bypassing this setter.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.XAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MaximumX))]
        [PropertyOrder(1)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumX
        {
            get { return _maximumX; }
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

                OnPropertyChanged(nameof(MaximumX));
            }
        }

        /// <summary>
        /// Same rule as LeftMinimumY, applied to the time axis: an out-of-order or too-close
        /// minimum becomes MaximumX minus 1, and the maximum is never moved.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.XAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MinimumX))]
        [PropertyOrder(0)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumX
        {
            get { return _minimumX; }
            set
            {
                _minimumX = value;
                CheckAxisValueRange(ref  _minimumX);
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

                OnPropertyChanged(nameof(MinimumX));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="OxyPlot.PlotModel"/>.
        /// </summary>
        [Browsable(false)]
        public PlotModel PlotModel
        {
            // Reset replaces the whole model. Every axis and series lookup property reads from
            // whatever model is assigned here.
            get { return _plotModel; }
            set
            {
                _plotModel = value;

                OnPropertyChanged(nameof(PlotModel));
            }
        }

        /// <summary>
        /// The empty DisplayName and Description attributes are filled at runtime by SetDisplayName
        /// and SetDescription, using the parameter loaded for the current servo. Each of the eleven
        /// Pn properties below follows this pattern, with PropertyOrder equal to its parameter
        /// number. Each stays null until InitializeServoParametersAsync assigns it, and the read
        /// and write methods dereference it.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(101)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn101
        {
            get { return _pn101; }
            set
            {
                _pn101 = value;

                OnPropertyChanged(nameof(Pn101));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(102)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn102
        {
            get { return _pn102; }
            set
            {
                _pn102 = value;

                OnPropertyChanged(nameof(Pn102));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(103)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn103
        {
            get { return _pn103; }
            set
            {
                _pn103 = value;

                OnPropertyChanged(nameof(Pn103));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(104)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn104
        {
            get { return _pn104; }
            set
            {
                _pn104 = value;

                OnPropertyChanged(nameof(Pn104));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(105)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn105
        {
            get { return _pn105; }
            set
            {
                _pn105 = value;

                OnPropertyChanged(nameof(Pn105));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(106)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn106
        {
            get { return _pn106; }
            set
            {
                _pn106 = value;

                OnPropertyChanged(nameof(Pn106));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(111)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn111
        {
            get { return _pn111; }
            set
            {
                _pn111 = value;

                OnPropertyChanged(nameof(Pn111));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(112)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn112
        {
            get { return _pn112; }
            set
            {
                _pn112 = value;

                OnPropertyChanged(nameof(Pn112));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(113)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn113
        {
            get { return _pn113; }
            set
            {
                _pn113 = value;

                OnPropertyChanged(nameof(Pn113));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(114)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn114
        {
            get { return _pn114; }
            set
            {
                _pn114 = value;

                OnPropertyChanged(nameof(Pn114));
            }
        }

        [LocalizableCategory(typeof(Resources), nameof(Resources.ServoParameters))]
        [DisplayName]
        [Description]
        [PropertyOrder(127)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn127
        {
            get { return _pn127; }
            set
            {
                _pn127 = value;

                OnPropertyChanged(nameof(Pn127));
            }
        }

        /// <summary>
        /// Gets or sets the progress value.
        /// </summary>
        [Browsable(false)]
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;

                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        /// <summary>
        /// Read and written together with the other test parameters. It is visible for every wave,
        /// and the setter applies no range check.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.RepeatTimes))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.RepeatTimesDescription))]
        [PropertyOrder(1)]
        [Range(1, 10)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int RepeatTimes
        {
            get { return _repeatTimes; }
            set
            {
                _repeatTimes = value;

                OnPropertyChanged(nameof(RepeatTimes));
            }
        }

        /// <summary>
        /// Gets the first right line series <see cref="OxyPlot.Series.LineSeries"/>.
        /// </summary>
        [Browsable(false)]
        public LineSeries RightFirstLineSeries
        {
            get
            {
                // First line series keyed to the right Y axis, the solid one from Reset. This
                // throws KeyNotFoundException when the model has no right-keyed series.
                if (PlotModel.Series.FirstOrDefault(s => s is LineSeries series &&
                                                         series.YAxisKey == RightYAxisKey) is LineSeries item)
                {
                    return item;
                }

                throw new KeyNotFoundException("Cannot find first right line series.");
            }
        }

        /// <summary>
        /// Same scheme as LeftLineColor, applied to the right axis and its two series.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.RightAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.LineColor))]
        [PropertyOrder(1)]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public Color RightLineColor
        {
            get { return _rightLineColor; }
            set
            {
                _rightLineColor = value;

                RightYAxis.TitleColor = RightYAxis.TextColor = RightYAxis.TicklineColor =
                    RightYAxis.AxislineColor = OxyColor.Parse(_rightLineColor.ToString());
                UpdatePlotProperty(() =>
                {
                    RightFirstLineSeries.Color = OxyColor.Parse(value.ToString());
                    RightSecondLineSeries.Color = OxyColor.Parse(value.ToString());
                });

                OnPropertyChanged(nameof(RightLineColor));
            }
        }

        /// <summary>
        /// Same rule as LeftMaximumY for the right axis: when the gap would fall under 1,
        /// RightMinimumY is lowered to the new maximum minus 1 through its setter.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.RightAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MaximumY))]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMaximumY
        {
            get { return _rightMaximumY; }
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

                OnPropertyChanged(nameof(RightMaximumY));
            }
        }

        /// <summary>
        /// Same rule as LeftMinimumY for the right axis: the minimum is replaced by RightMaximumY
        /// minus 1 when needed, and the maximum stays put.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.RightAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.MinimumY))]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMinimumY
        {
            get { return _rightMinimumY; }
            set
            {
                _rightMinimumY = value;
                CheckAxisValueRange(ref  _rightMinimumY);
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

                OnPropertyChanged(nameof(RightMinimumY));
            }
        }

        /// <summary>
        /// Chooses what the right axis plots: Velocity, Position, Offset or None, with the list of
        /// choices narrowed by LeftSampleType. Picking Velocity or Position forces the left axis to
        /// the other quantity, so the two axes do not show the same one. Offset and None leave the
        /// left side alone.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.RightAxis))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.SampleType))]
        [PropertyOrder(0)]
        [ItemsSource(typeof(SampleTypeItemsSourceWithoutVelocity))]
        [RefreshProperties(RefreshProperties.All)]
        public int RightSampleType
        {
            get { return _rightSampleType; }
            set
            {
                _rightSampleType = value;

                RightFirstLineSeries.Points.Clear();
                if (RightFirstLineSeries?.Tag?.Equals(RightSampleType) == true)
                {
                    RightFirstLineSeries.Points.AddRange(_backupRightFirstLinePoints);
                }

                RightSecondLineSeries.Points.Clear();
                if (RightSecondLineSeries?.Tag?.Equals(RightSampleType) == true)
                {
                    RightSecondLineSeries.Points.AddRange(_backupRightSecondLinePoints);
                }

                switch ((SampleType)_rightSampleType)
                {
                    case SampleType.None:
                        break;
                    case SampleType.Offset:
                        break;
                    case SampleType.Velocity:
                        // Trace: setting the right axis to Velocity stores it first, then sets
                        // LeftSampleType to Position. The left setter finds no clash, limits the
                        // right list to leave out Position, and redraws the titles. Because each
                        // field is stored before the cross-assignment, the two setters do not
                        // loop.
                        LeftSampleType = (int)SampleType.Position;
                        break;
                    case SampleType.Position:
                        LeftSampleType = (int)SampleType.Velocity;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                SetAxisTitleAndUnit();

                OnPropertyChanged(nameof(RightSampleType));
            }
        }

        /// <summary>
        /// Gets the last right line series <see cref="OxyPlot.Series.LineSeries"/>.
        /// </summary>
        [Browsable(false)]
        public LineSeries RightSecondLineSeries
        {
            get
            {
                if (PlotModel.Series.LastOrDefault(s => s is LineSeries series &&
                                                        series.YAxisKey == RightYAxisKey) is LineSeries item)
                {
                    return item;
                }

                throw new KeyNotFoundException("Cannot find last right line series.");
            }
        }

        /// <summary>
        /// Gets the right y axis <see cref="OxyPlot.Axes.Axis"/>.
        /// </summary>
        [Browsable(false)]
        public Axis RightYAxis
        {
            get
            {
                if (PlotModel.Axes.FirstOrDefault(a => a.Key == RightYAxisKey) is Axis axis)
                {
                    return axis;
                }

                throw new KeyNotFoundException("Cannot find right y axis.");
            }
        }

        /// <summary>
        /// Gets the key of <see cref="SelectedRulerYAxis"/>.
        /// </summary>
        [Browsable(false)]
        public string RulerYAxisKey => SelectedRulerYAxis?.Key;

        /// <summary>
        /// Gets the ruler y axises' collection.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<Axis> RulerYAxises { get; } = new ObservableCollection<Axis>();

        /// <summary>
        /// Gets or sets the selected ruler y axis.
        /// </summary>
        [Browsable(false)]
        public Axis SelectedRulerYAxis
        {
            get { return _selectedRulerYAxis; }
            set
            {
                // SetAxisTitleAndUnit sets this to one of the RulerYAxises entries, or to null
                // when that list is empty; RulerYAxisKey reads the Key of this axis.
                _selectedRulerYAxis = value;

                OnPropertyChanged(nameof(SelectedRulerYAxis));
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the plot will show tooltip.
        /// </summary>
        [Browsable(false)]
        public bool ShowTooltip
        {
            get { return _showTooltip; }
            set
            {
                _showTooltip = value;

                OnPropertyChanged(nameof(ShowTooltip));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data points shall be shown on the plot.
        /// </summary>
        [Browsable(false)]
        public bool ShowDataPoints
        {
            get
            {
                return _showDataPoints;
            }
            set
            {
                _showDataPoints = value;

                OnPropertyChanged(nameof(ShowDataPoints));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ruler can be used.
        /// </summary>
        [Browsable(false)]
        public bool UseRuler
        {
            get { return _userRuler; }
            set
            {
                _userRuler = value;

                OnPropertyChanged(nameof(UseRuler));
            }
        }

        /// <summary>
        /// Shown for the PositionSlope and SpeedTrapezoid waves and hidden for PositionSine and
        /// PositionStepwise.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.Speed))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.SpeedDescription))]
        [PropertyOrder(3)]
        [Range(0, 3000)]
        [DefaultValue(100)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;

                OnPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// Shown only for the PositionStepwise wave.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.StepwiseTime))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.StepwiseTimeDescription))]
        [PropertyOrder(5)]
        [Range(1, 32767)]
        [DefaultValue(100)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int StepwiseTime
        {
            get { return _stepwiseTime; }
            set
            {
                _stepwiseTime = value;

                OnPropertyChanged(nameof(StepwiseTime));
            }
        }

        /// <summary>
        /// None of the wave cases in TestCommandWaveType hides this row, so it is visible for every
        /// wave.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.StopTime))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.StopTimeDescription))]
        [PropertyOrder(2)]
        [Range(0, 32767)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int StopTime
        {
            get { return _stopTime; }
            set
            {
                _stopTime = value;

                OnPropertyChanged(nameof(StopTime));
            }
        }

        /// <summary>
        /// Choosing the wave shows the test parameters that wave uses and hides the others by
        /// rewriting their Browsable attributes; RefreshProperties.All makes the grid read them
        /// again. Speed, Frequency, StepwiseTime and AcceleratedSpeed are toggled here.
        /// TravelDistance, RepeatTimes, StopTime and IsOneWay are not touched.
        /// </summary>
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestCommandWave))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.TestCommandWave))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.TestCommandWaveDescription))]
        [ItemsSource(typeof(TestCommandWaveItemsSource))]
        [RefreshProperties(RefreshProperties.All)]
        public int TestCommandWaveType
        {
            get { return _testCommandWaveType; }
            set
            {
                _testCommandWaveType = value;

                // The field is stored before the switch, so an unknown value is kept even though
                // the setter throws ArgumentOutOfRangeException. ReadTestCommandWaveAsync catches
                // only IOException, so that exception reaches its caller.
                switch ((TestCommandWave)_testCommandWaveType)
                {
                    case TestCommandWave.PositionSlope:
                        HideProperties(nameof(Frequency), nameof(StepwiseTime), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(Speed));
                        // Every case sets the TravelDistance range to the same ±1,000,000,000.
                        // What differs between cases is the description text, chosen by the
                        // isPostionStep flag.
                        ChangePropertiesRange(nameof(TravelDistance), false, -1000000000,
                            1000000000);
                        break;
                    case TestCommandWave.PositionSine:
                        HideProperties(nameof(Speed), nameof(StepwiseTime), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(Frequency));
                        ChangePropertiesRange(nameof(TravelDistance), false, -1000000000,
                            1000000000);
                        break;
                    case TestCommandWave.PositionStepwise:
                        HideProperties(nameof(Speed), nameof(Frequency), nameof(AcceleratedSpeed));
                        ShowProperties(nameof(StepwiseTime));
                        ChangePropertiesRange(nameof(TravelDistance), true, -1000000000, 1000000000);
                        // In PositionStepwise, a distance whose magnitude exceeds 32767 is
                        // replaced by 10000 with the same sign. Examples: 50000 becomes 10000,
                        // -40000 becomes -10000, and 20000 stays as it is.
                        TravelDistance = Math.Abs(TravelDistance) > 32767
                            ? 10000 * (TravelDistance > 0 ? 1 : -1)
                            : TravelDistance;
                        break;
                    case TestCommandWave.SpeedTrapezoid:
                        HideProperties(nameof(Frequency), nameof(StepwiseTime));
                        ShowProperties(nameof(Speed), nameof(AcceleratedSpeed));
                        ChangePropertiesRange(nameof(TravelDistance), false, -1000000000,
                            1000000000);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                OnPropertyChanged(nameof(TestCommandWaveType));
            }
        }

        /// <summary>
        /// Sent to the drive as two 16-bit words by WriteTestParametersAsync and rebuilt from them
        /// by ReadTestParametersAsync. ChangePropertiesRange rewrites its Range and description
        /// attributes, and the setter applies no range check.
        /// </summary>
        [Browsable(true)]
        [LocalizableCategory(typeof(Resources), nameof(Resources.TestParameters))]
        [LocalizableDisplayName(typeof(Resources), nameof(Resources.TravelDistance))]
        [LocalizableDescription(typeof(Resources), nameof(Resources.TravelDistanceDescription))]
        [PropertyOrder(0)]
        [DefaultValue(10000)]
        [Range(-1000000000, 1000000000)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        public int TravelDistance
        {
            get { return _travelDistance; }
            set
            {
                _travelDistance = value;

                OnPropertyChanged(nameof(TravelDistance));
            }
        }

        /// <summary>
        /// Gets the x axis <see cref="OxyPlot.Axes.Axis"/>.
        /// </summary>
        [Browsable(false)]
        public Axis XAxis
        {
            get
            {
                // Looked up by key on each access, like the Y axis properties. Reset gives this
                // axis the title Time and the unit Millisecond, and the tracker strings reuse that
                // unit.
                if (PlotModel.Axes.FirstOrDefault(a => a.Key == XAxisKey) is Axis axis)
                {
                    return axis;
                }

                throw new KeyNotFoundException("Cannot find x axis.");
            }
        }

        #endregion 属性

        #region 方法


        /// <summary>
        /// Reset this instance.
        /// </summary>
        public void Reset()
        {
            // Builds a fresh black-background PlotModel. It has a bottom time axis, a left and a
            // right Y axis, and per Y axis a solid series followed by a dotted series, which the
            // First and Second series properties rely on.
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
                LegendFontWeight = 800.0
            };

            // MaximumRange and MinimumRange bound how far the time axis can be zoomed: its visible
            // span stays between 0.1 and 1,000,000.
            plotModel.Axes.Add(new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                Key = XAxisKey,
                Title = Resources.Time,
                Unit = Resources.Millisecond,
                MaximumRange = Math.Pow(10.0, 6.0),
                MinimumRange = Math.Pow(10.0, -1.0),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800.0,
                FontWeight = 800.0
            });
            // The Y axes allow visible spans from 0.1 up to 1e20.
            plotModel.Axes.Add(new LinearAxis()
            {
                Position = AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                Key = LeftYAxisKey,
                Angle = -90,
                MaximumRange = Math.Pow(10.0, 20.0),
                MinimumRange = Math.Pow(10.0, -1.0),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800.0,
                FontWeight = 800.0
            });
            plotModel.Axes.Add(new LinearAxis()
            {
                Position = AxisPosition.Right,
                MajorGridlineStyle = LineStyle.Solid,
                Key = RightYAxisKey,
                Angle = -90,
                MaximumRange = Math.Pow(10.0, 20.0),
                MinimumRange = Math.Pow(10.0, -1.0),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800.0,
                FontWeight = 800.0
            });
            // Order within each axis key matters: the series added first is found by the First
            // lookup, and the one added last, dotted, is found by the Second lookup.
            plotModel.Series.Add(new LineSeries()
            {
                XAxisKey = XAxisKey,
                YAxisKey = LeftYAxisKey
            });
            plotModel.Series.Add(new LineSeries()
            {
                XAxisKey = XAxisKey,
                YAxisKey = LeftYAxisKey,
                LineStyle = LineStyle.Dot
            });

            plotModel.Series.Add(new LineSeries()
            {
                XAxisKey = XAxisKey,
                YAxisKey = RightYAxisKey
            });
            plotModel.Series.Add(new LineSeries()
            {
                XAxisKey = XAxisKey,
                YAxisKey = RightYAxisKey,
                LineStyle = LineStyle.Dot
            });
            // The new model must be in place before the setters below run, since they look up axes
            // and series in it.
            PlotModel = plotModel;

            // The remembered ruler axes belong to the discarded model. Clearing them first means
            // SetAxisTitleAndUnit finds no old selection and picks index 0.
            RulerYAxises.Clear();
            // Left is set before right. Setting RightSampleType to Position then sets
            // LeftSampleType to Velocity again, which leaves the pair as Velocity on the left and
            // Position on the right.
            LeftSampleType = (int)SampleType.Velocity;
            RightSampleType = (int)SampleType.Position;
            // Colors need the axes and series, so they come after the PlotModel.
            // Instances.AvailableColors must hold at least two entries.
            LeftLineColor = Instances.AvailableColors[0];
            RightLineColor = Instances.AvailableColors[1];
            // Takes the value of the first item that EnumItem.CreateEnumItems returns for
            // TestCommandWave. The setter also applies that wave's row visibility.
            TestCommandWaveType = EnumItem.CreateEnumItems(typeof(TestCommandWave)).First().Value;
            // The setters store these zeros without any range check.
            TravelDistance = 0;
            RepeatTimes = 0;
            StopTime = 0;
            Speed = 0;
            IsOneWay = false;
            Frequency = 0;
            StepwiseTime = 0;
            AcceleratedSpeed = 0;

            // Started last, after the axes exist, because the loop reads their actual ranges. A
            // later Reset cancels this loop and starts a new one.
            StartMonitorXyRange();
        }

        /// <summary>
        /// Calculates the channels count by sample types.
        /// </summary>
        /// <param name="sampleTypes">The sample types.</param>
        /// <returns>The channels count.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when cannot recognize <see cref="SampleType"/>.</exception>
        public int CalculateChannelsCount(params int[] sampleTypes)
        {
            // Sums a channel count over the given types: Velocity adds 2, Position adds 4, and
            // None and Offset add 0. Example: (Velocity, Position) gives 6. An empty argument list
            // gives 0, and an unknown value throws before anything is returned.
            int result = 0;

            foreach (int i in sampleTypes)
            {
                switch ((SampleType)i)
                {
                    case SampleType.None:
                        break;
                    case SampleType.Offset:
                        break;
                    case SampleType.Velocity:
                        result += 2;
                        break;
                    case SampleType.Position:
                        result += 4;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("sampleType");
                }
            }

            return result;
        }

        /// <summary>
        /// Centers this instance.
        /// </summary>
        public void Center()
        {
            // Setting Minimum and Maximum of every axis, the time axis included, to NaN and
            // resetting it returns the axes to automatic ranging from the data.
            // RefreshXyRangeProperties later copies the new actual ranges into the range
            // properties.
            UpdatePlotProperty(() =>
            {
                foreach (var yAxis in PlotModel.Axes)
                {
                    yAxis.Minimum = double.NaN;
                    yAxis.Maximum = double.NaN;
                    yAxis.Reset();
                }
            });
        }

        /// <summary>
        /// Erases the plot's paint.
        /// </summary>
        public void Erase()
        {
            // Empties every line series, re-centers all axes, then removes annotations. Points are
            // cleared inside UpdatePlotProperty, so the chart redraws empty.
            UpdatePlotProperty(() =>
            {
                PlotModel.Series.ForEach(a => (a as LineSeries)?.Points.Clear());
            });
            Center();
            PlotModel.Annotations.Clear();
        }

        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        public async Task InitializeParametersAsync()
        {
            // Only loads the servo parameter definitions. It must complete before the read and
            // write methods, which dereference Pn101 to Pn127.
            await InitializeServoParametersAsync();
        }

        /// <summary>
        /// Reads the parameters asynchronously.
        /// </summary>
        public async Task ReadParametersAsync()
        {
            // The wave is read first, because its setter may change TravelDistance in
            // PositionStepwise; the test parameter read that follows then overwrites
            // TravelDistance with the drive's value. An IOException from any step is rethrown and
            // stops the remaining reads.
            await ReadTestCommandWaveAsync();
            await ReadTestParametersAsync();
            await ReadServoParametersAsync();
        }

        public void Start()
        {
            // IsBusy also sets the device's IsSampling flag. Erase then removes the previous
            // traces and annotations before new data arrives.
            IsBusy = true;
            Erase();
        }

        public void Stop()
        {
            // After sampling ends, the plotted points are copied and tagged with the current
            // sample types, so the type setters can restore them.
            IsBusy = false;
            BackupChannelPoints();
        }

        /// <summary>
        /// Writes the parameters asynchronously.
        /// </summary>
        public async Task WriteParametersAsync()
        {
            // Writes go one register at a time in this order. An IOException from any step is
            // logged and rethrown, so earlier steps stay written and later ones are not sent.
            await WriteTestCommandWaveAsync();
            await WriteTestParametersAsync();
            await WriteServoParametersAsync();
            await WriteSampleTypesAsync();
        }

        private void CheckAxisValueRange(ref double axisValue)
        {
            // ulong.MaxValue is compared as a double, about 1.8e19, so any value with a larger
            // magnitude is clamped to that size with its sign kept. NaN fails the comparison and
            // passes through unchanged.
            ulong maximum = ulong.MaxValue;
            int sign = axisValue < 0 ? -1 : 1;
            if (Math.Abs(axisValue) > maximum)
            {
                axisValue = sign < 0 ? -1.0 * maximum : maximum;
            }
        }

        private void HideProperties(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                SetPropertyIsVisible(propertyName, false);
            }
        }

        /// <summary>
        /// Fetches the definitions of parameters 101–106, 111–114 and 127 one after another for the
        /// current device's servo number, which is null when there is no current device. Display
        /// names and descriptions are written into the attributes before the properties are set and
        /// before PropertyGridPropertiesChanged is raised, so the grid reads the new text when it
        /// refreshes.
        /// </summary>
        private async Task InitializeServoParametersAsync()
        {
            var pn101 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 101);
            var pn102 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 102);
            var pn103 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 103);
            var pn104 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 104);
            var pn105 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 105);
            var pn106 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 106);
            var pn111 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 111);
            var pn112 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 112);
            var pn113 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 113);
            var pn114 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 114);
            var pn127 = await ParametersProvider.GetParameterAsync(Global.Shared.Instances.CurrentDevice?.ServoNumber, 127);

            SetDisplayName(nameof(Pn101), pn101);
            SetDisplayName(nameof(Pn102), pn102);
            SetDisplayName(nameof(Pn103), pn103);
            SetDisplayName(nameof(Pn104), pn104);
            SetDisplayName(nameof(Pn105), pn105);
            SetDisplayName(nameof(Pn106), pn106);
            SetDisplayName(nameof(Pn111), pn111);
            SetDisplayName(nameof(Pn112), pn112);
            SetDisplayName(nameof(Pn113), pn113);
            SetDisplayName(nameof(Pn114), pn114);
            SetDisplayName(nameof(Pn127), pn127);

            SetDescription(nameof(Pn101), pn101);
            SetDescription(nameof(Pn102), pn102);
            SetDescription(nameof(Pn103), pn103);
            SetDescription(nameof(Pn104), pn104);
            SetDescription(nameof(Pn105), pn105);
            SetDescription(nameof(Pn106), pn106);
            SetDescription(nameof(Pn111), pn111);
            SetDescription(nameof(Pn112), pn112);
            SetDescription(nameof(Pn113), pn113);
            SetDescription(nameof(Pn114), pn114);
            SetDescription(nameof(Pn127), pn127);

            Pn101 = pn101;
            Pn102 = pn102;
            Pn103 = pn103;
            Pn104 = pn104;
            Pn105 = pn105;
            Pn106 = pn106;
            Pn111 = pn111;
            Pn112 = pn112;
            Pn113 = pn113;
            Pn114 = pn114;
            Pn127 = pn127;

            // Lets listeners rebuild the grid so the rewritten display names and descriptions
            // appear.
            UpdatePropertyGridProperties();
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raised on the calling thread; RefreshXyRangeProperties calls this from the monitor
            // task, which runs on a thread-pool thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BackupChannelPoints()
        {
            // Each series is tagged with the sample type it was recorded under, and its points are
            // copied into a list owned by this class, so the copy outlives the clearing done by
            // the type setters. Each list is cleared first, so only the most recent run is kept.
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

        private async Task ReadServoParametersAsync()
        {
            try
            {
                // The addresses are read in one call, and the code takes the values to be in
                // address order: values[0] goes to Pn101 and values[10] to Pn127. The address
                // array and the assignments below must keep the same order.
                uint[] addresses =
                {
                    (uint)Pn101.Address, (uint)Pn102.Address, (uint)Pn103.Address, (uint)Pn104.Address,
                    (uint)Pn105.Address, (uint)Pn106.Address, (uint)Pn111.Address, (uint)Pn112.Address,
                    (uint)Pn113.Address, (uint)Pn114.Address, (uint)Pn127.Address
                };
                var values = await Instances.Adapter.ReadAsync(addresses);
                if (values != null)
                {
                    Pn101.Value = values[0];
                    Pn102.Value = values[1];
                    Pn103.Value = values[2];
                    Pn104.Value = values[3];
                    Pn105.Value = values[4];
                    Pn106.Value = values[5];
                    Pn111.Value = values[6];
                    Pn112.Value = values[7];
                    Pn113.Value = values[8];
                    Pn114.Value = values[9];
                    Pn127.Value = values[10];
                }
                else
                {
                    // A null result becomes an IOException, so it goes through the same
                    // log-and-rethrow path as a transport failure.
                    throw new IOException();
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read servo parameters.");
                // A bare throw keeps the original exception and stack for the caller after
                // logging.
                throw;
            }
        }

        private async Task ReadTestCommandWaveAsync()
        {
            try
            {
                // The value read goes through the TestCommandWaveType setter, which also updates
                // which grid rows are visible.
                int value = await Instances.Adapter.ReadAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_TestCommandWaveCommand.Address);
                TestCommandWaveType = value;
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read test command wave.");
                throw;
            }
        }

        private async Task ReadTestParametersAsync()
        {
            try
            {
                // The order of these addresses fixes the index used for each value below. The
                // distance uses two registers, high word first.
                uint[] addresses =
                {
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                        .ManualParametersTuning_TravelDistanceHighOrderCommand.Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                        .ManualParametersTuning_TravelDistanceLowOrderCommand.Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SpeedCommand
                        .Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                        .ManualParametersTuning_AcceleratedSpeedCommand.Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_FrequencyCommand
                        .Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_RepeatTimesCommand
                        .Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                        .ManualParametersTuning_StepwiseTimeCommand.Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_StopTimeCommand
                        .Address,
                    Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_IsOneWayCommand
                        .Address
                };
                var values = await Instances.Adapter.ReadAsync(addresses);
                if (values != null)
                {
                    // Both 16-bit words are cast to ushort and passed to Methods.CombineTwo16Bits,
                    // high word first, to rebuild the 32-bit distance.
                    TravelDistance = Methods.CombineTwo16Bits((ushort)values[0], (ushort)values[1]);
                    Speed = values[2];
                    AcceleratedSpeed = values[3];
                    Frequency = values[4];
                    RepeatTimes = values[5];
                    StepwiseTime = values[6];
                    StopTime = values[7];
                    // Only 1 gives true; 0 or any other value gives false.
                    IsOneWay = values[8] == 1;
                }
                else
                {
                    throw new IOException();
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read test parameters.");
                throw;
            }
        }

        private void RefreshPlot()
        {
            // InvalidatePlot(true) makes OxyPlot update its data as well as redraw, so changed
            // points and axis settings both show.
            PlotModel.InvalidatePlot(true);
        }

        private void SetAxisTitleAndUnit()
        {
            // The old selection's position is remembered before the list is rebuilt, so the same
            // slot stays selected when it still exists. Example: with the right axis selected at
            // index 1, switching the right type to None leaves a list holding only the left axis.
            // Index 1 is then out of range, and the selection falls back to index 0.
            int selectedRulerYAxisIndex = RulerYAxises.IndexOf(SelectedRulerYAxis);
            RulerYAxises.Clear();

            // The left axis supports only Velocity and Position here; any other type throws, and
            // its items source does not offer Offset or None.
            switch ((SampleType)LeftSampleType)
            {
                case SampleType.Velocity:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = Resources.VelocityAxisTitle;
                        LeftYAxis.Unit = Resources.VelocityUnit;
                        RulerYAxises.Add(LeftYAxis);

                        LeftFirstLineSeries.Title = Resources.SpeedFeedback;
                        LeftSecondLineSeries.Title = Resources.SpeedSetting;

                        // OxyPlot fills {1} with the X axis title, {2} with the X value and {4}
                        // with the Y value. Both values show two decimals, each followed by its
                        // axis unit, with the value label on a second line.
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedFeedback + ": {4:0.00} " +
                            LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedSetting + ": {4:0.00} " +
                            LeftYAxis.Unit;
                    });
                    break;
                case SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = Resources.PositionAxisTitle;
                        LeftYAxis.Unit = Resources.PositionUnit;
                        RulerYAxises.Add(LeftYAxis);

                        LeftFirstLineSeries.Title = Resources.PositionFeedback;
                        LeftSecondLineSeries.Title = Resources.PositionSetting;
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionFeedback + ": {4:0.00} " +
                            LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionSetting + ": {4:0.00} " +
                            LeftYAxis.Unit;
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch ((SampleType)RightSampleType)
            {
                // None hides the right axis and both right series and adds no ruler axis.
                case SampleType.None:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = false;
                        RightFirstLineSeries.IsVisible = false;
                        RightSecondLineSeries.IsVisible = false;
                    });
                    break;
                case SampleType.Velocity:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = true;
                        RightYAxis.Title = Resources.VelocityAxisTitle;
                        RightYAxis.Unit = Resources.VelocityUnit;
                        RulerYAxises.Add(RightYAxis);

                        RightFirstLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = Resources.SpeedFeedback;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedFeedback + ": {4:0.00} " +
                            RightYAxis.Unit;

                        RightSecondLineSeries.IsVisible = true;
                        RightSecondLineSeries.Title = Resources.SpeedSetting;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedSetting + ": {4:0.00} " +
                            RightYAxis.Unit;
                    });
                    break;
                case SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.IsAxisVisible = true;
                        RightYAxis.Title = Resources.PositionAxisTitle;
                        RightYAxis.Unit = Resources.PositionUnit;
                        RulerYAxises.Add(RightYAxis);

                        RightFirstLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = Resources.PositionFeedback;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionFeedback + ": {4:0.00} " +
                            RightYAxis.Unit;

                        RightSecondLineSeries.IsVisible = true;
                        RightSecondLineSeries.Title = Resources.PositionSetting;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionSetting + ": {4:0.00} " +
                            RightYAxis.Unit;
                    });
                    break;
                // Offset shows only the first right series. Its title and the axis title depend on
                // whether the left axis plots velocity or position.
                case SampleType.Offset:
                    switch ((SampleType)LeftSampleType)
                    {
                        case SampleType.Velocity:
                            UpdatePlotProperty(() =>
                            {
                                RightYAxis.IsAxisVisible = true;
                                RightYAxis.Title = Resources.VelocityOffset;
                                RightYAxis.Unit = Resources.VelocityUnit;
                                RulerYAxises.Add(RightYAxis);

                                RightFirstLineSeries.IsVisible = true;
                                RightFirstLineSeries.Title = Resources.VelocityOffset;
                                RightFirstLineSeries.TrackerFormatString =
                                    "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.VelocityOffset + ": {4:0.00} " +
                                    RightYAxis.Unit;

                                RightSecondLineSeries.IsVisible = false;
                            });
                            break;
                        case SampleType.Position:
                            UpdatePlotProperty(() =>
                            {
                                RightYAxis.IsAxisVisible = true;
                                RightYAxis.Title = Resources.PositionOffset;
                                RightYAxis.Unit = Resources.VelocityUnit;
                                RulerYAxises.Add(RightYAxis);

                                RightFirstLineSeries.IsVisible = true;
                                RightFirstLineSeries.Title = Resources.PositionOffset;
                                RightFirstLineSeries.TrackerFormatString =
                                    "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionOffset + ": {4:0.00} " +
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

            // With no ruler axis, the selection is cleared instead of indexing an empty list.
            if (RulerYAxises.Count == 0)
            {
                SelectedRulerYAxis = null;
                return;
            }

            if (selectedRulerYAxisIndex < 0 || selectedRulerYAxisIndex >= RulerYAxises.Count)
            {
                selectedRulerYAxisIndex = 0;
            }

            SelectedRulerYAxis = RulerYAxises[selectedRulerYAxisIndex];
        }

        /// <summary>
        /// Through Methods.SetField, writes into the description field of the property's
        /// DescriptionAttribute. The text is the parameter's description followed by a line built
        /// from Resources.TheRangeIs with the parameter's minimum and maximum. A null parameter
        /// leaves the attribute unchanged.
        /// </summary>
        private void SetDescription(string propertyName, Parameter parameter)
        {
            if (parameter == null) return;
            var targetProperty = Methods.GetProperty(GetType(), propertyName);
            var attribute = Methods.GetAttribute<DescriptionAttribute>(targetProperty);
            Methods.SetField(attribute, "description",
                $"{parameter.Description}\n{string.Format(Resources.TheRangeIs, parameter.MinValue, parameter.MaxValue)}");
        }

        /// <summary>
        /// Builds the label from the parameter's Name and appends the unit in parentheses when
        /// there is one: Name Gain with Unit ms gives Gain(ms), and with no unit just Gain. The
        /// label is stored through Methods.SetField in the _displayName field of the property's
        /// DisplayNameAttribute. A null parameter leaves the attribute unchanged.
        /// </summary>
        private void SetDisplayName(string propertyName, Parameter parameter)
        {
            if (parameter == null) return;
            string displayName = parameter.Name;
            if (!string.IsNullOrEmpty(parameter.Unit))
            {
                displayName += $"({parameter.Unit})";
            }
            var targetProperty = Methods.GetProperty(GetType(), propertyName);
            var attribute = Methods.GetAttribute<DisplayNameAttribute>(targetProperty);
            Methods.SetField(attribute, "_displayName", displayName);
        }

        /// <summary>
        /// Finds the descriptor by name among this instance's TypeDescriptor properties and sets
        /// the private browsable field of its BrowsableAttribute through reflection. A descriptor
        /// with no BrowsableAttribute, or a field that cannot be found, is left unchanged.
        /// </summary>
        private void SetPropertyIsVisible(string propertyName, bool isVisible)
        {
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this))
            {
                if (descriptor.Name != propertyName) continue;
                if (descriptor.Attributes[typeof(BrowsableAttribute)] is BrowsableAttribute attribute)
                {
                    attribute.GetType()
                        .GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic)
                        ?.SetValue(attribute, isVisible);
                }
            }
        }

        /// <summary>
        /// Replaces the item list type on the named property's ItemsSourceAttribute; LeftSampleType
        /// uses this to change the choices offered for RightSampleType. If the property or the
        /// attribute is missing, nothing happens.
        /// </summary>
        private void SetPropertyWithItemsSourceType(string propertyName, Type itemsSourceType)
        {
            var property = Methods.GetProperty(GetType(), propertyName);
            if (property != null)
            {
                var afterItemsSourceTypeAttribute = Methods.GetAttribute<ItemsSourceAttribute>(property);
                if (afterItemsSourceTypeAttribute != null)
                {
                    afterItemsSourceTypeAttribute.Type = itemsSourceType;
                }
            }
        }

        private void ShowProperties(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                SetPropertyIsVisible(propertyName, true);
            }
        }

        /// <summary>
        /// For the named property, writes the new Minimum and Maximum into its RangeAttribute
        /// through reflection. Through the non-public DescriptionValue property, it also swaps its
        /// LocalizableDescriptionAttribute text between the position-step description and the
        /// general travel distance description.
        /// </summary>
        private void ChangePropertiesRange(string propertyName, bool isPostionStep, int minimum, int maximum)
        {
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this))
            {
                if (descriptor.Name != propertyName) continue;
                if (descriptor.Attributes[typeof(RangeAttribute)] is RangeAttribute rangeAttribute)
                {
                    var minimumProperty = rangeAttribute.GetType().GetProperty(nameof(RangeAttribute.Minimum));
                    var maximumProperty = rangeAttribute.GetType().GetProperty(nameof(RangeAttribute.Maximum));
                    minimumProperty?.SetValue(rangeAttribute, minimum);
                    maximumProperty?.SetValue(rangeAttribute, maximum);
                }

                if (descriptor.Attributes[typeof(LocalizableDescriptionAttribute)] is LocalizableDescriptionAttribute
                    localizableDescriptionAttribute)
                {
                    localizableDescriptionAttribute.GetType().GetProperty("DescriptionValue",
                            BindingFlags.Instance | BindingFlags.NonPublic)
                        ?.SetValue(localizableDescriptionAttribute,
                            isPostionStep
                                ? Resources.TravelDistanceDescriptionForPositionStep
                                : Resources.TravelDistanceDescription);
                }
            }
        }

        /// <summary>
        /// Plot changes go through here so the chart redraws right after each change. The action
        /// runs synchronously on the calling thread.
        /// </summary>
        private void UpdatePlotProperty(Action action)
        {
            action.Invoke();

            RefreshPlot();
        }

        /// <summary>
        /// Builds register writes for the four oscilloscope sample slots. Slots 0 and 1 get the
        /// feedback and setting quantities of the left type, and slots 2 and 3 those of the right
        /// type; Offset or None write 0 to slots 2 and 3. The value written is the address of the
        /// quantity to sample, cast to int.
        /// </summary>
        private async Task WriteSampleTypesAsync()
        {
            var list = new List<Tuple<uint, int>>();

            switch ((SampleType)LeftSampleType)
            {
                case SampleType.Velocity:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SampleVelocityFeedbackCommand.Address),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SampleVelocitySettingCommand.Address)
                    });
                    break;
                case SampleType.Position:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SamplePositionFeedbackCommand.Address),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SamplePositionSettingCommand.Address)
                    });
                    break;
                default:
                    // A left type other than Velocity or Position is logged and turned into an
                    // IOException before any register is written.
                    Logger.Error("Not support left sample type {0}.", LeftSampleType);
                    throw new IOException();
            }

            switch ((SampleType)RightSampleType)
            {
                case SampleType.Velocity:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SampleVelocityFeedbackCommand.Address),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SampleVelocitySettingCommand.Address)
                    });
                    break;
                case SampleType.Position:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SamplePositionFeedbackCommand.Address),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command
                                .Address,
                            (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                                .ManualParametersTuning_SamplePositionSettingCommand.Address)
                    });
                    break;
                case SampleType.Offset:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command
                                .Address, 0),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command
                                .Address, 0)
                    });
                    break;
                case SampleType.None:
                    list.AddRange(new[]
                    {
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command
                                .Address, 0),
                        Tuple.Create(
                            Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command
                                .Address, 0)
                    });
                    break;
                default:
                    Logger.Error("Not support left sample type {0}.", LeftSampleType);
                    throw new IOException();
            }

            try
            {
                // Written one at a time in list order, so a failure leaves earlier slots already
                // written.
                foreach (var tuple in list)
                {
                    await Instances.Adapter.WriteAsync(tuple.Item1, tuple.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write sample type.");
                throw;
            }
        }

        private async Task WriteServoParametersAsync()
        {
            // All eleven values must be set before anything is sent. A single null value logs an
            // error and throws IOException outside the try, so it is logged once and no parameter
            // is written.
            if (Pn101.Value == null || Pn102.Value == null || Pn103.Value == null || Pn104.Value == null ||
                Pn105.Value == null || Pn106.Value == null || Pn111.Value == null || Pn112.Value == null ||
                Pn113.Value == null ||
                Pn114.Value == null || Pn127.Value == null)
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }

            // Each parameter's own address is paired with its value, and the writes follow this
            // list's order.
            var list = new List<Tuple<uint, int>>()
            {
                Tuple.Create((uint)Pn101.Address, Pn101.Value.Value),
                Tuple.Create((uint)Pn102.Address, Pn102.Value.Value),
                Tuple.Create((uint)Pn103.Address, Pn103.Value.Value),
                Tuple.Create((uint)Pn104.Address, Pn104.Value.Value),
                Tuple.Create((uint)Pn105.Address, Pn105.Value.Value),
                Tuple.Create((uint)Pn106.Address, Pn106.Value.Value),
                Tuple.Create((uint)Pn111.Address, Pn111.Value.Value),
                Tuple.Create((uint)Pn112.Address, Pn112.Value.Value),
                Tuple.Create((uint)Pn113.Address, Pn113.Value.Value),
                Tuple.Create((uint)Pn114.Address, Pn114.Value.Value),
                Tuple.Create((uint)Pn127.Address, Pn127.Value.Value)
            };
            try
            {
                foreach (var tuple in list)
                {
                    await Instances.Adapter.WriteAsync(tuple.Item1, tuple.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write servo parameters.");
                throw;
            }
        }

        /// <summary>
        /// Cancels and disposes the token of any earlier loop, then starts a new loop with a fresh
        /// token. The loop runs on the thread pool, calls RefreshXyRangeProperties every 100 ms,
        /// and ends when Task.Delay observes the cancellation and throws.
        /// </summary>
        private void StartMonitorXyRange()
        {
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
        /// Copies each axis's actual range, as OxyPlot last computed it after zoom, pan or
        /// auto-ranging, straight into the backing fields. Going around the setters means the axes
        /// are not written back and reset. Values are rounded to two decimals, and a change is
        /// reported only above 0.001, which after rounding means at least 0.01. Example: an actual
        /// minimum of 3.14159 becomes 3.14, and no event is raised if the field already holds 3.14.
        /// </summary>
        private void RefreshXyRangeProperties()
        {
            var x = Math.Round(XAxis.ActualMinimum, 2);
            if (Math.Abs(x - _minimumX) > 0.001)
            {
                _minimumX = x;
                OnPropertyChanged(nameof(MinimumX));
            }

            x = Math.Round(XAxis.ActualMaximum, 2);
            if (Math.Abs(x - _maximumX) > 0.001)
            {
                _maximumX = x;
                OnPropertyChanged(nameof(MaximumX));
            }

            x = Math.Round(LeftYAxis.ActualMinimum, 2);
            if (Math.Abs(x - _leftMinimumY) > 0.001)
            {
                _leftMinimumY = x;
                OnPropertyChanged(nameof(LeftMinimumY));
            }

            x = Math.Round(LeftYAxis.ActualMaximum, 2);
            if (Math.Abs(x - _leftMaximumY) > 0.001)
            {
                _leftMaximumY = x;
                OnPropertyChanged(nameof(LeftMaximumY));
            }

            x = Math.Round(RightYAxis.ActualMinimum, 2);
            if (Math.Abs(x - _rightMinimumY) > 0.001)
            {
                _rightMinimumY = x;
                OnPropertyChanged(nameof(RightMinimumY));
            }

            x = Math.Round(RightYAxis.ActualMaximum, 2);
            if (Math.Abs(x - _rightMaximumY) > 0.001)
            {
                _rightMaximumY = x;
                OnPropertyChanged(nameof(RightMaximumY));
            }
        }

        private async Task WriteTestCommandWaveAsync()
        {
            try
            {
                // Sends the wave type as its integer value to the wave command register.
                await Instances.Adapter.WriteAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_TestCommandWaveCommand
                    .Address, TestCommandWaveType);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write test command wave.");
                throw;
            }
        }

        private async Task WriteTestParametersAsync()
        {
            // The distance is cast to uint and split into high and low 16-bit words by
            // Methods.GetHigh16Bit and GetLow16Bit. In C#'s default unchecked context a negative
            // distance keeps its two's-complement bits; for example, -1 becomes 0xFFFFFFFF.
            // ReadTestParametersAsync rebuilds the distance from the same two registers.
            var list = new List<Tuple<uint, int>>
            {
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_TravelDistanceHighOrderCommand.Address,
                    (int)Methods.GetHigh16Bit((uint)TravelDistance)),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_TravelDistanceLowOrderCommand.Address,
                    (int)Methods.GetLow16Bit((uint)TravelDistance)),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_SpeedCommand.Address, Speed),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_AcceleratedSpeedCommand.Address, AcceleratedSpeed),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_FrequencyCommand.Address, Frequency),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_RepeatTimesCommand.Address, RepeatTimes),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_StepwiseTimeCommand.Address, StepwiseTime),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_StopTimeCommand.Address, StopTime),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses
                    .ManualParametersTuning_IsOneWayCommand.Address, IsOneWay ? 1 : 0),
            };

            try
            {
                // Written one register at a time in list order; an IOException stops the remaining
                // writes and is rethrown after logging.
                foreach (var tuple in list)
                {
                    await Instances.Adapter.WriteAsync(tuple.Item1, tuple.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write test parameters.");
                throw;
            }
        }

        private void UpdatePropertyGridProperties()
        {
            // Raised by InitializeServoParametersAsync once the Pn attributes and values are in
            // place.
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion 方法
    }
}
