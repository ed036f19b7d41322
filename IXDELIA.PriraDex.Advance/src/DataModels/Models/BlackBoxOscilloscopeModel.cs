using CommonServiceLocator;
using IXDELIA.PriraDex.Advance.DataModels.Enumerations;
using IXDELIA.PriraDex.Advance.DataServices;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Interfaces;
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
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.DataModels.Models
{
    /// <summary>
    /// The settings and the plot of the black box page. The recorder has 16 sample slots; each
    /// channel is drawn on the one time axis with its own Y axis. A channel whose data type takes
    /// several 16-bit words also takes the slots of the channels after it, which are then hidden.
    /// </summary>
    public class BlackBoxOscilloscopeModel : INotifyPropertyChanged, IDisposable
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

        /// <summary>
        /// The sample period and pre-trigger count last set on any black box page; the alarm
        /// marker of the view is placed from them.
        /// </summary>
        public static int _samplePeriod;
        public static int _preTriggerPP;

        private readonly IServo _servo;
        private readonly ILocalizationManager _localizationManager;
        private string _blackBoxTriggerMode = Enumerations.BlackBoxTriggerMode.Any.ToString();
        private string _blackBoxTriggerWay = Enumerations.BlackBoxTriggerWay.Close.ToString();
        private double _triggerThreshold;
        private bool _isBusy;
        private double _progressValue;
        private bool _showDataPoints;
        private bool _showToolTip;
        private bool _userRuler;
        private bool _initializedSampleParameters;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the rows of the property grid change (a channel shown or hidden).
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        public BlackBoxOscilloscopeModel(IServo servo)
        {
            _servo = servo;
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
            XAxis.Title = _localizationManager.GetString("Time");
        }

        #region Settings

        /// <summary>
        /// A BlackBoxTriggerMode name: the fault the recorder triggers on.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "BlackBoxTriggerMode", AutoGenerateField = true)]
        [ItemsSource(typeof(EnumNamesItemsSource<BlackBoxTriggerMode>))]
        [PropertyOrder(0)]
        public string BlackBoxTriggerMode
        {
            get => _blackBoxTriggerMode;
            set => SetProperty(ref _blackBoxTriggerMode, value);
        }

        /// <summary>
        /// A BlackBoxTriggerWay name: closed, continuous or single.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "BlackBoxTriggerWay", AutoGenerateField = true)]
        [ItemsSource(typeof(EnumNamesItemsSource<BlackBoxTriggerWay>))]
        [PropertyOrder(1)]
        public string BlackBoxTriggerWay
        {
            get => _blackBoxTriggerWay;
            set => SetProperty(ref _blackBoxTriggerWay, value);
        }

        [Display(Prompt = "SampleSetting", ShortName = "TriggerThreshold", AutoGenerateField = false)]
        [PropertyOrder(2)]
        public double TriggerThreshold
        {
            get => _triggerThreshold;
            set => SetProperty(ref _triggerThreshold, value);
        }

        /// <summary>
        /// In sample interrupts.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "SamplePeriod", AutoGenerateField = true)]
        [PropertyOrder(3)]
        public int SamplePeriod
        {
            get => _samplePeriod;
            set
            {
                _samplePeriod = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The number of points recorded before the trigger.
        /// </summary>
        [Display(Prompt = "SampleSetting", ShortName = "PreTriggerPP", AutoGenerateField = true)]
        [PropertyOrder(4)]
        public int PreTriggerPP
        {
            get => _preTriggerPP;
            set
            {
                _preTriggerPP = value;
                OnPropertyChanged();
            }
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
        public List<BlackBoxChannel> BlackBoxChannelCollection { get; private set; } = new List<BlackBoxChannel>();

        [Browsable(false)]
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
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
        public bool HasDataPoint => BlackBoxChannelCollection.Any(c => c.Series.Points.Count > 0);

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
        public bool UserRuler
        {
            get => _userRuler;
            set => SetProperty(ref _userRuler, value);
        }

        /// <summary>
        /// The drive register of each sample slot, in slot order: a channel's address and, for a
        /// data type of several words, the addresses after it; 0 for a slot sampling nothing.
        /// </summary>
        [Browsable(false)]
        public IReadOnlyList<int> SampleParametersAddresses
        {
            get
            {
                var addresses = new List<int>();
                foreach (var channel in BlackBoxChannelCollection.Where(c => c.Browsable))
                {
                    for (var word = 0; word < (channel.IsValid ? WordCount(channel) : 1); word++)
                    {
                        addresses.Add(channel.IsValid ? (int)channel.SpecifyAddress + word : 0);
                    }
                }

                return addresses;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes channelsCount empty channels, each with its own Y axis and line.
        /// </summary>
        public void Reset(int channelsCount)
        {
            foreach (var channel in BlackBoxChannelCollection)
            {
                channel.PropertyChanged -= Channel_PropertyChanged;
                channel.PropertyGridPropertiesChanged -= Channel_PropertyGridPropertiesChanged;
                channel.Dispose();
            }

            var channels = new List<BlackBoxChannel>();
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
                    MajorGridlineStyle = LineStyle.Solid
                };
                var series = new LineSeries { Color = color, XAxisKey = XAxis.Key, YAxisKey = yAxis.Key };
                PlotModel.Axes.Add(yAxis);
                PlotModel.Series.Add(series);
                var channel = new BlackBoxChannel(i, yAxis, series, _servo);
                channel.PropertyChanged += Channel_PropertyChanged;
                channel.PropertyGridPropertiesChanged += Channel_PropertyGridPropertiesChanged;
                channels.Add(channel);
            }

            BlackBoxChannelCollection = channels;
            OnPropertyChanged(nameof(BlackBoxChannelCollection));
            PlotModel.InvalidatePlot(true);
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new reading: the old points are dropped.
        /// </summary>
        public void Start()
        {
            BlackBoxChannelCollection.ForEach(c => c.Series.Points.Clear());
            ResetXAxis();
            IsBusy = true;
        }

        /// <summary>
        /// The reading ended; its points are kept with their parameters.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
            BlackBoxChannelCollection.ForEach(c => c.BackupChannelsPoints());
            OnPropertyChanged(nameof(HasDataPoint));
        }

        public void Erase()
        {
            BlackBoxChannelCollection.ForEach(c =>
            {
                c.Series.Points.Clear();
                c.BackupChannelsPoints();
            });
            OnPropertyChanged(nameof(HasDataPoint));
            Center();
        }

        /// <summary>
        /// Fits the axes to the lines again, undoing zoom and pan.
        /// </summary>
        public void Center()
        {
            ResetXAxis();
            foreach (var channel in BlackBoxChannelCollection)
            {
                channel.YAxis.Minimum = double.NaN;
                channel.YAxis.Maximum = double.NaN;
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

        /// <summary>
        /// Shows the grid rows and the time axis in the current language.
        /// </summary>
        public void OnLocalized()
        {
            MethodsToolkit.LocalizeProperty(typeof(BlackBoxOscilloscopeModel));
            SetSamplePeriodDescription();
            XAxis.Title = _localizationManager.GetString("Time");
            PlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Adds the sample interrupt to the text the grid shows for the sample period.
        /// </summary>
        public void SetSamplePeriodDescription()
        {
            var display = MethodsToolkit.GetPropertyAttribute<DisplayAttribute>(typeof(BlackBoxOscilloscopeModel), nameof(SamplePeriod));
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
            BlackBoxChannelCollection.ForEach(c => c.Dispose());
        }

        /// <summary>
        /// The 16-bit words a channel's data type takes: 1, 2 (32-bit and float) or 4 (64-bit).
        /// </summary>
        private static int WordCount(BlackBoxChannel channel)
        {
            switch (channel.SelecteSpecifyDataType?.TryGetSpecifyDataTypeEnum())
            {
                case SpecifyDataType.Int32:
                case SpecifyDataType.Int32U:
                case SpecifyDataType.Float:
                    return 2;
                case SpecifyDataType.Int64:
                case SpecifyDataType.Int64U:
                    return 4;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// A channel that takes several words takes the slots of the channels after it; they are
        /// hidden until it takes fewer.
        /// </summary>
        private void UpdateChannelsBrowsable()
        {
            var takenUntil = 0;
            foreach (var channel in BlackBoxChannelCollection)
            {
                channel.Browsable = channel.Index >= takenUntil;
                if (channel.Browsable)
                {
                    takenUntil = channel.Index + (channel.IsValid ? WordCount(channel) : 1);
                }
            }
        }

        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BlackBoxChannel.SelecteSpecifyDataType):
                case nameof(BlackBoxChannel.SelectedParameter):
                case nameof(BlackBoxChannel.SpecifyAddress):
                case nameof(BlackBoxChannel.EnableSpecifyAddress):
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
