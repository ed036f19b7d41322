using CommonServiceLocator;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Interfaces;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    /// <summary>
    /// One channel of the oscilloscope: the sampled parameter (or a raw address), the data type
    /// its words are read as, and the Y axis and line it is drawn on. Choosing a parameter picks
    /// the data type of the parameter, so a channel always knows how many 16-bit words it takes.
    /// </summary>
    public sealed class Channel : INotifyPropertyChanged, IDisposable
    {
        private readonly ILocalizationManager _localizationManager;
        private readonly List<DataPoint> _backupPoints = new List<DataPoint>();
        private readonly object _lock = new object();
        private CancellationTokenSource _cts;
        private bool _browsable;
        private bool _enableSpecifyAddress;
        private OscilloscopeParameter _selectedParameter;
        private SpecifyDataTypeHelper _selecteSpecifyDataType;
        private bool _showChannel;
        private uint _specifyAddress;
        private double _minimum;
        private double _maximum = 100;
        private long _realPointCount;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the rows the property grid shows for this channel change.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        /// <summary>
        /// The axis must already belong to the plot model, because the setters redraw it.
        /// </summary>
        public Channel(int index, Axis yAxis, LineSeries series)
        {
            Index = index;
            YAxis = yAxis;
            Series = series;
            _localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            Parameters = new OscilloscopeParameters();
            Parameters.PropertyChanged += Parameters_PropertyChanged;
            SpecifyDataTypes = new SpecifyDataTypes();
            SpecifyDataTypes.PropertyChanged += SpecifyDataTypes_PropertyChanged;
            Browsable = true;
            ShowChannel = false;
            StartOrStopMonitorYRange(true);
        }

        [Browsable(false)]
        public int Index { get; }

        [Browsable(false)]
        public Axis YAxis { get; }

        [Browsable(false)]
        public LineSeries Series { get; }

        /// <summary>
        /// False while the words of this channel's slot are taken by a wider channel before it.
        /// Hiding the channel also hides its line.
        /// </summary>
        [Browsable(false)]
        public bool Browsable
        {
            get => _browsable;
            set
            {
                if (_browsable != value)
                {
                    _browsable = value;
                    ShowChannel = value && IsValid;
                    OnPropertyChanged();
                    PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The parameter's name key, or "ch1 0x001A" for a raw address.
        /// </summary>
        [Browsable(false)]
        public string DisplayName => EnableSpecifyAddress && ShowChannel
            ? $"ch{Index + 1} 0x{Convert.ToString(SpecifyAddress, 16).PadLeft(4, '0').ToUpper()}"
            : SelectedParameter?.Name ?? "";

        [Browsable(false)]
        public bool EnableSpecifyAddress
        {
            get => _enableSpecifyAddress;
            set
            {
                if (_enableSpecifyAddress != value)
                {
                    _enableSpecifyAddress = value;
                    UpdatePlotAxisInfomation();
                    OnPropertyChanged();
                    PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A raw address of 0, or a parameter at address 0 ("None"), samples nothing.
        /// </summary>
        [Browsable(false)]
        public bool IsValid => EnableSpecifyAddress ? SpecifyAddress != 0 : SelectedParameter != null && SelectedParameter.Address != 0;

        [Editor(typeof(OscilloscopeParametersEditor), typeof(OscilloscopeParametersEditor))]
        [PropertyOrder(0)]
        public OscilloscopeParameters Parameters { get; }

        [Browsable(false)]
        public OscilloscopeParameter SelectedParameter
        {
            get => _selectedParameter;
            set
            {
                if (ReferenceEquals(_selectedParameter, value))
                {
                    return;
                }

                _selectedParameter = value;
                // The "other" entry keeps the address typed by the user; any other parameter
                // brings its own.
                if (value != null && value.Name != "OtherSampleParameter")
                {
                    _specifyAddress = (uint)value.Address;
                    OnPropertyChanged(nameof(SpecifyAddress));
                }

                if (!ReferenceEquals(Parameters.SelectedItem, value))
                {
                    Parameters.SelectedItem = value;
                }

                if (value != null && !EnableSpecifyAddress)
                {
                    SpecifyDataTypes.SelectedItem = GetSpecifyDataType();
                }

                ShowChannel = Browsable && IsValid;
                UpdateSeriesPoints();
                UpdatePlotAxisInfomation();
                OnPropertyChanged();
            }
        }

        [PropertyOrder(1)]
        [Editor(typeof(SpecifyAddressEditor), typeof(SpecifyAddressEditor))]
        public uint SpecifyAddress
        {
            get => _specifyAddress;
            set
            {
                if (_specifyAddress == value)
                {
                    return;
                }

                _specifyAddress = value;
                // An address no parameter of the list has falls back to the "other" entry.
                var parameter = Parameters.Items.FirstOrDefault(p => p.Address == value && p.Name != "OtherSampleParameter")
                                ?? Parameters.Items.FirstOrDefault(p => p.Name == "OtherSampleParameter");
                if (parameter != null)
                {
                    SelectedParameter = parameter;
                }

                ShowChannel = Browsable && IsValid;
                UpdateSeriesPoints();
                UpdatePlotAxisInfomation();
                OnPropertyChanged();
            }
        }

        [PropertyOrder(2)]
        [Editor(typeof(OsilloscopeDataTypesEditor), typeof(OsilloscopeDataTypesEditor))]
        public SpecifyDataTypes SpecifyDataTypes { get; }

        [Browsable(false)]
        public SpecifyDataTypeHelper SelecteSpecifyDataType
        {
            get => _selecteSpecifyDataType;
            set
            {
                _selecteSpecifyDataType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The 16-bit words one sample of this channel takes: 1, 2 for 32-bit and float, 4 for
        /// 64-bit.
        /// </summary>
        [Browsable(false)]
        public int WordCount
        {
            get
            {
                switch (SelecteSpecifyDataType?.TryGetSpecifyDataTypeEnum())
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
        }

        [PropertyOrder(3)]
        public bool ShowChannel
        {
            get => _showChannel;
            set
            {
                _showChannel = value;
                YAxis.IsAxisVisible = value;
                YAxis.IsZoomEnabled = value;
                YAxis.IsPanEnabled = value;
                Series.IsVisible = value;
                RefreshPlot();
                OnPropertyChanged();
            }
        }

        [PropertyOrder(4)]
        public double Minimum
        {
            get => _minimum;
            set
            {
                // The range stays at least 1 wide.
                _minimum = Math.Round(Math.Min(value, Maximum - 1), 2);
                YAxis.Minimum = _minimum;
                YAxis.Maximum = Maximum;
                YAxis.Reset();
                RefreshPlot();
                OnPropertyChanged();
            }
        }

        [PropertyOrder(5)]
        public double Maximum
        {
            get => _maximum;
            set
            {
                _maximum = Math.Round(value, 2);
                if (_maximum - Minimum < 1)
                {
                    Minimum = _maximum - 1;
                }

                YAxis.Maximum = _maximum;
                YAxis.Minimum = Minimum;
                YAxis.Reset();
                RefreshPlot();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Samples taken since the trace started; the trace's X values count from it.
        /// </summary>
        [Browsable(false)]
        public long RealPointCount
        {
            get => _realPointCount;
            set
            {
                lock (_lock)
                {
                    _realPointCount = value;
                }
            }
        }

        /// <summary>
        /// The data type of the selected parameter among this channel's choices: its words
        /// (calculate method) and its sign, or the first choice when none fits.
        /// </summary>
        public SpecifyDataTypeHelper GetSpecifyDataType()
        {
            var parameter = SelectedParameter;
            var signed = parameter.DataType == DataType.Short || parameter.DataType == DataType.Int
                         || parameter.DataType == DataType.Int64;
            SpecifyDataType type;
            switch (parameter.CalculateMethod)
            {
                case RawValueCalculateMethod.Two:
                case RawValueCalculateMethod.Two_II:
                    type = parameter.DataType == DataType.FloatPoint ? SpecifyDataType.Float
                        : signed ? SpecifyDataType.Int32 : SpecifyDataType.Int32U;
                    break;
                case RawValueCalculateMethod.Four:
                    type = signed ? SpecifyDataType.Int64 : SpecifyDataType.Int64U;
                    break;
                default:
                    type = signed ? SpecifyDataType.Int16 : SpecifyDataType.Int16U;
                    break;
            }

            return SpecifyDataTypes.Items.FirstOrDefault(t => t.TryGetSpecifyDataTypeEnum() == type)
                   ?? SpecifyDataTypes.Items.FirstOrDefault();
        }

        /// <summary>
        /// Keeps the points drawn for the current parameter (or address), so choosing it again
        /// shows them again.
        /// </summary>
        public void BackupChannelsPoints()
        {
            Series.Tag = EnableSpecifyAddress ? (object)SpecifyAddress : SelectedParameter;
            _backupPoints.Clear();
            _backupPoints.AddRange(Series.Points);
        }

        /// <summary>
        /// While on, Minimum and Maximum follow the axis as the user zooms and pans (polled every
        /// 100 ms).
        /// </summary>
        public void StartOrStopMonitorYRange(bool canMonitor = false)
        {
            _cts?.Cancel();
            if (!canMonitor)
            {
                return;
            }

            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    RefreshYRangeProperties();
                    await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                }
            }, token);
        }

        /// <summary>
        /// Shows the parameter's name in the current language on the axis and the line.
        /// </summary>
        public void UpdatePlotAxisInfomation()
        {
            var title = EnableSpecifyAddress ? DisplayName : _localizationManager.GetString(DisplayName);
            YAxis.Title = Series.Title = string.IsNullOrEmpty(title) ? DisplayName : title;
            YAxis.Unit = EnableSpecifyAddress ? null : SelectedParameter?.Unit;
            Series.TrackerFormatString = "{1}: {2:0.00} " + Series.XAxis?.Unit + "\n{3}: {4:0.00} " + YAxis.Unit;
            RefreshPlot();
            OnPropertyChanged(nameof(DisplayName));
        }

        public void Dispose()
        {
            _cts?.Cancel();
        }

        private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OscilloscopeParameters.SelectedItem))
            {
                SelectedParameter = Parameters.SelectedItem;
            }
        }

        private void SpecifyDataTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SpecifyDataTypes.SelectedItem))
            {
                SelecteSpecifyDataType = SpecifyDataTypes.SelectedItem;
            }
        }

        /// <summary>
        /// Copies the range left by zooming into the fields, past the setters, so the zoom stays.
        /// </summary>
        private void RefreshYRangeProperties()
        {
            var minimum = Math.Round(YAxis.ActualMinimum, 2);
            if (!double.IsNaN(minimum) && Math.Abs(minimum - _minimum) > 0.001)
            {
                _minimum = minimum;
                OnPropertyChanged(nameof(Minimum));
            }

            var maximum = Math.Round(YAxis.ActualMaximum, 2);
            if (!double.IsNaN(maximum) && Math.Abs(maximum - _maximum) > 0.001)
            {
                _maximum = maximum;
                OnPropertyChanged(nameof(Maximum));
            }
        }

        /// <summary>
        /// The points kept by BackupChannelsPoints come back only for the source they were drawn
        /// for; any other source starts empty.
        /// </summary>
        private void UpdateSeriesPoints()
        {
            Series.Points.Clear();
            var source = EnableSpecifyAddress ? (object)SpecifyAddress : SelectedParameter;
            if (Series.Tag != null && Series.Tag.Equals(source))
            {
                Series.Points.AddRange(_backupPoints);
            }
        }

        private void RefreshPlot()
        {
            YAxis.PlotModel?.InvalidatePlot(true);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
