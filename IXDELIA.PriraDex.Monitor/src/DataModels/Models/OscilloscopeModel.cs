using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Monitor.DataModels.DataServices;
using IXDELIA.PriraDex.Monitor.DataModels.Enumerations;
using IXDELIA.PriraDex.Utility.Interfaces;
using CommonServiceLocator;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    /// <summary>
    /// The settings and the plot of an oscilloscope page (the trigger oscilloscope and the trace
    /// share it; each page shows its own settings in the property grid). The channels are drawn on
    /// one time axis, each on its own Y axis. A channel whose data type takes several 16-bit words
    /// also takes the sample slots of the channels after it, which are then hidden.
    /// </summary>
    public class OscilloscopeModel : INotifyPropertyChanged, IRulerYAxisKeyProvider, IDisposable
    {
        /// <summary>
        /// The drive's sample interrupt, in microseconds; the sample period counts in it.
        /// </summary>
        private const double SampleInterruptTime = 62.5;

        private static readonly OxyColor[] ChannelColors =
        {
            OxyColor.Parse("#FFF34336"), OxyColor.Parse("#FF2195F2"), OxyColor.Parse("#FFDB9515"), OxyColor.Parse("#FF4CAE50"),
            OxyColor.Parse("#FF9B27AF"), OxyColor.Parse("#FF00BCD3"), OxyColor.Parse("#FFFFEB3B"), OxyColor.Parse("#FFE91E63")
        };

        private readonly ILocalizationManager _localizationManager;
        private string _triggerMode = Enumerations.TriggerMode.None.ToString();
        private double _triggerThreshold;
        private int _samplePeriod = 1;
        private string _channelCombination;
        private string _traceTime = TraceTimeMode.OneMinute.ToString();
        private int _tracePeriod = 10;
        private bool _isFastStart;
        private bool _fixedYRange;
        private bool _useFaultAnalysis;
        private bool _isBusy;
        private string _busyHeader;
        private double _progressValue;
        private bool _showChannelInfo;
        private bool _showDataPoints;
        private bool _showToolTip;
        private bool _useCursor;
        private bool _useSingleCursor;
        private bool _userRuler;
        private Channel _selectedRulerChannel;
        private bool _initializedSampleParameters;
        private List<Tuple<string, Color>> _channelInfos = new List<Tuple<string, Color>>();
        private List<Channel> _channelCollection = new List<Channel>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the rows of the property grid change (a channel shown or hidden).
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        /// <summary>
        /// The servo and the page name ("Oscilloscope" or "Trace") are those of the page; both pages
        /// build the same model.
        /// </summary>
        public OscilloscopeModel(IServo servo, string assemblyId)
        {
            _localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            XAxis = new LinearAxis
            {
                Key = "XAxis",
                Position = AxisPosition.Bottom,
                Unit = "ms",
                MajorGridlineStyle = LineStyle.Solid
            };
            PlotModel = new PlotModel();
            PlotModel.Axes.Add(XAxis);
            OnLocalized();
        }

        #region Settings

        [Display(Prompt = "SampleSetting", ShortName = "TriggerMode", AutoGenerateField = true)]
        [ItemsSource(typeof(EnumNamesItemsSource<TriggerMode>))]
        public string TriggerMode
        {
            get => _triggerMode;
            set => SetProperty(ref _triggerMode, value);
        }

        [Display(Prompt = "SampleSetting", ShortName = "TriggerThreshold", AutoGenerateField = true)]
        public double TriggerThreshold
        {
            get => _triggerThreshold;
            set => SetProperty(ref _triggerThreshold, value);
        }

        /// <summary>
        /// In sample interrupts on the trigger oscilloscope; the trace sets it to its trace period
        /// (milliseconds) when it starts.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "SamplePeriod", AutoGenerateField = true)]
        public int SamplePeriod
        {
            get => _samplePeriod;
            set
            {
                SetProperty(ref _samplePeriod, value);
                OnPropertyChanged(nameof(SamplePeriodInMillisecond));
            }
        }

        /// <summary>
        /// A ChannelCombination name. Every assignment is announced, the same name too, so the
        /// page sets the combination's parameters again.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "ChannelCombination", AutoGenerateField = true)]
        [ItemsSource(typeof(EnumNamesItemsSource<ChannelCombination>))]
        public string ChannelCombination
        {
            get => _channelCombination;
            set
            {
                _channelCombination = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A TraceTimeMode name: how long the trace records.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "TraceTime", AutoGenerateField = false)]
        [ItemsSource(typeof(EnumNamesItemsSource<TraceTimeMode>))]
        public string TraceTime
        {
            get => _traceTime;
            set => SetProperty(ref _traceTime, value);
        }

        /// <summary>
        /// Milliseconds between two trace samples.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "TracePeriod", AutoGenerateField = false)]
        [ItemsSource(typeof(TracePeriodItemsSource))]
        public int TracePeriod
        {
            get => _tracePeriod;
            set => SetProperty(ref _tracePeriod, value);
        }

        [Display(Prompt = "SampleSetting", ShortName = "FastStart", AutoGenerateField = true)]
        public bool IsFastStart
        {
            get => _isFastStart;
            set => SetProperty(ref _isFastStart, value);
        }

        [Display(Prompt = "DisplaySetting", ShortName = "FixYAxisRange", AutoGenerateField = true)]
        public bool FixedYRange
        {
            get => _fixedYRange;
            set => SetProperty(ref _fixedYRange, value);
        }

        /// <summary>
        /// The trace keeps its samples in the trace database for the fault analysis.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "Monitor_TraceFaultAnalysis", AutoGenerateField = true)]
        public bool UseFaultAnalysis
        {
            get => _useFaultAnalysis;
            set => SetProperty(ref _useFaultAnalysis, value);
        }

        #endregion

        #region State

        [Browsable(false)]
        public PlotModel PlotModel { get; }

        [Browsable(false)]
        public LinearAxis XAxis { get; }

        /// <summary>
        /// Replaced by Reset, so views bound to it show the new channels.
        /// </summary>
        [Browsable(false)]
        public List<Channel> ChannelCollection
        {
            get => _channelCollection;
            private set => SetProperty(ref _channelCollection, value);
        }

        [Browsable(false)]
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        [Browsable(false)]
        public string BusyHeader
        {
            get => _busyHeader;
            set => SetProperty(ref _busyHeader, value);
        }

        [Browsable(false)]
        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        [Browsable(false)]
        public bool InitializedSampleParameters
        {
            get => _initializedSampleParameters;
            set => SetProperty(ref _initializedSampleParameters, value);
        }

        [Browsable(false)]
        public bool HasDataPoint => ChannelCollection.Any(c => c.Series.Points.Count > 0);

        [Browsable(false)]
        public double SamplePeriodInMillisecond => SamplePeriod * SampleInterruptTime / 1000;

        /// <summary>
        /// The sample interrupt in microseconds, saved with the data as the unit of the period.
        /// </summary>
        [Browsable(false)]
        public double ServoSamplePeriod => SampleInterruptTime;

        /// <summary>
        /// The drive register of each sample slot, in slot order: a channel's address and, for a
        /// data type of several words, the addresses after it; 0 for a slot sampling nothing.
        /// </summary>
        [Browsable(false)]
        public List<int> SampleParametersAddresses
        {
            get
            {
                var addresses = new List<int>();
                foreach (var channel in ChannelCollection.Where(c => c.Browsable))
                {
                    for (var word = 0; word < (channel.IsValid ? channel.WordCount : 1); word++)
                    {
                        addresses.Add(channel.IsValid ? (int)channel.SpecifyAddress + word : 0);
                    }
                }

                return addresses;
            }
        }

        #endregion

        #region Plot tools

        [Browsable(false)]
        public bool ShowChannelInfo
        {
            get => _showChannelInfo;
            set => SetProperty(ref _showChannelInfo, value);
        }

        [Browsable(false)]
        public bool ShowDataPoints
        {
            get => _showDataPoints;
            set => SetProperty(ref _showDataPoints, value);
        }

        [Browsable(false)]
        public bool ShowToolTip
        {
            get => _showToolTip;
            set => SetProperty(ref _showToolTip, value);
        }

        [Browsable(false)]
        public bool UseCursor
        {
            get => _useCursor;
            set => SetProperty(ref _useCursor, value);
        }

        [Browsable(false)]
        public bool UseSingleCursor
        {
            get => _useSingleCursor;
            set => SetProperty(ref _useSingleCursor, value);
        }

        [Browsable(false)]
        public bool UserRuler
        {
            get => _userRuler;
            set => SetProperty(ref _userRuler, value);
        }

        /// <summary>
        /// The channel the ruler and the cursors measure on.
        /// </summary>
        [Browsable(false)]
        public Channel SelectedRulerChannel
        {
            get => _selectedRulerChannel;
            set => SetProperty(ref _selectedRulerChannel, value);
        }

        [Browsable(false)]
        public string RulerYAxisKey => SelectedRulerChannel?.YAxis.Key;

        [Browsable(false)]
        public IEnumerable<Tuple<string, Color>> EnabledYAxisKeys => ChannelCollection
            .Where(c => c.Series.IsVisible)
            .Select(c => Tuple.Create(c.YAxis.Key, Color.FromArgb(c.Series.Color.A, c.Series.Color.R, c.Series.Color.G, c.Series.Color.B)))
            .ToList();

        /// <summary>
        /// One line per shown channel: its name with the least and the greatest value drawn.
        /// </summary>
        [Browsable(false)]
        public List<Tuple<string, Color>> ChannelInfos
        {
            get => _channelInfos;
            private set => SetProperty(ref _channelInfos, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes channelsCount empty channels, each with its own Y axis and line.
        /// </summary>
        public void Reset(int channelsCount)
        {
            foreach (var channel in ChannelCollection)
            {
                channel.PropertyChanged -= Channel_PropertyChanged;
                channel.PropertyGridPropertiesChanged -= Channel_PropertyGridPropertiesChanged;
                channel.Dispose();
            }

            var channels = new List<Channel>();
            PlotModel.Series.Clear();
            foreach (var axis in PlotModel.Axes.Where(a => a != XAxis).ToList())
            {
                PlotModel.Axes.Remove(axis);
            }

            for (var i = 0; i < channelsCount; i++)
            {
                var color = ChannelColors[i % ChannelColors.Length];
                var yAxis = new LinearAxis
                {
                    Key = $"YAxis{i}",
                    Position = i % 2 == 0 ? AxisPosition.Left : AxisPosition.Right,
                    PositionTier = i / 2,
                    MajorGridlineStyle = LineStyle.Solid,
                    AxislineColor = color,
                    TicklineColor = color,
                    TextColor = color,
                    TitleColor = color
                };
                var series = new LineSeries { Color = color, XAxisKey = XAxis.Key, YAxisKey = yAxis.Key };
                PlotModel.Axes.Add(yAxis);
                PlotModel.Series.Add(series);
                var channel = new Channel(i, yAxis, series);
                channel.PropertyChanged += Channel_PropertyChanged;
                channel.PropertyGridPropertiesChanged += Channel_PropertyGridPropertiesChanged;
                channels.Add(channel);
            }

            ChannelCollection = channels;
            SelectedRulerChannel = ChannelCollection.FirstOrDefault();
            PlotModel.InvalidatePlot(true);
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new capture: the old points are dropped.
        /// </summary>
        public void Start()
        {
            ChannelCollection.ForEach(c => c.Series.Points.Clear());
            ResetXAxis();
            IsBusy = true;
        }

        /// <summary>
        /// The capture ended; its points are kept with their parameters.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
            ChannelCollection.ForEach(c => c.BackupChannelsPoints());
            UpdateChannelInfo();
            OnPropertyChanged(nameof(HasDataPoint));
        }

        public void Erase()
        {
            ChannelCollection.ForEach(c =>
            {
                c.Series.Points.Clear();
                c.BackupChannelsPoints();
            });
            UpdateChannelInfo();
            OnPropertyChanged(nameof(HasDataPoint));
            Center();
        }

        /// <summary>
        /// Fits the axes to the lines again, undoing zoom and pan; a fixed Y range keeps the
        /// channels' limits.
        /// </summary>
        public void Center()
        {
            ResetXAxis();
            foreach (var channel in ChannelCollection)
            {
                channel.YAxis.Minimum = FixedYRange ? channel.Minimum : double.NaN;
                channel.YAxis.Maximum = FixedYRange ? channel.Maximum : double.NaN;
                channel.YAxis.Reset();
            }

            PlotModel.InvalidatePlot(true);
        }

        public void ResetXAxis()
        {
            XAxis.Minimum = double.NaN;
            XAxis.Maximum = double.NaN;
            XAxis.Reset();
            PlotModel.InvalidatePlot(false);
        }

        public void UpdateChannelInfo()
        {
            ChannelInfos = ChannelCollection
                .Where(c => c.Series.IsVisible && c.Series.Points.Count > 0)
                .Select(c => Tuple.Create(
                    $"[{c.YAxis.Title}] Min: {c.Series.Points.Min(p => p.Y):F3} Max: {c.Series.Points.Max(p => p.Y):F3}",
                    Color.FromArgb(c.Series.Color.A, c.Series.Color.R, c.Series.Color.G, c.Series.Color.B)))
                .ToList();
        }

        /// <summary>
        /// Shows the grid rows, the axes and the lines in the current language.
        /// </summary>
        public void OnLocalized()
        {
            MethodsToolkit.LocalizeProperty(typeof(OscilloscopeModel));
            SetSamplePeriodDescription();
            XAxis.Title = _localizationManager.GetString("Time");
            ChannelCollection.ForEach(c => c.UpdatePlotAxisInfomation());
            UpdateChannelInfo();
            PlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Adds the sample interrupt to the text the grid shows for the sample period.
        /// </summary>
        public void SetSamplePeriodDescription()
        {
            var display = MethodsToolkit.GetPropertyAttribute<DisplayAttribute>(typeof(OscilloscopeModel), nameof(SamplePeriod));
            display.Description = $"{_localizationManager.GetString("SamplePeriodDescription")} (x {SampleInterruptTime} μs)";
        }

        /// <summary>
        /// The drive's sample interrupt in microseconds.
        /// </summary>
        public Task<double> GetSampleInterruptTimeAsync()
        {
            return Task.FromResult(SampleInterruptTime);
        }

        public void Dispose()
        {
            ChannelCollection.ForEach(c => c.Dispose());
        }

        /// <summary>
        /// A channel that takes several words takes the slots of the channels after it; they
        /// are hidden until it takes fewer.
        /// </summary>
        private void UpdateChannelsBrowsable()
        {
            var takenUntil = 0;
            foreach (var channel in ChannelCollection)
            {
                channel.Browsable = channel.Index >= takenUntil;
                if (channel.Browsable)
                {
                    takenUntil = channel.Index + (channel.IsValid ? channel.WordCount : 1);
                }
            }
        }

        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Channel.SelecteSpecifyDataType):
                case nameof(Channel.SelectedParameter):
                case nameof(Channel.SpecifyAddress):
                case nameof(Channel.EnableSpecifyAddress):
                    UpdateChannelsBrowsable();
                    break;
            }
        }

        private void Channel_PropertyGridPropertiesChanged(object sender, EventArgs e)
        {
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
