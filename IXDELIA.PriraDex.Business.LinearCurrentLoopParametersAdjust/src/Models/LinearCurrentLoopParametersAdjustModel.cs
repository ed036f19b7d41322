/*
 * Backs a current-loop tuning view. It holds six servo parameters that a property grid shows,
 * reads and writes their values through the shared adapter, and owns an OxyPlot chart with two
 * line series on a time x axis and a percent y axis. Reset must run before anything touches the
 * plot, because the axis and series getters look them up by key inside PlotModel.
 * InitializeParametersAsync loads the Parameter objects, and ReadParametersAsync and
 * WriteParametersAsync address the device through their Address and Value. Axis limits flow both
 * ways: the range setters push edits into the axes, while a background poll started by Reset
 * copies the axes' actual range back into the same backing fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Annotations;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.ItemsSources;
using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Properties;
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
using Axis = OxyPlot.Axes.Axis;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LineSeries = OxyPlot.Series.LineSeries;
using MenuItem = System.Windows.Controls.MenuItem;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Models
{
    /// <summary>
    /// The three category-order attributes fix the grid's section order as current-loop parameters,
    /// then test parameters, then settings. PropertyOrder sorts the entries inside each section.
    /// </summary>
    [LocalizableCategoryOrder(typeof(Resources), "CurrentLoopParameters", 0)]
    [LocalizableCategoryOrder(typeof(Resources), "TestParameters", 1)]
    [LocalizableCategoryOrder(typeof(Resources), "Settings", 2)]
    public sealed class LinearCurrentLoopParametersAdjustModel : INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These keys bind the two axes built in Reset to both line series. XAxis, YAxis and the
        /// series getters use them to find those objects again.
        /// </summary>
        private const string YAxisKey = "YAxis";
        private const string XAxisKey = "XAxis";

        /// <summary>
        /// Stops the background range poll. StartMonitorXyRange cancels, disposes and replaces it
        /// on each call, so the previous loop ends at its next delay.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private string _busyHeader;
        private bool _isBusy;
        private double _maximumY;
        private double _minimumY;
        private double _maximumX;
        private double _minimumX;
        private PlotModel _plotModel;
        /// <summary>
        /// Filled by InitializeServoParametersAsync from the parameters provider. Address selects
        /// the device register, and Value holds the last value read or edited.
        /// </summary>
        private Parameter _pn915;
        private Parameter _pn916;
        private Parameter _pn917;
        private Parameter _pn918;
        private Parameter _pn717;
        private Parameter _pn718;
        private double _progressValue;
        private bool _showTooltip;
        private bool _showDataPoints;
        private bool _isParametersReady;
        private int _selectedSampleType;

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the display names and descriptions of the parameter properties have been
        /// rewritten, so a listening grid can rebuild its entries with the new text.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        #endregion

        #region Public Properties

        [Browsable(false)]
        public bool IsParametersReady
        {
            get
            {
                return _isParametersReady;
            }
            set
            {
                _isParametersReady = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public string BusyHeader
        {
            get
            {
                return _busyHeader;
            }
            set
            {
                _busyHeader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when at least one line series holds one or more points. A series that is not a
        /// LineSeries counts as empty, because the cast yields null and null is not equal to true.
        /// </summary>
        [Browsable(false)]
        public bool HasDataPoint
        {
            get
            {
                return PlotModel.Series.Any(a => (a as LineSeries)?.Points.Any() == true);
            }
        }

        /// <summary>
        /// Mirrors the flag onto the current device's IsSampling, so Start and Stop switch the
        /// device state as well. The setter needs Instances.CurrentDevice to be set.
        /// </summary>
        [Browsable(false)]
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                Instances.CurrentDevice.IsSampling = _isBusy;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the first series bound to the y axis key. With the two series that Reset adds,
        /// this is the one created first, which SetSeriesTitleAndUnit titles as Iqr.
        /// </summary>
        [Browsable(false)]
        public LineSeries FirstLineSeries
        {
            get
            {
                return PlotModel.Series.FirstOrDefault(a => (a as LineSeries)?.YAxisKey == YAxisKey) as LineSeries ??
                    throw new KeyNotFoundException("Cannot find first line series.");
            }
        }

        [LocalizableCategory(typeof(Resources), "Settings")]
        [LocalizableDisplayName(typeof(Resources), "MaximumY")]
        [PropertyOrder(4)]
        [DefaultValue(default(int))]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumY
        {
            get
            {
                return _maximumY;
            }
            set
            {
                _maximumY = value;
                // Clamps the magnitude to the ulong range before any comparison with the other
                // limit.
                CheckAxisValueRange(ref _maximumY);
                // Keeps at least one unit between the limits by pulling the minimum down through
                // its own setter, which also updates the axis. For example, with MinimumY at 4.5,
                // setting 5 gives 5 - 4.5 = 0.5 < 1, so MinimumY becomes 4.
                if (_maximumY <= MinimumY || _maximumY - MinimumY < 1)
                {
                    MinimumY = _maximumY - 1;
                }
                // Rounding comes after the gap check, so the stored limit has two decimals; 5.126
                // is stored as 5.13.
                _maximumY = Math.Round(_maximumY, 2);
                // Writes both limits to the axis and calls Axis.Reset, so the new range replaces
                // any zoom or pan. UpdatePlotProperty then redraws.
                UpdatePlotProperty(() =>
                {
                    YAxis.Maximum = _maximumY;
                    YAxis.Minimum = MinimumY;
                    YAxis.Reset();
                });
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "Settings")]
        [LocalizableDisplayName(typeof(Resources), "MinimumY")]
        [PropertyOrder(3)]
        [DefaultValue(default(int))]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumY
        {
            get
            {
                return _minimumY;
            }
            set
            {
                _minimumY = value;
                CheckAxisValueRange(ref _minimumY);
                // This setter does not move the other limit. A minimum that is too high is clamped
                // to MaximumY - 1 instead; for example, 10 with MaximumY at 5 becomes 4.
                if (_minimumY >= MaximumY || MaximumY - _minimumY < 1)
                {
                    _minimumY = MaximumY - 1;
                }
                _minimumY = Math.Round(_minimumY, 2);
                UpdatePlotProperty(() =>
                {
                    YAxis.Minimum = _minimumY;
                    YAxis.Maximum = MaximumY;
                    YAxis.Reset();
                });
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the last series bound to the y axis key, which is the second series Reset adds,
        /// titled Iq.
        /// </summary>
        [Browsable(false)]
        public LineSeries SecondLineSeries
        {
            get
            {
                return PlotModel.Series.LastOrDefault(a => (a as LineSeries)?.YAxisKey == YAxisKey) as LineSeries ??
                    throw new KeyNotFoundException("Cannot find second line series.");
            }
        }

        [LocalizableCategory(typeof(Resources), "Settings")]
        [LocalizableDisplayName(typeof(Resources), "MaximumX")]
        [PropertyOrder(2)]
        [DefaultValue(default(int))]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MaximumX
        {
            get
            {
                return _maximumX;
            }
            set
            {
                _maximumX = value;
                CheckAxisValueRange(ref _maximumX);
                // Applies the same one-unit rule as MaximumY to the x axis, lowering MinimumX
                // through its setter.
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

        [LocalizableCategory(typeof(Resources), "Settings")]
        [LocalizableDisplayName(typeof(Resources), "MinimumX")]
        [PropertyOrder(1)]
        [DefaultValue(default(int))]
        [Editor(typeof(RangeDoubleEditor), typeof(RangeDoubleEditor))]
        public double MinimumX
        {
            get
            {
                return _minimumX;
            }
            set
            {
                _minimumX = value;
                CheckAxisValueRange(ref _minimumX);
                // A minimum that is too high is clamped to MaximumX - 1 rather than moving the
                // maximum.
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

        [Browsable(false)]
        public PlotModel PlotModel
        {
            get
            {
                return _plotModel;
            }
            set
            {
                _plotModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The DisplayName and Description attributes start empty here.
        /// InitializeServoParametersAsync rewrites their text from the loaded parameter, and
        /// ParameterEditor edits the parameter in the grid.
        /// </summary>
        [LocalizableCategory(typeof(Resources), "CurrentLoopParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(915)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn915
        {
            get
            {
                return _pn915;
            }
            set
            {
                _pn915 = value;
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "CurrentLoopParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(916)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn916
        {
            get
            {
                return _pn916;
            }
            set
            {
                _pn916 = value;
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "CurrentLoopParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(917)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn917
        {
            get
            {
                return _pn917;
            }
            set
            {
                _pn917 = value;
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "CurrentLoopParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(918)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn918
        {
            get
            {
                return _pn918;
            }
            set
            {
                _pn918 = value;
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(717)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn717
        {
            get
            {
                return _pn717;
            }
            set
            {
                _pn717 = value;
                OnPropertyChanged();
            }
        }

        [LocalizableCategory(typeof(Resources), "TestParameters")]
        [DisplayName]
        [Description]
        [PropertyOrder(718)]
        [Editor(typeof(ParameterEditor), typeof(ParameterEditor))]
        public Parameter Pn718
        {
            get
            {
                return _pn718;
            }
            set
            {
                _pn718 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter only stores the value and notifies. RefreshProperties.All asks the grid to
        /// refresh every property after a change.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [LocalizableCategory(typeof(Resources), "Settings")]
        [LocalizableDisplayName(typeof(Resources), "SampleType")]
        [PropertyOrder(default(int))]
        [ItemsSource(typeof(SampleTypeItemsSource))]
        public int SelectedSampleType
        {
            get
            {
                return _selectedSampleType;
            }
            set
            {
                _selectedSampleType = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool ShowTooltip
        {
            get
            {
                return _showTooltip;
            }
            set
            {
                _showTooltip = value;
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Looked up by key on each access, so it follows whichever PlotModel is current. It throws
        /// KeyNotFoundException when no axis has the key, and PlotModel must already exist.
        /// </summary>
        [Browsable(false)]
        public Axis XAxis
        {
            get
            {
                return PlotModel.Axes.FirstOrDefault(a => a.Key == XAxisKey) ??
                    throw new KeyNotFoundException("Cannot find x axis.");
            }
        }

        [Browsable(false)]
        public Axis YAxis
        {
            get
            {
                return PlotModel.Axes.FirstOrDefault(a => a.Key == YAxisKey) ??
                    throw new KeyNotFoundException("Cannot find y axis.");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a new chart with a bottom time axis, a left current axis and two line series that
        /// share both axes, then swaps it in. PlotModel is assigned before SetSeriesTitleAndUnit
        /// because the series and axis getters read from it. The range poll is then restarted so it
        /// tracks the new axes.
        /// </summary>
        public void Reset()
        {
            var plotModel = new PlotModel
            {
                LegendPosition = LegendPosition.TopLeft,
                LegendPlacement = LegendPlacement.Outside,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendItemAlignment = HorizontalAlignment.Left,
                DefaultFont = ConstantValues.DefaultFont,
                DefaultFontSize = ConstantValues.DefaultFontSize,
                Background = OxyColor.Parse("#000000"),
                PlotAreaBorderColor = OxyColor.Parse("#C5C5C5"),
                LegendTextColor = OxyColor.Parse("#FFFFFF"),
                LegendFontWeight = 800,
                Padding = new OxyThickness(20)
            };
            // MaximumRange and MinimumRange bound how far the user can zoom out or in on this
            // axis, from 0.1 up to 10^6.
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
            // The y axis has the same lower zoom bound of 0.1 but a far larger upper bound of
            // 10^20.
            plotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                Key = YAxisKey,
                Title = Resources.CurrentTitle,
                Unit = Resources.Percent,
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
            // Both series use the same axes. SetSeriesTitleAndUnit and WriteSampleTypesAsync treat
            // the first series as Iqr and the second as Iq.
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = YAxisKey, Color = OxyColor.Parse("#FF2195F2") });
            plotModel.Series.Add(new LineSeries { XAxisKey = XAxisKey, YAxisKey = YAxisKey, Color = OxyColor.Parse("#FFF34336") });
            PlotModel = plotModel;
            SetSeriesTitleAndUnit();
            StartMonitorXyRange();
        }

        /// <summary>
        /// Setting both limits to NaN hands the range back to OxyPlot's automatic scaling, and
        /// Axis.Reset drops the user's zoom and pan, so each axis refits to the data.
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
        /// Clears the points of every line series, refits the axes, then removes all annotations.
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

        public async Task InitializeParametersAsync()
        {
            await InitializeServoParametersAsync();
        }

        /// <summary>
        /// Reads the current-loop registers first, then the test registers. An exception from the
        /// first read stops the second from running.
        /// </summary>
        public async Task ReadParametersAsync()
        {
            await ReadCurrentLoopParametersAsync();
            await ReadTestParametersAsync();
        }

        /// <summary>
        /// Marks the model and the device busy before clearing the plot, so new samples start on an
        /// empty chart.
        /// </summary>
        public void Start()
        {
            IsBusy = true;
            Erase();
        }

        public void Stop()
        {
            IsBusy = false;
        }

        /// <summary>
        /// Writes three groups in order. An exception from one group stops the later ones, and any
        /// writes already sent stay on the device.
        /// </summary>
        public async Task WriteParametersAsync()
        {
            await WriteCurrentLoopParametersAsync();
            await WriteTestParametersAsync();
            await WriteSampleTypesAsync();
        }

        #endregion

        #region Private Methods

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs a plot change and then invalidates the plot with updated data, so every axis or
        /// series change made through here is redrawn.
        /// </summary>
        private void UpdatePlotProperty(Action action)
        {
            action.Invoke();
            RefreshPlot();
        }

        private void RefreshPlot()
        {
            PlotModel.InvalidatePlot(true);
        }

        private async Task InitializeServoParametersAsync()
        {
            // Each parameter is fetched by servo number and parameter number, one after another.
            // If there is no current device, a null servo number is passed to the provider.
            var pn915 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 915);
            var pn916 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 916);
            var pn917 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 917);
            var pn918 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 918);

            var pn717 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 717);
            var pn718 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice?.ServoNumber, 718);

            // The attribute text is rewritten before the properties are assigned and the grid
            // event is raised, so the grid sees the new names when it rebuilds.
            SetDisplayName(nameof(Pn915), pn915);
            SetDisplayName(nameof(Pn916), pn916);
            SetDisplayName(nameof(Pn917), pn917);
            SetDisplayName(nameof(Pn918), pn918);
            SetDisplayName(nameof(Pn717), pn717);
            SetDisplayName(nameof(Pn718), pn718);
            SetDescription(nameof(Pn915), pn915);
            SetDescription(nameof(Pn916), pn916);
            SetDescription(nameof(Pn917), pn917);
            SetDescription(nameof(Pn918), pn918);
            SetDescription(nameof(Pn717), pn717);
            SetDescription(nameof(Pn718), pn718);
            Pn915 = pn915;
            Pn916 = pn916;
            Pn917 = pn917;
            Pn918 = pn918;
            Pn717 = pn717;
            Pn718 = pn718;
            UpdatePropertyGridProperties();
        }

        /// <summary>
        /// Writes the parameter's name into the _displayName field of the property's
        /// DisplayNameAttribute, with the unit in parentheses when one is set. For example, Name
        /// "Gain" with Unit "Hz" gives "Gain(Hz)". A null parameter leaves the attribute text as it
        /// was.
        /// </summary>
        private void SetDisplayName(string propertyName, Parameter parameter)
        {
            if (parameter != null)
            {
                var displayName = parameter.Name;
                if (!string.IsNullOrEmpty(parameter.Unit))
                {
                    displayName += $"({parameter.Unit})";
                }
                Methods.SetField(
                    Methods.GetAttribute<DisplayNameAttribute>(Methods.GetProperty(GetType(), propertyName)),
                    "_displayName", displayName);
            }
        }

        /// <summary>
        /// Stores the parameter description, a new line, and the TheRangeIs resource text formatted
        /// with MinValue and MaxValue. A null parameter leaves the attribute text as it was.
        /// </summary>
        private void SetDescription(string propertyName, Parameter parameter)
        {
            if (parameter != null)
            {
                Methods.SetField(
                    Methods.GetAttribute<DescriptionAttribute>(Methods.GetProperty(GetType(), propertyName)),
                    "description",
                    $"{parameter.Description}\n{string.Format(Resources.TheRangeIs, parameter.MinValue, parameter.MaxValue)}");
            }
        }

        private async Task ReadTestParametersAsync()
        {
            try
            {
                // Both registers go in one read request. The values come back in the same order,
                // so index 0 belongs to Pn717 and index 1 to Pn718.
                var addresses = new[] { (uint)Pn717.Address, (uint)Pn718.Address };
                // A null result is turned into an IOException, so it is logged and rethrown the
                // same way as an adapter failure. Other exception types pass through without
                // logging.
                var values = await Instances.Adapter.ReadAsync(addresses) ?? throw new IOException();
                Pn717.Value = values[0];
                Pn718.Value = values[1];
            }
            catch (IOException exception)
            {
                Logger.Error(exception, "Failed to read test parameters.");
                throw;
            }
        }

        private async Task ReadCurrentLoopParametersAsync()
        {
            try
            {
                // Four registers go in one request. Values 0 to 3 map to Pn915 through Pn918 by
                // position.
                var addresses = new[]
                {
                    (uint)Pn915.Address, (uint)Pn916.Address, (uint)Pn917.Address, (uint)Pn918.Address
                };
                // As with the test parameters, a null result becomes an IOException so the catch
                // below logs and rethrows it.
                var values = await Instances.Adapter.ReadAsync(addresses) ?? throw new IOException();
                Pn915.Value = values[0];
                Pn916.Value = values[1];
                Pn917.Value = values[2];
                Pn918.Value = values[3];
            }
            catch (IOException exception)
            {
                Logger.Error(exception, "Failed to read current loop parameters.");
                throw;
            }
        }

        private async Task WriteTestParametersAsync()
        {
            // Both values must be present before anything in this group is sent. A missing value
            // is logged and reported as an IOException, the same as a transport failure.
            if (!Pn717.Value.HasValue || !Pn718.Value.HasValue)
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }
            var parameters = new List<Tuple<uint, int>>
            {
                Tuple.Create<uint, int>((uint)Pn717.Address, Pn717.Value.Value),
                Tuple.Create<uint, int>((uint)Pn718.Address, Pn718.Value.Value)
            };
            try
            {
                foreach (var parameter in parameters)
                {
                    // Writes one register per call, in list order. A failure stops the loop and
                    // leaves the earlier registers already written.
                    await Instances.Adapter.WriteAsync(parameter.Item1, parameter.Item2);
                }
            }
            catch (IOException exception)
            {
                Logger.Error(exception, "Failed to write test parameters.");
                throw;
            }
        }

        private async Task WriteCurrentLoopParametersAsync()
        {
            // All four values are checked first, so no register in this group is written when any
            // value is missing.
            if (!Pn915.Value.HasValue || !Pn916.Value.HasValue || !Pn917.Value.HasValue || !Pn918.Value.HasValue)
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }
            var parameters = new List<Tuple<uint, int>>
            {
                Tuple.Create<uint, int>((uint)Pn915.Address, Pn915.Value.Value),
                Tuple.Create<uint, int>((uint)Pn916.Address, Pn916.Value.Value),
                Tuple.Create<uint, int>((uint)Pn917.Address, Pn917.Value.Value),
                Tuple.Create<uint, int>((uint)Pn918.Address, Pn918.Value.Value)
            };
            try
            {
                foreach (var parameter in parameters)
                {
                    // Writes are sequential; an IOException partway through leaves Pn915 up to the
                    // failing register already sent.
                    await Instances.Adapter.WriteAsync(parameter.Item1, parameter.Item2);
                }
            }
            catch (IOException exception)
            {
                Logger.Error(exception, "Failed to write current loop parameters.");
                throw;
            }
        }

        /// <summary>
        /// Clamps the magnitude to ulong.MaxValue, about 1.8e19, while keeping the sign; for
        /// example, -3e25 becomes about -1.8e19. NaN fails the comparison and passes through
        /// unchanged.
        /// </summary>
        private void CheckAxisValueRange(ref double axisValue)
        {
            var maxRange = ulong.MaxValue;
            var num = axisValue < 0 ? -1 : 1;
            if (Math.Abs(axisValue) > maxRange)
            {
                axisValue = num < 0 ? -1.0 * maxRange : maxRange;
            }
        }

        private void StartMonitorXyRange()
        {
            // Polls every 100 ms on a thread-pool thread, so PropertyChanged for the four range
            // properties is raised off the UI thread. The loop ends only when _cts is cancelled,
            // at which point Task.Delay throws OperationCanceledException. Each call stops the
            // previous loop before starting a new one.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // The task is not awaited, so this method returns at once. Because the token is also
            // given to Task.Run, the loop is skipped if cancellation comes before the task starts.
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
        /// Copies each axis's actual range, which changes as the user zooms or pans, into the
        /// backing fields and notifies only on a change. It writes the fields directly instead of
        /// using the setters, so polling neither resets the axes nor invalidates the plot.
        /// </summary>
        private void RefreshXyRangeProperties()
        {
            // Update min x
            var minimumXToWrite = Math.Round(XAxis.ActualMinimum, 2);
            // After rounding to two decimals, a real change is at least 0.01, so the 0.001
            // threshold only screens out floating-point noise. For example, an ActualMinimum of
            // 3.1416 rounds to 3.14 and raises nothing if 3.14 is already stored.
            if (Math.Abs(minimumXToWrite - _minimumX) > 0.001)
            {
                _minimumX = minimumXToWrite;
                OnPropertyChanged(nameof(MinimumX));
            }
            // Update max x
            var maximumXToWrite = Math.Round(XAxis.ActualMaximum, 2);
            if (Math.Abs(maximumXToWrite - _maximumX) > 0.001)
            {
                _maximumX = maximumXToWrite;
                OnPropertyChanged(nameof(MaximumX));
            }
            // Update min y
            var minimumYToWrite = Math.Round(YAxis.ActualMinimum, 2);
            if (Math.Abs(minimumYToWrite - _minimumY) > 0.001)
            {
                _minimumY = minimumYToWrite;
                OnPropertyChanged(nameof(MinimumY));
            }
            // Update max y
            var maximumYToWrite = Math.Round(YAxis.ActualMaximum, 2);
            if (Math.Abs(maximumYToWrite - _maximumY) > 0.001)
            {
                _maximumY = maximumYToWrite;
                OnPropertyChanged(nameof(MaximumY));
            }
        }

        private void UpdatePropertyGridProperties()
        {
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills the four oscilloscope sample slots. Slot 0 gets the address of the Iqr sample
        /// command and slot 1 the Iq one, matching the first and second series titles, while slots
        /// 2 and 3 are written with 0. The value written is a register address cast to int.
        /// </summary>
        private async Task WriteSampleTypesAsync()
        {
            var parameters = new List<Tuple<uint, int>>()
            {
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter0Command.Address,
                    (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqrCommand.Address),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter1Command.Address,
                    (int)Instances.CurrentDevice.ServoConfiguration.ServoAddresses.LinearThreeLoopParametersAdjust_SampleIqCommand.Address),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter2Command.Address, 0),
                Tuple.Create(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Oscilloscope_SampleParameter3Command.Address, 0),
            };
            try
            {
                // Slots are sent in order. An IOException is logged and rethrown, and the slots
                // before it remain written.
                for (var i = 0; i < parameters.Count; ++i)
                {
                    var parameter = parameters[i];
                    await Instances.Adapter.WriteAsync(parameter.Item1, parameter.Item2);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write sample type.");
                throw;
            }
        }

        /// <summary>
        /// Titles the two series and builds their tracker text from OxyPlot placeholders: {1} is
        /// the x axis title, {2} the x value and {4} the y value, each shown with two decimals and
        /// followed by its axis unit. The units are read once here, so this must run after the axes
        /// exist, as it does in Reset.
        /// </summary>
        private void SetSeriesTitleAndUnit()
        {
            FirstLineSeries.Title = Resources.Iqr;
            SecondLineSeries.Title = Resources.Iq;
            FirstLineSeries.TrackerFormatString = "{1}: {2:0.00} " + XAxis.Unit + "\n" + Resources.Iqr + ": {4:0.00} " +
                                                  YAxis.Unit;
            SecondLineSeries.TrackerFormatString = "{1}: {2:0.00} " + XAxis.Unit + "\n"  + Resources.Iq + ": {4:0.00} " +
                                                  YAxis.Unit;
        }

        #endregion
    }
}
