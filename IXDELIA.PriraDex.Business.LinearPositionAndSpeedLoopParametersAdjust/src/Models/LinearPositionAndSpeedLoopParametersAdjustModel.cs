/*
 * Holds the servo parameters and the oscilloscope chart behind a property-grid view, and moves
 * parameter values between that view and the device through Instances.Adapter. Reset must run
 * first: it builds the PlotModel with one X axis and two Y axes carrying two line series each, and
 * starts a 100 ms poll that copies the visible axis ranges back into the grid properties.
 * InitializeParametersAsync loads the Pn parameters and rewrites their grid labels, which
 * ReadParametersAsync and WriteTestAndServoParametersAsync then depend on. Start clears the chart
 * and flags sampling. Stop snapshots every series, tagged with its sample type, so a later
 * sample-type switch can restore matching curves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Annotations;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ItemsSources;
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Properties;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using PlotModel = OxyPlot.PlotModel;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Models
{
    /// <summary>
    /// Gives the grid categories a fixed display order by index, from ControlMode at 0 to RightAxis
    /// at 5, instead of alphabetical order; the category keys must match those used in the
    /// LocalizableCategory attributes on the properties below.
    /// </summary>
    [LocalizableCategoryOrder(typeof(Resources), "ControlMode", 0)]
    [LocalizableCategoryOrder(typeof(Resources), "TestParameters", 1)]
    [LocalizableCategoryOrder(typeof(Resources), "ServoParameters", 2)]
    [LocalizableCategoryOrder(typeof(Resources), "XAxis", 3)]
    [LocalizableCategoryOrder(typeof(Resources), "LeftAxis", 4)]
    [LocalizableCategoryOrder(typeof(Resources), "RightAxis", 5)]
    public sealed class LinearPositionAndSpeedLoopParametersAdjustModel : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from UpdatePropertyGridProperties, after parameter initialization has
        /// rewritten the DisplayName and Description attribute texts, so subscribers can rebuild
        /// the grid with the new labels.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        #endregion

        #region Fields

        /// <summary>
        /// These keys bind series to axes: Reset puts them on the axes and on each series'
        /// XAxisKey/YAxisKey, and every axis and series getter below finds its target by comparing
        /// against them.
        /// </summary>
        private const string LeftYAxisKey = "LeftYAxis";
        private const string RightYAxisKey = "RightYAxis";
        private const string XAxisKey = "XAxis";

        private static readonly Logger Logger=LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created up front so the first StartMonitorXyRange call can cancel and dispose it without
        /// a null check; each later call replaces it with a fresh source.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private string _busyHeader;
        private bool _isBusy;
        /// <summary>
        /// The six range fields are written both by their property setters, which also move the
        /// plot axes, and directly by RefreshXyRangeProperties, which only mirrors the axes and
        /// raises PropertyChanged.
        /// </summary>
        private double _leftMaximumY;
        private double _leftMinimumY;
        private int _leftSampleType;
        private double _maximumX;
        private double _minimumX;
        private PlotModel _plotModel;
        private Parameter _pn140;
        private Parameter _pn141;
        private Parameter _pn142;
        private Parameter _pn143;
        private Parameter _pn100S1;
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
        private double _rightMaximumY;
        private double _rightMinimumY;
        private int _rightSampleType;
        private bool _showTooltip;
        private bool _showDataPoints;
        private bool _isParametersReady;
        private int _selectedControlMode;

        /// <summary>
        /// The four backup lists receive each series' points in BackupChannelPoints when sampling
        /// stops; the sample-type setters copy them back only when the series Tag still matches the
        /// chosen type.
        /// </summary>
        private List<DataPoint> _backupLeftFirstLinePoints = new List<DataPoint>();

        private List<DataPoint> _backupLeftSecondLinePoints = new List<DataPoint>();

        private List<DataPoint> _backupRightFirstLinePoints = new List<DataPoint>();

        private List<DataPoint> _backupRightSecondLinePoints = new List<DataPoint>();

        #endregion

        #region Public Properties

        [Browsable(false)]
        public bool IsParametersReady
        {
            get => _isParametersReady;
            set
            {
                _isParametersReady = value;
                OnPropertyChanged(nameof(IsParametersReady));
            }
        }

        /// <summary>
        /// RefreshProperties.All makes the property grid re-query every property after a change;
        /// the setter itself only stores the value and notifies.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [LocalizableCategory(typeof(Resources), "ControlMode")]
        [LocalizableDisplayName(typeof(Resources), "SampleType")]
        [PropertyOrder(0)]
        [ItemsSource(typeof(ControlModeTypeItemsSource))]
        public int SelectedControlMode
        {
            get { return _selectedControlMode; }
            set
            {
                _selectedControlMode = value;
                OnPropertyChanged(nameof(SelectedControlMode));
            }
        }

        /// <summary>
        /// DisplayName and Description start empty and get their text at runtime from
        /// SetDisplayName and SetDescription, which write into these attribute instances;
        /// PropertyOrder uses the parameter number, so entries sort numerically within their
        /// category.
        /// </summary>
        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(140)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn140
        {
            get => _pn140;
            set
            {
                _pn140 = value;
                OnPropertyChanged(nameof(Pn140));
            }
        }

        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(141)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn141
        {
            get => _pn141;
            set
            {
                _pn141 = value;
                OnPropertyChanged(nameof(Pn141));
            }
        }

        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(142)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn142
        {
            get => _pn142;
            set
            {
                _pn142 = value;
                OnPropertyChanged(nameof(Pn142));
            }
        }

        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(143)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn143
        {
            get => _pn143;
            set
            {
                _pn143 = value;
                OnPropertyChanged(nameof(Pn143));
            }
        }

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
        /// True as soon as any line series holds at least one point. Nothing raises PropertyChanged
        /// for it, so bindings see a new value only when they re-read it. PlotModel must already be
        /// set by Reset.
        /// </summary>
        [Browsable(false)]
        public bool HasDataPoint => PlotModel.Series.Any(
            a =>
            {
                LineSeries lineSeries = a as LineSeries;
                return (a is LineSeries) && lineSeries.Points.Any();
            });

        [Browsable(false)]
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Sampling state is mirrored into the shared device before notification, so
                // Instances.CurrentDevice must be set whenever Start or Stop runs.
                Instances.CurrentDevice.IsSampling = _isBusy;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        [Browsable(false)]
        public LineSeries LeftFirstLineSeries
        {
            get
            {
                // Reset adds two series keyed to the left axis; FirstOrDefault returns the one
                // added first, while LeftSecondLineSeries uses LastOrDefault for the other. A
                // missing series raises KeyNotFoundException instead of returning null.
                var lineSeries =
                    PlotModel.Series.FirstOrDefault(a => (a as LineSeries)?.YAxisKey == LeftYAxisKey) as
                        LineSeries;
                if (lineSeries == null)
                    throw new KeyNotFoundException("Cannot find first left line series.");

                return lineSeries;
            }
        }

        [LocalizableCategory(typeof(Resources), "LeftAxis")]
        [LocalizableDisplayName(typeof(Resources), "MaximumY")]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMaximumY
        {
            get { return _leftMaximumY; }
            set
            {
                // Clamps the new value, then keeps the minimum at least 1 below it through the
                // LeftMinimumY setter. Example: minimum 0 and new maximum 0.5 gives a gap of 0.5,
                // so LeftMinimumY becomes -0.5; that setter accepts it because the gap is now
                // exactly 1.
                _leftMaximumY = value;
                CheckAxisValueRange(ref _leftMaximumY);
                if (_leftMaximumY <= LeftMinimumY || (_leftMaximumY - LeftMinimumY) < 1)
                    LeftMinimumY = _leftMaximumY - 1;

                // Rounding happens after the gap check, so a very small gap can shrink below 1 by
                // up to 0.005 through rounding.
                _leftMaximumY = Math.Round(_leftMaximumY, 2);
                // Both bounds are pushed because the minimum may have just moved; Reset clears any
                // zoom or pan on the axis so the new limits take effect.
                UpdatePlotProperty(() =>
                {
                    LeftYAxis.Maximum = _leftMaximumY;
                    LeftYAxis.Minimum = LeftMinimumY;
                    LeftYAxis.Reset();
                });
                OnPropertyChanged(nameof(LeftMaximumY));
            }
        }

        [LocalizableCategory(typeof(Resources), "LeftAxis")]
        [LocalizableDisplayName(typeof(Resources), "MinimumY")]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double LeftMinimumY
        {
            get { return _leftMinimumY; }
            set
            {
                _leftMinimumY = value;
                CheckAxisValueRange(ref _leftMinimumY);
                // Unlike the maximum setter, this one moves itself rather than the maximum.
                // Example: maximum 10 and new minimum 9.5 leaves a gap of 0.5, so the minimum
                // becomes 9; a new minimum of 12 also becomes 9.
                if (_leftMinimumY >= LeftMaximumY || (LeftMaximumY - _leftMinimumY) < 1)
                    _leftMinimumY = LeftMaximumY - 1;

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

        [RefreshProperties(RefreshProperties.All)]
        [LocalizableCategory(typeof(Resources), "LeftAxis")]
        [LocalizableDisplayName(typeof(Resources), "SampleType")]
        [PropertyOrder(0)]
        [ItemsSource(typeof(SampleTypeItemsSourceWithoutPositionOffset))]
        public int LeftSampleType
        {
            get { return _leftSampleType; }
            set
            {
                _leftSampleType = value;
                // Curves drawn for the previous sample type no longer match the axis, so they are
                // dropped before any backup is considered.
                LeftFirstLineSeries.Points.Clear();
                // Tag holds the boxed sample type written by BackupChannelPoints at the last Stop,
                // so switching away and back to that type restores the captured curve; before any
                // Stop the Tag is null and the series stays empty.
                if (LeftFirstLineSeries?.Tag?.Equals(LeftSampleType) == true)
                    LeftFirstLineSeries.Points.AddRange(_backupLeftFirstLinePoints);

                LeftSecondLineSeries.Points.Clear();
                if (LeftSecondLineSeries?.Tag?.Equals(LeftSampleType) == true)
                    LeftSecondLineSeries.Points.AddRange(_backupLeftSecondLinePoints);

                // Relabels both axes and all four series, so changing the left type also reapplies
                // the right-side titles and visibility.
                SetAxisTitleAndUnit();
                OnPropertyChanged(nameof(LeftSampleType));
            }
        }

        [Browsable(false)]
        public LineSeries LeftSecondLineSeries
        {
            get
            {
                var lineSeries =
                    PlotModel.Series.LastOrDefault(a => (a as LineSeries)?.YAxisKey == LeftYAxisKey) as LineSeries;
                if (lineSeries == null)
                    throw new KeyNotFoundException("Cannot find last left line series.");

                return lineSeries;
            }
        }

        [Browsable(false)]
        public Axis LeftYAxis
        {
            get
            {
                // Axes are matched by Key only, so the position set in Reset does not matter for
                // this lookup.
                var leftYAxis = PlotModel.Axes.FirstOrDefault(a=>a.Key==LeftYAxisKey);
                if (leftYAxis == null)
                    throw new KeyNotFoundException("Cannot find left y axis.");

                return leftYAxis;
            }
        }

        [LocalizableCategory(typeof(Resources), "XAxis")]
        [LocalizableDisplayName(typeof(Resources), "MaximumX")]
        [PropertyOrder(1)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumX
        {
            get { return _maximumX; }
            set
            {
                _maximumX = value;
                CheckAxisValueRange(ref _maximumX);
                // Same clamp, gap and rounding rules as the Y axes. Example: minimum 0 and new
                // maximum -5 fails the check, so MinimumX becomes -6 and the axis shows -6 to -5.
                if (_maximumX <= MinimumX || (_maximumX - MinimumX) < 1)
                    MinimumX = _maximumX - 1;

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

        [LocalizableCategory(typeof(Resources), "XAxis")]
        [LocalizableDisplayName(typeof(Resources), "MinimumX")]
        [PropertyOrder(0)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumX
        {
            get { return _minimumX; }
            set
            {
                _minimumX = value;
                CheckAxisValueRange(ref _minimumX);
                // Example: with MaximumX at 10, setting 20 fails the first test and setting 9.5
                // fails the second; both end at 9.
                if (_minimumX >= MaximumX || (MaximumX - _minimumX) < 1)
                    _minimumX = MaximumX - 1;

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
        /// Reset swaps in a whole new model, and every axis and series getter reads through this
        /// property, so none of them work before the first Reset.
        /// </summary>
        [Browsable(false)]
        public PlotModel PlotModel
        {
            get { return _plotModel; }
            set
            {
                _plotModel = value;
                OnPropertyChanged(nameof(PlotModel));
            }
        }

        /// <summary>
        /// Its value is only one field of a device word: reads extract it with
        /// Methods.GetNumberBit, and writes merge it back with Methods.SetNumberBit.
        /// </summary>
        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(100)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn100S1
        {
            get => _pn100S1;
            set
            {
                _pn100S1 = value;
                OnPropertyChanged(nameof(Pn100S1));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(101)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn101
        {
            get => _pn101;
            set
            {
                _pn101 = value;
                OnPropertyChanged(nameof(Pn101));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(102)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn102
        {
            get => _pn102;
            set
            {
                _pn102 = value;
                OnPropertyChanged(nameof(Pn102));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(103)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn103
        {
            get => _pn103;
            set
            {
                _pn103 = value;
                OnPropertyChanged(nameof(Pn103));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(104)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn104
        {
            get => _pn104;
            set
            {
                _pn104 = value;
                OnPropertyChanged(nameof(Pn104));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(105)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn105
        {
            get => _pn105;
            set
            {
                _pn105 = value;
                OnPropertyChanged(nameof(Pn105));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(106)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn106
        {
            get => _pn106;
            set
            {
                _pn106 = value;
                OnPropertyChanged(nameof(Pn106));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(111)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn111
        {
            get => _pn111;
            set
            {
                _pn111 = value;
                OnPropertyChanged(nameof(Pn111));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(112)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn112
        {
            get => _pn112;
            set
            {
                _pn112 = value;
                OnPropertyChanged(nameof(Pn112));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(113)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn113
        {
            get => _pn113;
            set
            {
                _pn113 = value;
                OnPropertyChanged(nameof(Pn113));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(114)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn114
        {
            get => _pn114;
            set
            {
                _pn114 = value;
                OnPropertyChanged(nameof(Pn114));
            }
        }

        [LocalizableCategory(typeof(Resources), "ServoParameters")]
        [System.ComponentModel.DisplayName]
        [System.ComponentModel.Description]
        [PropertyOrder(127)]
        [System.ComponentModel.Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn127
        {
            get => _pn127;
            set
            {
                _pn127 = value;
                OnPropertyChanged(nameof(Pn127));
            }
        }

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

        [Browsable(false)]
        public LineSeries RightFirstLineSeries
        {
            get
            {
                var lineSeries =
                    PlotModel.Series.FirstOrDefault(a => (a as LineSeries)?.YAxisKey == RightYAxisKey) as
                        LineSeries;
                if (lineSeries == null)
                    throw new KeyNotFoundException("Cannot find first right line series.");

                return lineSeries;
            }
        }

        [LocalizableCategory(typeof(Resources), "RightAxis")]
        [LocalizableDisplayName(typeof(Resources), "MaximumY")]
        [PropertyOrder(3)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMaximumY
        {
            get { return _rightMaximumY; }
            set
            {
                // Same clamp, minimum-gap and rounding sequence as LeftMaximumY, applied to the
                // right axis and its minimum.
                _rightMaximumY = value;
                CheckAxisValueRange(ref _rightMaximumY);
                if (_rightMaximumY <= RightMinimumY || (_rightMaximumY - RightMinimumY) < 1)
                    RightMinimumY = _rightMaximumY - 1;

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

        [LocalizableCategory(typeof(Resources), "RightAxis")]
        [LocalizableDisplayName(typeof(Resources), "MinimumY")]
        [PropertyOrder(2)]
        [DefaultValue(0)]
        [System.ComponentModel.Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double RightMinimumY
        {
            get { return _rightMinimumY; }
            set
            {
                _rightMinimumY = value;
                CheckAxisValueRange(ref _rightMinimumY);
                // Same rule as LeftMinimumY: the minimum is pulled to one below the current
                // maximum when it would reach or come within 1 of it.
                if (_rightMinimumY >= RightMaximumY || (RightMaximumY - _rightMinimumY) < 1)
                    _rightMinimumY = RightMaximumY - 1;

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

        [RefreshProperties(RefreshProperties.All)]
        [LocalizableCategory(typeof(Resources), "RightAxis")]
        [LocalizableDisplayName(typeof(Resources), "SampleType")]
        [PropertyOrder(0)]
        [ItemsSource(typeof(SampleTypeItemsSourceWithoutVelocity))]
        public int RightSampleType
        {
            get { return _rightSampleType; }
            set
            {
                _rightSampleType = value;
                // Same clear-then-restore logic as LeftSampleType, using the right backups; for
                // PositionOffset, SetAxisTitleAndUnit then hides the second right series, though
                // its restored points stay in it.
                RightFirstLineSeries.Points.Clear();
                if (RightFirstLineSeries?.Tag?.Equals(RightSampleType) == true)
                    RightFirstLineSeries.Points.AddRange(_backupRightFirstLinePoints);

                RightSecondLineSeries.Points.Clear();
                if (RightSecondLineSeries?.Tag?.Equals(RightSampleType) == true)
                    RightSecondLineSeries.Points.AddRange(_backupRightSecondLinePoints);

                SetAxisTitleAndUnit();
                OnPropertyChanged(nameof(RightSampleType));
            }
        }

        [Browsable(false)]
        public LineSeries RightSecondLineSeries
        {
            get
            {
                var lineSeries =
                    PlotModel.Series.LastOrDefault(a => (a as LineSeries)?.YAxisKey == RightYAxisKey) as
                        LineSeries;
                if (lineSeries == null)
                    throw new KeyNotFoundException("Cannot find last right line series.");

                return lineSeries;
            }
        }

        [Browsable(false)]
        public Axis RightYAxis
        {
            get
            {
                var rightYAxis = PlotModel.Axes.FirstOrDefault(a=>a.Key==RightYAxisKey);
                if (rightYAxis == null)
                    throw new KeyNotFoundException("Cannot find right y axis.");

                return rightYAxis;
            }
        }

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

        [Browsable(false)]
        public bool ShowDataPoints
        {
            get { return _showDataPoints; }
            set
            {
                _showDataPoints = value;
                OnPropertyChanged(nameof(ShowDataPoints));
            }
        }

        [Browsable(false)]
        public Axis XAxis
        {
            get
            {
                var xAxis = PlotModel.Axes.FirstOrDefault(a=>a.Key==XAxisKey);
                if (xAxis == null)
                    throw new KeyNotFoundException("Cannot find x axis.");

                return xAxis;
            }
        }

        #endregion

        #region Plot Update Methods

        /// <summary>
        /// Every plot change goes through here so the chart is invalidated right after the action
        /// mutates axes or series.
        /// </summary>
        private void UpdatePlotProperty(Action action)
        {
            action.Invoke();
            RefreshPlot();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the chart from scratch, drops all series points and annotations, and resets
        /// both sample types; the parameter fields and backup lists are left as they are.
        /// </summary>
        public void Reset()
        {
            // The legend sits outside the plot area at the top left with items laid out
            // horizontally; fonts come from the shared ConstantValues.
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
                LegendFontWeight = 800
            };
            // The bottom time axis in milliseconds; MaximumRange and MinimumRange bound how far
            // zooming can widen or narrow the visible span, here between 0.1 and 10^6.
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                Key = XAxisKey,
                Title = Resources.Time,
                Unit = Resources.Millisecond,
                MaximumRange = Math.Pow(10, 6),
                MinimumRange = Math.Pow(10, -1),
                TicklineColor = OxyColor.Parse("#C6C6C6"),
                TitleColor = OxyColor.Parse("#C6C6C6"),
                TextColor = OxyColor.Parse("#C6C6C6"),
                MajorGridlineColor = OxyColor.Parse("#282828"),
                TitleFontWeight = 800,
                FontWeight = 800
            });
            // The left Y axis rotates its title by -90 degrees and allows a visible span up to
            // 10^20. Its title and unit stay empty until SetAxisTitleAndUnit runs from the
            // sample-type setters.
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
            // The order of these four Add calls defines first and second per axis: the first two
            // become LeftFirst and LeftSecond, the last two RightFirst and RightSecond.
            plotModel.Series.Add(new LineSeries {XAxisKey = XAxisKey, YAxisKey = LeftYAxisKey, Color = OxyColor.Parse("#FF2195F2")});
            plotModel.Series.Add(new LineSeries {XAxisKey = XAxisKey, YAxisKey = LeftYAxisKey, Color = OxyColor.Parse("#FFF34336")});
            plotModel.Series.Add(new LineSeries {XAxisKey = XAxisKey, YAxisKey = RightYAxisKey, Color = OxyColor.Parse("#FFD68E11")});
            plotModel.Series.Add(new LineSeries {XAxisKey = XAxisKey, YAxisKey = RightYAxisKey, Color = OxyColor.Parse("#FF4CAE50")});
            // PlotModel has to be assigned before the sample types, because their setters look up
            // series and axes through it.
            PlotModel = plotModel;
            LeftSampleType = (int) Enumerations.SampleType.Velocity;
            RightSampleType = (int) Enumerations.SampleType.Position;
            // Every call to Reset stops the previous polling task and starts a new one.
            StartMonitorXyRange();
        }

        /// <summary>
        /// Sums the channels needed for the given sample types: Position costs 4 and every other
        /// known type costs 2. Example: (Velocity, Position) returns 6, and an empty list returns
        /// 0. An unknown value throws before any result is returned.
        /// </summary>
        public int CalculateChannelsCount(params int[] sampleTypes)
        {
            var channelsToSample = 0;
            foreach (var sampleType in sampleTypes)
            {
                switch ((Enumerations.SampleType) sampleType)
                {
                    case Enumerations.SampleType.Velocity: channelsToSample += 2;
                        break;
                    case Enumerations.SampleType.Position: channelsToSample += 4;
                        break;
                    case Enumerations.SampleType.PositionOffset: channelsToSample += 2;
                        break;
                    case Enumerations.SampleType.Current: channelsToSample += 2;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(sampleType));
                }
            }

            return channelsToSample;
        }

        /// <summary>
        /// Setting both limits to NaN hands the range back to OxyPlot's automatic scaling, and
        /// Reset discards user zoom or pan, so every axis fits the data again.
        /// </summary>
        public void Center()
        {
            UpdatePlotProperty(() =>
            {
                foreach (var axis in PlotModel.Axes)
                {
                    axis.Minimum = double.NaN;
                    axis.Maximum = double.NaN;
                    axis.Reset();
                }
            });
        }

        /// <summary>
        /// Clears the visible points on all line series and recenters; the backup lists are
        /// untouched, so a later sample-type switch can still restore data captured at the last
        /// Stop.
        /// </summary>
        public void Erase()
        {
            UpdatePlotProperty(() => PlotModel.Series.ForEach(a => (a as LineSeries)?.Points.Clear()));
            Center();
            PlotModel.Annotations.Clear();
        }

        /// <summary>
        /// Must complete before ReadParametersAsync or the write methods, which dereference the Pn
        /// properties this assigns.
        /// </summary>
        public async Task InitializeParametersAsync()
        {
            await InitializeTestAndServoParametersAsync();
        }

        public async Task ReadParametersAsync()
        {
            await ReadTestAndServoParametersAsync();
        }

        /// <summary>
        /// Raising IsBusy also sets the device's IsSampling flag; the erase removes the previous
        /// run's curves before new data arrives.
        /// </summary>
        public void Start()
        {
            IsBusy = true;
            Erase();
        }

        /// <summary>
        /// The snapshot taken here is what the sample-type setters restore, tagged with the sample
        /// types active at this moment.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
            BackupChannelPoints();
        }

        #endregion

        #region NotifyProperty Methods

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tags each series with its axis's current sample type, then copies its points into the
        /// matching backup list, replacing the previous snapshot.
        /// </summary>
        private void BackupChannelPoints()
        {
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
        /// Clamps the magnitude to ulong.MaxValue, about 1.8e19, while keeping the sign. Example:
        /// -1e25 becomes about -1.8e19 and 500 is unchanged. NaN fails the comparison and passes
        /// through unchanged.
        /// </summary>
        private void CheckAxisValueRange(ref double axisValue)
        {
            const ulong axisMaximum = ulong.MaxValue;
            var sign = axisValue < 0 ? -1 : 1;
            var axisValueAbs = Math.Abs(axisValue);
            if (axisValueAbs > axisMaximum)
                axisValue = sign < 0 ? -1d * axisMaximum : axisMaximum;
        }

        private async Task InitializeTestAndServoParametersAsync()
        {
            // Sixteen sequential lookups; the null-conditional passes a null servo number when no
            // device is selected, and the provider's answer, possibly null, goes to the setters
            // below.
            var pn140 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 140);
            var pn141 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 141);
            var pn142 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 142);
            var pn143 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 143);
            // Only this lookup passes an extra argument, 1, matching the S1 suffix of the property
            // it fills.
            var pn100S1 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 100, 1);
            var pn101 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 101);
            var pn102 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 102);
            var pn103 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 103);
            var pn104 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 104);
            var pn105 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 105);
            var pn106 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 106);
            var pn111 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 111);
            var pn112 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 112);
            var pn113 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 113);
            var pn114 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 114);
            var pn127 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 127);
            // Attribute texts are rewritten before the properties are assigned, so grid refreshes
            // triggered by the property notifications already see the new labels; a null parameter
            // leaves the old text in place.
            SetDisplayName(nameof(Pn140), pn140);
            SetDisplayName(nameof(Pn141), pn141);
            SetDisplayName(nameof(Pn142), pn142);
            SetDisplayName(nameof(Pn143), pn143);
            SetDisplayName(nameof(Pn100S1), pn100S1);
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
            SetDescription(nameof(Pn140), pn140);
            SetDescription(nameof(Pn141), pn141);
            SetDescription(nameof(Pn142), pn142);
            SetDescription(nameof(Pn143), pn143);
            SetDescription(nameof(Pn100S1), pn100S1);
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
            // Each assignment raises PropertyChanged for its own property; the grid-wide refresh
            // follows in one event at the end.
            Pn140 = pn140;
            Pn141 = pn141;
            Pn142 = pn142;
            Pn143 = pn143;
            Pn100S1 = pn100S1;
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
            UpdatePropertyGridProperties();
        }

        private async Task ReadTestAndServoParametersAsync()
        {
            try
            {
                // The order here fixes the index of each value in the reply: Pn100S1 at 0, then
                // 101 to 106, 111 to 114, 127, and 140 to 143 at the last index, 15.
                var addresses = new uint[]
                {
                    (uint) Pn100S1.Address, (uint) Pn101.Address, (uint) Pn102.Address, (uint) Pn103.Address, (uint) Pn104.Address,
                    (uint) Pn105.Address, (uint) Pn106.Address, (uint) Pn111.Address, (uint) Pn112.Address, (uint) Pn113.Address,
                    (uint) Pn114.Address, (uint) Pn127.Address, (uint) Pn140.Address, (uint) Pn141.Address, (uint) Pn142.Address,
                    (uint) Pn143.Address
                };
                var values = await Instances.Adapter.ReadAsync(addresses);
                // A null reply is turned into an IOException, so the catch below logs it like any
                // other failure and the caller sees an exception instead of stale values.
                if (values != null)
                {
                    // Only part of the word belongs to Pn100S1, so the field is taken out with
                    // GetNumberBit using arguments 1 and 16, matching the SetNumberBit call in the
                    // write path.
                    var pn100S1 = Methods.GetNumberBit((uint)values[0], 1, 16);
                    Pn100S1.Value = (int)pn100S1;
                    Pn101.Value = values[1];
                    Pn102.Value = values[2];
                    Pn103.Value = values[3];
                    Pn104.Value = values[4];
                    Pn105.Value = values[5];
                    Pn106.Value = values[6];
                    Pn111.Value = values[7];
                    Pn112.Value = values[8];
                    Pn113.Value = values[9];
                    Pn114.Value = values[10];
                    Pn127.Value = values[11];
                    Pn140.Value = values[12];
                    Pn141.Value = values[13];
                    Pn142.Value = values[14];
                    Pn143.Value = values[15];
                }
                else
                    throw new IOException();
            }
            catch (Exception e)
            {
                // Every failure, including a null Pn property before initialization, is logged
                // here and then rethrown with its original stack.
                Logger.Error(e, "Failed to read test or servo parameters.");
                throw;
            }
        }

        private void RefreshPlot()
        {
            // Passing true tells OxyPlot that series data changed, so it re-reads points and
            // recomputes auto ranges, not just redraws.
            PlotModel.InvalidatePlot(true);
        }

        private void SetAxisTitleAndUnit()
        {
            // Each case sets the left axis title and unit first, because the tracker strings below
            // read LeftYAxis.Unit when they are built.
            switch ((Enumerations.SampleType) LeftSampleType)
            {
                case Enumerations.SampleType.Velocity:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = Resources.VelocityAxisTitle;
                        LeftYAxis.Unit = Resources.VelocityUnit;
                        LeftFirstLineSeries.Title = Resources.SpeedFeedback;
                        LeftSecondLineSeries.Title = Resources.SpeedSetting;
                        // In OxyPlot's line tracker, {1} is the X axis title and {2} the X value;
                        // {4} is the Y value. The units are concatenated at build time, so
                        // changing an axis unit later needs this method to run again.
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedFeedback + ": {4:0.00} " + LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.SpeedSetting + ": {4:0.00} " + LeftYAxis.Unit;
                    });
                    break;
                case Enumerations.SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = Resources.PositionAxisTitle;
                        LeftYAxis.Unit = Resources.PositionUnit;
                        LeftFirstLineSeries.Title = Resources.PositionFeedback;
                        LeftSecondLineSeries.Title = Resources.PositionSetting;
                        LeftFirstLineSeries.TrackerFormatString = "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionFeedback + ": {4:0.00} " +
                                                           LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString = "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionSetting + ": {4:0.00} " +
                                                           LeftYAxis.Unit;
                    });
                    break;
                // No left relabeling happens for PositionOffset; the axis keeps whatever titles it
                // had.
                case Enumerations.SampleType.PositionOffset:
                    break;
                case Enumerations.SampleType.Current:
                    UpdatePlotProperty(() =>
                    {
                        LeftYAxis.Title = Resources.CurrentAxisTitle;
                        LeftYAxis.Unit = Resources.CurrentUnit;
                        LeftFirstLineSeries.Title = Resources.Iqr;
                        LeftSecondLineSeries.Title = Resources.Iq;
                        LeftFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.Iqr + ": {4:0.00} " + LeftYAxis.Unit;
                        LeftSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.Iq + ": {4:0.00} " + LeftYAxis.Unit;
                    });
                    break;
                // An out-of-range left type throws here, which surfaces from whichever sample-type
                // setter called this method.
                default: throw new ArgumentOutOfRangeException();
            }

            // The right cases set both series' IsVisible each time, so leaving PositionOffset
            // makes the hidden second series visible again.
            switch ((Enumerations.SampleType) RightSampleType)
            {
                case Enumerations.SampleType.Position:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.Title = Resources.PositionAxisTitle;
                        RightYAxis.Unit = Resources.PositionUnit;
                        RightFirstLineSeries.IsVisible = true;
                        RightSecondLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = Resources.PositionFeedback;
                        RightSecondLineSeries.Title = Resources.PositionSetting;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionFeedback + ": {4:0.00} " + RightYAxis.Unit;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionSetting + ": {4:0.00} " + RightYAxis.Unit;
                    });
                    break;
                case Enumerations.SampleType.Current:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.Title = Resources.CurrentAxisTitle;
                        RightYAxis.Unit = Resources.CurrentUnit;
                        RightFirstLineSeries.IsVisible = true;
                        RightSecondLineSeries.IsVisible = true;
                        RightFirstLineSeries.Title = Resources.Iqr;
                        RightSecondLineSeries.Title = Resources.Iq;
                        RightFirstLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.Iqr + ": {4:0.00} " + RightYAxis.Unit;
                        RightSecondLineSeries.TrackerFormatString =
                            "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.Iq + ": {4:0.00} " + RightYAxis.Unit;
                    });
                    break;
                case Enumerations.SampleType.PositionOffset:
                    UpdatePlotProperty(() =>
                    {
                        RightYAxis.Title = Resources.PositionOffsetAxisTitle;
                        RightYAxis.Unit = Resources.PositionOffsetUnit;
                        RightFirstLineSeries.IsVisible = true;
                        // PositionOffset drives only one channel, so the second right series is
                        // hidden and keeps its previous title and tracker text.
                        RightSecondLineSeries.IsVisible = false;
                        RightFirstLineSeries.Title = Resources.PositionOffset;
                        RightFirstLineSeries.TrackerFormatString = "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.PositionOffset + ": {4:0.00} " +
                                                            RightYAxis.Unit;
                    });
                    break;
                // No right relabeling happens for Velocity; the axis keeps its previous titles and
                // visibility.
                case Enumerations.SampleType.Velocity:
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds the text as the parameter description, a newline, then Resources.TheRangeIs
        /// formatted with the minimum and maximum values, and writes it by reflection into the
        /// description field of the property's DescriptionAttribute. A null parameter leaves the
        /// attribute unchanged.
        /// </summary>
        private void SetDescription(string propertyName, Parameter parameter)
        {
            if (parameter != null)
            {
                var property = Methods.GetProperty(GetType(), propertyName);
                var descriptionAttribute = Methods.GetAttribute<DescriptionAttribute>(property);
                Methods.SetField(descriptionAttribute, "description", $"{parameter.Description}\n{string.Format(Resources.TheRangeIs, parameter.MinValue, parameter.MaxValue)}");
            }
        }

        /// <summary>
        /// Appends the unit in parentheses with no space when it is non-empty. Example: name "Gain"
        /// and unit "ms" give "Gain(ms)"; an empty unit leaves just "Gain". The result is written
        /// into the _displayName field of the property's DisplayNameAttribute.
        /// </summary>
        private void SetDisplayName(string propertyName, Parameter parameter)
        {
            if (parameter != null)
            {
                var name = parameter.Name;
                if (!string.IsNullOrEmpty(parameter.Unit))
                    name += $"({parameter.Unit})";

                var property = Methods.GetProperty(GetType(), propertyName);
                var displayNameAttribute = Methods.GetAttribute<System.ComponentModel.DisplayNameAttribute>(property);
                Methods.SetField(displayNameAttribute, "_displayName", name);
            }
        }

        private void StartMonitorXyRange()
        {
            // Cancelling the old source stops the previous loop at its next delay; disposing it
            // and making a new source ensures the new loop's token cannot be affected by earlier
            // cancellations.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // Runs on the thread pool and repeats until its token is cancelled, so PropertyChanged
            // from this loop is raised off the UI thread.
            Task.Run(async () =>
            {
                while (true)
                {
                    RefreshXyRangeProperties();
                    // On cancellation, Task.Delay throws OperationCanceledException, which is the
                    // only way this loop ends; the task then completes as cancelled and nothing
                    // awaits it.
                    await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                }
                // ReSharper disable once FunctionNeverReturns
            }, token);
        }

        private void RefreshXyRangeProperties()
        {
            // ActualMinimum and ActualMaximum reflect what OxyPlot is currently showing after
            // zoom, pan or auto scaling, so grid values follow the user's mouse actions.
            var minimumX = Math.Round(XAxis.ActualMinimum, 2);
            // Writes the backing field directly, skipping the setter, so the axis is not pushed
            // back and no gap adjustment runs. Example: ActualMinimum 4.996 rounds to 5.0; if the
            // field already holds 5 the difference is 0 and no event is raised.
            if (Math.Abs(minimumX - _minimumX) > 1e-3)
            {
                _minimumX = minimumX;
                OnPropertyChanged(nameof(MinimumX));
            }

            var maximumX = Math.Round(XAxis.ActualMaximum, 2);
            if (Math.Abs(maximumX - _maximumX) > 1e-3)
            {
                _maximumX = maximumX;
                OnPropertyChanged(nameof(MaximumX));
            }

            var minimumLeftY = Math.Round(LeftYAxis.ActualMinimum, 2);
            if (Math.Abs(minimumLeftY - _leftMinimumY) > 1e-3)
            {
                _leftMinimumY = minimumLeftY;
                OnPropertyChanged(nameof(LeftMinimumY));
            }

            var maximumLeftY = Math.Round(LeftYAxis.ActualMaximum, 2);
            if (Math.Abs(maximumLeftY - _leftMaximumY) > 1e-3)
            {
                _leftMaximumY = maximumLeftY;
                OnPropertyChanged(nameof(LeftMaximumY));
            }

            var minimumRightY = Math.Round(RightYAxis.ActualMinimum, 2);
            if (Math.Abs(minimumRightY - _rightMinimumY) > 1e-3)
            {
                _rightMinimumY = minimumRightY;
                OnPropertyChanged(nameof(RightMinimumY));
            }

            var maximumRightY = Math.Round(RightYAxis.ActualMaximum, 2);
            if (Math.Abs(maximumRightY - _rightMaximumY) > 1e-3)
            {
                _rightMaximumY = maximumRightY;
                OnPropertyChanged(nameof(RightMaximumY));
            }
        }

        private void UpdatePropertyGridProperties()
        {
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Programs the four sample-channel commands: the left type fills channels 0 and 1, the
        /// right type channels 2 and 3, each set to the address of the matching sample command.
        /// </summary>
        public async Task WriteSampleTypesAsync()
        {
            var addressValuePairs=new List<Tuple<uint, int>>();
            // Only Velocity, Position and Current are mapped for the left axis; any other value
            // stops here before anything is written to the device.
            switch ((Enumerations.SampleType) LeftSampleType)
            {
                case Enumerations.SampleType.Velocity:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleVelocityFeedbackCommand.Address));
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SampleVelocitySettingCommand.Address));
                    break;
                case Enumerations.SampleType.Position:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SamplePositionFeedbackCommand.Address));
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SamplePositionSettingCommand.Address));
                    break;
                case Enumerations.SampleType.Current:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqrCommand.Address));
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqCommand.Address));
                    break;
                default:
                    // Logged and thrown as IOException so callers can handle it like a
                    // communication failure; the list is discarded without any write.
                    Logger.Error("Not support left sample type {0}.", LeftSampleType);
                    throw new IOException();
            }

            switch ((Enumerations.SampleType) RightSampleType)
            {
                case Enumerations.SampleType.Position:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SamplePositionFeedbackCommand.Address));
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.ManualParametersTuning_SamplePositionSettingCommand.Address));
                    break;
                case Enumerations.SampleType.Current:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqrCommand.Address));
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqCommand.Address));
                    break;
                case Enumerations.SampleType.PositionOffset:
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command.Address, (int) Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearPositionAndSpeedLoopParametersAdjust_SamplePositionOffsetCommand.Address));
                    // PositionOffset uses a single source, so channel 3 is written with 0 instead
                    // of a second command address.
                    addressValuePairs.Add(Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command.Address, 0));
                    break;
                default:
                    Logger.Error("Not support right sample type {0}.", RightSampleType);
                    throw new IOException();
            }

            try
            {
                // Writes go out one at a time in list order; if one fails, earlier writes stay
                // applied. Only IOException is logged here; other exceptions propagate unlogged.
                foreach (var source in addressValuePairs)
                    await Instances.Adapter.WriteAsync(source.Item1, source.Item2);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Failed to write sample type.");
                throw;
            }
        }

        public async Task WriteTestAndServoParametersAsync()
        {
            // All sixteen values must be present before anything is written, so one missing value
            // leaves the device untouched.
            if (!(Pn100S1.Value.HasValue && Pn101.Value.HasValue && Pn102.Value.HasValue && Pn103.Value.HasValue && Pn104.Value.HasValue &&
                  Pn105.Value.HasValue && Pn106.Value.HasValue && Pn111.Value.HasValue && Pn112.Value.HasValue && Pn113.Value.HasValue &&
                  Pn114.Value.HasValue && Pn127.Value.HasValue && Pn140.Value.HasValue && Pn141.Value.HasValue && Pn142.Value.HasValue &&
                  Pn143.Value.HasValue))
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }

            // Pn100S1 is left out because it needs the read-modify-write below; the rest are
            // written in this order with their full values.
            var pairs = new List<Tuple<uint, int>>
            {
                Tuple.Create((uint) Pn101.Address, Pn101.Value.Value),
                Tuple.Create((uint) Pn102.Address, Pn102.Value.Value),
                Tuple.Create((uint) Pn103.Address, Pn103.Value.Value),
                Tuple.Create((uint) Pn104.Address, Pn104.Value.Value),
                Tuple.Create((uint) Pn105.Address, Pn105.Value.Value),
                Tuple.Create((uint) Pn106.Address, Pn106.Value.Value),
                Tuple.Create((uint) Pn111.Address, Pn111.Value.Value),
                Tuple.Create((uint) Pn112.Address, Pn112.Value.Value),
                Tuple.Create((uint) Pn113.Address, Pn113.Value.Value),
                Tuple.Create((uint) Pn114.Address, Pn114.Value.Value),
                Tuple.Create((uint) Pn127.Address, Pn127.Value.Value),
                Tuple.Create((uint) Pn140.Address, Pn140.Value.Value),
                Tuple.Create((uint) Pn141.Address, Pn141.Value.Value),
                Tuple.Create((uint) Pn142.Address, Pn142.Value.Value),
                Tuple.Create((uint) Pn143.Address, Pn143.Value.Value)
            };

            try
            {
                // Reads the whole current word, replaces only the Pn100S1 field through
                // SetNumberBit with arguments 1 and 16, and writes the word back, so the remaining
                // bits keep their device values.
                var currentPn100S1Value = (uint) await Instances.Adapter.ReadAsync((uint)Pn100S1.Address);
                Methods.SetNumberBit(ref currentPn100S1Value, 1, (uint)Pn100S1.Value.Value, 16);
                await Instances.Adapter.WriteAsync((uint) Pn100S1.Address, (int) currentPn100S1Value);
                foreach (var source in pairs)
                    await Instances.Adapter.WriteAsync(source.Item1, source.Item2);
            }
            catch (Exception e)
            {
                // Any read or write failure is logged and rethrown; writes already made, possibly
                // including Pn100S1, are not rolled back.
                Logger.Error(e, "Failed to write test or servo parameters.");
                throw;
            }
        }

        #endregion
    }
}
