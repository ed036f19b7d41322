/*
 * Models one trace of a black-box oscilloscope plot by wrapping an OxyPlot Y axis and line series
 * passed in by the caller, and exposes their settings as property-grid properties. The shown
 * sample is picked either from the Parameters list or by a raw SpecifyAddress, and the two setters
 * keep each other in step, retitling the axis and restoring backed-up points when the choice
 * changes. The Y range can be set as Minimum/Maximum or as YMedian/YOffset, which feed each other.
 * A background loop started in the constructor polls the axis every 100 ms and copies its actual
 * range back into those properties after zooming or panning. Dispose stops that loop.
 */
using CommonServiceLocator;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Interfaces;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using IXDELIA.PriraDex.Advance.ViewModels;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Advance.Converters;
using Prism.Ioc;
using IXDELIA.PriraDex.Models.DataModels;
using System.Windows;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Advance.DataModels.Models
{
    /// <summary>
    /// The attributes control how the Xceed property grid presents a channel object, and conversion
    /// for the grid goes through BlackBoxChannelTypeConverter.
    /// </summary>
    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.HideTypePropertyValueAttribute]
    [ExpandableObject(false)]
    [TypeConverter(typeof(BlackBoxChannelTypeConverter))]    
    public sealed class BlackBoxChannel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after Browsable changes, once PropertyChanged has fired, so a listener can
        /// rebuild the set of properties shown in the grid.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        /// <summary>
        /// Token source for the Y range polling loop. StartOrStopMonitorYRange replaces it on each
        /// start and Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Set once in the constructor; GetChannel is its only user in this class.
        /// </summary>
        protected IServo _servo;

        #region Browsable
        private bool _browsable;

        [Browsable(false)]
        [ExpandableObject(false)]
        public bool Browsable
        {
            get { return _browsable; }
            // Acts only on a real change. Hiding a channel from the grid also turns ShowChannel
            // off, while making it browsable again leaves ShowChannel as it was.
            set
            {
                if (_browsable != value)
                {
                    _browsable = value;
                    OnPropertyChanged();

                    if (!_browsable)
                        ShowChannel = false;

                    PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion Browsable

         #region DisplayName
         [Browsable(false)]
        public string DisplayName
        {
            // Computed on each read, and no PropertyChanged is raised for DisplayName itself.
            get
            {
                if (ShowChannel && EnableSpecifyAddress)
                {
                    // Example: Index 0 and SpecifyAddress 0x1A give hex "1a", padded to "001a" and
                    // upper-cased, so the text is "ch1 0x001A". Addresses wider than four hex
                    // digits are not cut.
                    return $"ch{Index + 1} 0x{Convert.ToString(SpecifyAddress, 16).PadLeft(4, '0').ToUpper()}";
                }
                // In parameter mode, or while the channel is hidden, the selected parameter's name
                // is used, or an empty string when nothing is selected.
                return SelectedParameter?.Name??"";
            }
        }
        #endregion DisplayName

        #region EnableSpecifyAddress
        private bool _enableSpecifyAddress;

        [Browsable(false)]
        [PropertyOrder(6)]
        public bool EnableSpecifyAddress
        {
            get
            {
                return _enableSpecifyAddress;
            }

            set
            {
                // Switching mode retitles the axis but does not call UpdateSeriesPoints, so the
                // points on the series stay as they are.
                if (_enableSpecifyAddress != value)
                {
                    _enableSpecifyAddress = value;
                    UpdatePlotAxisInfomation();
                    OnPropertyChanged();

                }
            }
        }
        #endregion EnableSpecifyAddress

        #region Index
        [Browsable(false)]
        [ExpandableObject(false)]
        public int Index
        { get; }
        #endregion Index

        #region IsValid
        /// <summary>
        /// Simple validation
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            // An address of 0 marks the channel as not configured in whichever mode is active.
            get
            {
                if (EnableSpecifyAddress == true)
                {
                    if (SpecifyAddress == 0)
                        return false;
                }
                else
                {
                    // With no selected parameter the lifted comparison null == 0 is false, so this
                    // branch then yields true.
                    if (SelectedParameter?.Address == 0)
                        return false;
                }
                return true;
            }
        }
        #endregion IsValid

        #region Parameters
        /// <summary>
        /// The grid edits this list through OscilloscopeParametersEditor. When its SelectedItem
        /// changes, Parameters_PropertyChanged copies it into SelectedParameter.
        /// </summary>
        [ExpandableObject(false)]
        [Display(ShortName = "SampleParameter", AutoGenerateField = true)]
        [Editor(typeof(OscilloscopeParametersEditor), typeof(OscilloscopeParametersEditor))]
        [PropertyOrder(0)]
        public BlackBoxOscilloscopeParameters Parameters { get; }
        #endregion Parameters

        #region SelectedParameter

        private BlackBoxOscilloscopeParameter _selectedParameter;

        [Browsable(false)]
        public BlackBoxOscilloscopeParameter SelectedParameter
        {
            get
            {
                return _selectedParameter;
            }

            set
            {
                if (_selectedParameter != value)
                {
                    _selectedParameter = value;
                    // The channel is shown only for a non-null parameter with a non-zero address,
                    // and only while it is browsable; otherwise it is hidden.
                    ShowChannel = _selectedParameter != null && _selectedParameter.Address != 0 && Browsable;
                    // Restores the backed-up points if they were taken for this parameter, then
                    // resets the axis title, unit and range for the new choice.
                    this.UpdateSeriesPoints();
                    UpdatePlotAxisInfomation();
                    // The "OtherSampleParameter" entry keeps whatever SpecifyAddress holds. Any
                    // other entry pushes its own address there, which runs the SpecifyAddress
                    // setter when the value differs.
                    if (_selectedParameter != null && _selectedParameter.Name != "OtherSampleParameter")
                    {
                        SpecifyAddress = (uint)_selectedParameter.Address;
                    }
                    OnPropertyChanged();
                    // Every change of selection clears the static BlackBoxParaSet flag on
                    // BlackBoxViewModelBase.
                    BlackBoxViewModelBase.BlackBoxParaSet = false;
                }
            }
        }

        /// <summary>
        /// Awaits _servo.ReadRangeAsync with the arguments 0x2210 and 0x8 and materializes the
        /// result as a list; it reads or changes no channel state.
        /// </summary>
        public async Task<IEnumerable<int>> GetChannel()
        {
            return (await _servo.ReadRangeAsync(0x2210, 0x8)).ToList();
        }
        #endregion SelectedParameter

        #region SpecifyAddress
        private uint _specifyAddress;

        [Display(ShortName = "SpecifyAddress", AutoGenerateField = false)]
        [PropertyOrder(2)]
        [Editor(typeof(BlackBoxSpecifyAddressEditor), typeof(BlackBoxSpecifyAddressEditor))]
        public uint SpecifyAddress
        {
            get { return _specifyAddress; }
            set
            {
                if (_specifyAddress != value)
                {
                    // The field is stored before the lookup. When the SelectedParameter setter
                    // below writes SpecifyAddress back with the same value, the inequality check
                    // stops the re-entry.
                    _specifyAddress = value;
                                        
                    // The lookup is limited to entries on the same axis as the current selection;
                    // with no selection nothing matches here. An address with no match falls
                    // back to the "OtherSampleParameter" entry.
                    var param = Parameters.Items
                        .Where(p => p.AxisIndex == SelectedParameter?.AxisIndex)
                        .ToList()
                        .FirstOrDefault(p => p.Address == _specifyAddress)
                        ?? Parameters.Items.FirstOrDefault(p => p.Name == "OtherSampleParameter");
                    // Precondition: Parameters.Items must hold either a same-axis entry with this
                    // address or an "OtherSampleParameter" entry, because param is used without a
                    // null check. When the fallback entry is taken, it is given the typed address.
                    param.Address = (int)_specifyAddress;
                    // Only a different entry is pushed into both SelectedParameter and the list's
                    // SelectedItem. If the list reports that change, Parameters_PropertyChanged
                    // assigns the same value again, and the SelectedParameter equality check
                    // ignores it.
                    if (!param.Equals(Parameters.SelectedItem))
                    {
                        this.SelectedParameter = param;
                        Parameters.SelectedItem = this._selectedParameter;
                    }
                    UpdateSeriesPoints();
                    UpdatePlotAxisInfomation();
                    OnPropertyChanged();
                }
            }
        }
        #endregion SpecifyAddress

        #region SpecifyDataTypes
        [Display(ShortName = "SpecifyDataTypes", AutoGenerateField = false)]
        [Editor(typeof(OsilloscopeDataTypesEditor), typeof(OsilloscopeDataTypesEditor))]
        [PropertyOrder(4)]
        public SpecifyDataTypes SpecifyDataTypes { get; }
        #endregion SpecifyDataTypes

        #region Color
        [Display(ShortName = "LineColor")]
        [Editor(typeof(IXDELIA.Controls.UserControls.ColorEditor), typeof(IXDELIA.Controls.UserControls.ColorEditor))]
        [PropertyOrder(6)]
        public Color Color
        {
            get { return _color; }
            set
            {
                // There is no equality check, so each assignment redraws. The WPF color string
                // "#AARRGGBB" is parsed into an OxyColor. The axis parts take it at once, while
                // the series color is set inside UpdatePlotProperty so the plot is invalidated
                // afterwards.
                _color = value;
                var color = OxyColor.Parse(_color.ToString());
                YAxis.TitleColor = YAxis.TextColor = YAxis.TicklineColor = YAxis.AxislineColor = color;
                UpdatePlotProperty(() =>
                {
                    //更改曲线颜色
                    Series.Color = OxyColor.Parse(value.ToString());
                });
                OnPropertyChanged();
            }
        }
        private Color _color;
        #endregion Color

        #region Minimum
        [Browsable(false)]
        [Display(ShortName = "MinimumY")]
        [Editor(typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor), typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor))]
        [PropertyOrder(8)]
        [DefaultValue(0)]
        public double Minimum
        {
            get { return _minimum; }
            set
            {
                // The value goes through three steps: it is clamped to ±ulong.MaxValue, kept at
                // least 1 below Maximum, then rounded to 2 decimals. Example: with Maximum 100,
                // both 99.5 and 100.2 become 99. Only Minimum moves; Maximum is left alone.
                _minimum = value;
                CheckYAxisValueRange(ref _minimum);

                if (_minimum >= Maximum || Maximum - _minimum < 1)
                {
                    _minimum = Maximum - 1;
                }

                _minimum = Math.Round(_minimum, 2);

                // Both limits are written to the axis, and Reset clears any zoom or pan so the new
                // range is shown.
                UpdatePlotProperty(() =>
                {
                    YAxis.Minimum = _minimum;
                    YAxis.Maximum = Maximum;
                    YAxis.Reset();
                });

                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        [Display(ShortName = "MinimumOfYAxis", AutoGenerateField = false)]
        [PropertyOrder(8)]
        [ReadOnly(true)]
        public double MinimumValue
        {
            // Read-only mirror of Minimum for the grid. The setter discards the value and only
            // raises PropertyChanged for MinimumValue.
            get { return Minimum; }
            set
            {
                //不要删除
                OnPropertyChanged();
            }
        }
        private double _minimum;
        #endregion Minimum

        #region Maximum
        [Browsable(false)]
        [Display(ShortName = "MaximumY")]
        [Editor(typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor), typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor))]
        [PropertyOrder(10)]
        [DefaultValue(0)]
        public double Maximum
        {
            get { return _maximum; }
            set
            {
                // Stored before the checks so the Minimum setter, which reads Maximum, already
                // sees the new value.
                _maximum = value;
                CheckYAxisValueRange(ref _maximum);

                // Unlike the Minimum setter, this fixes a too-small span by moving Minimum down.
                // Example: with Minimum 0, setting Maximum to 0.4 gives 0.4 - 0 < 1, so Minimum
                // becomes -0.6 and the span is exactly 1.
                if (_maximum <= Minimum || _maximum - Minimum < 1)
                {
                    Minimum = _maximum - 1;
                }

                // Rounding happens after Minimum was derived, so Minimum is computed from the
                // unrounded value.
                _maximum = Math.Round(_maximum, 2);

                UpdatePlotProperty(() =>
                {
                    YAxis.Maximum = _maximum;
                    YAxis.Minimum = Minimum;
                    YAxis.Reset();
                });

                OnPropertyChanged();
            }
        }
        
        [Browsable(false)]
        [Display(ShortName = "MaximumOfYAxis", AutoGenerateField = false)]
        [PropertyOrder(10)]
        [ReadOnly(true)]
        public double MaximumValue
        {
            get { return Maximum; }
            set
            {
                //不要删除
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The starting range is 0 to 100, matching YMedian 50 and YOffset 50.
        /// </summary>
        private double _maximum = 100;
        #endregion Maximum

        #region SelecteSpecifyDataType
        private SpecifyDataTypeHelper _selecteSpecifyDataType;

        [Browsable(false)]
        public SpecifyDataTypeHelper SelecteSpecifyDataType
        {
            get
            {
                return _selecteSpecifyDataType;
            }

            set
            {
                _selecteSpecifyDataType = value;
                OnPropertyChanged();
            }
        }
        #endregion SelecteSpecifyDataType

        #region Series
        [Browsable(false)]
        public LineSeries Series
        { get; }
        #endregion Series

        #region RealPointCount
        private long _realPointsCount;

        [Browsable(false)]
        public long RealPointCount
        {
            get
            {
                return _realPointsCount;
            }
            set
            {
                // Only the setter takes _lock; the getter reads the field without it.
                lock (_lock)
                {
                    _realPointsCount = value;
                }
            }
        }
        #endregion RealPointCount

        #region 监控页面Y轴属性

        #region YMedian                
        [Display(ShortName = "Monitor_YOffset")]
        [PropertyOrder(12)]
        [Editor(typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor), typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor))]
        public double YMedian
        {
            // The getter reports the median rounded to one decimal. The field can carry more
            // digits when RefreshYRangeProperties writes it.
            get { return Math.Round(_yMedian, 1); }
            set
            {
                // Out-of-range values are dropped silently, with no notification. The check uses
                // the stored offset as the half-span.
                if (value + _yOffset > long.MaxValue || value - _yOffset < long.MinValue)
                    return;

                _yMedian = Math.Round(value, 1);
                UpdateYRange();
                OnPropertyChanged();
            }
        }
        private double _yMedian = 50;
        /// <summary>
        /// YOffset is the half-span: median 50 with offset 50 gives Maximum 100 and Minimum 0.
        /// </summary>
        private void UpdateYRange()
        {
            // Maximum is set first, and its setter may push Minimum down to keep a span of 1; the
            // next line then sets the final Minimum. Example: going from 0..100 to median -100
            // with offset 50, Maximum -50 first drags Minimum to -51, then Minimum becomes -150.
            Maximum = this.YMedian + this.YOffset;
            Minimum = this.YMedian - this.YOffset;
        }
        #endregion YMedian

        #region YOffset        
        [Display(ShortName = "Monitor_YAmplitude")]
        [PropertyOrder(14)]
        [Editor(typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor), typeof(IXDELIA.Controls.UserControls.RangeDoubleEditor))]
        public double YOffset
        {
            get { return Math.Round(_yOffset, 1); }
            set
            {
                // Values below 0.001 are ignored. A value such as 0.04 passes but rounds to 0.
                // UpdateYRange then sets Maximum and Minimum both to the median, and the Minimum
                // setter widens that to median - 1.
                if (value / 2.0f + _yMedian > long.MaxValue || value < Math.Pow(10,-3))
                    return;

                _yOffset = Math.Round(value, 1);
                UpdateYRange();
                OnPropertyChanged();
            }
        }
        private double _yOffset = 50;
        #endregion YOffset

        #region ShowChannel
        private bool _showChannel;

        [Display(ShortName = "ShowChannel")]
        [PropertyOrder(16)]
        public bool ShowChannel
        {
            get
            {
                return _showChannel;
            }

            set
            {
                // There is no equality check. Visibility, zoom and pan all follow the value inside
                // UpdatePlotProperty, and then the plot is redrawn.
                _showChannel = value;

                UpdatePlotProperty(() =>
                {
                    ShowYAxis = value;
                    YAxis.IsZoomEnabled = value;
                    YAxis.IsPanEnabled = value;
                    Series.IsVisible = value;
                });
                // This runs after the lambda, so ShowYAxis ends false whichever value was set. The
                // axis stays hidden until Series_MouseDown shows it again.
                ShowYAxis = false;
                // Grid lines follow the channel's visibility, and that setter also reapplies the Y
                // range.
                ShowGridLine = value;
                OnPropertyChanged();
            }
        }
        #endregion ShowChannel

        #region ShowGridLine
        private bool _showGridLine;
        /// <summary>
        /// Taken from the axis in the constructor and used to restore grid lines after they were
        /// set to zero thickness.
        /// </summary>
        private readonly double _gridLineThickness;

        [Display(ShortName = "ShowGridLine")]
        [PropertyOrder(18)]
        public bool ShowGridLine
        {
            get
            {
                return _showGridLine;
            }

            set
            {
                // Reassigning Maximum and Minimum reruns their clamping and pushes the range to
                // the axis before the grid style changes.
                UpdateYAxisRange();
                _showGridLine = value;
                // The thickness is set directly and the style inside UpdatePlotProperty, so a
                // single redraw follows.
                YAxis.MajorGridlineThickness = _showGridLine ? _gridLineThickness : 0;
                UpdatePlotProperty(() =>
                {
                    YAxis.MajorGridlineStyle = value ? LineStyle.Solid : LineStyle.None;
                });
                OnPropertyChanged();
            }
        }
        #endregion ShowGridLine

        #region ShowYAxis      
        [Display(ShortName = "ShowYAxis")]
        [PropertyOrder(16)]
        public bool ShowYAxis
        {
            get
            {
                return _showYAxis;
            }

            set
            {
                _showYAxis = value;
                UpdatePlotProperty(() =>
                    {
                        YAxis.IsAxisVisible = value;
                    });

                OnPropertyChanged();
            }

        }
        /// <summary>
        /// This field is static, so all channels share one value. ShowYAxis on any channel returns
        /// whatever any of them wrote last, while each setter changes only its own axis.
        /// </summary>
        public static bool _showYAxis;
        #endregion ShowYAxis

        #region YAxis
        [Browsable(false)]
        public Axis YAxis
        {
            get;
        }
        #endregion YAxis

        #endregion 监控页面Y轴属性

        #region Constructor
        [ExpandableObject(false)]
        public BlackBoxChannel(int index, Axis yAxis, LineSeries series, IServo servo)
        {
            // GetChannel reads from the drive of the model that holds this channel.
            _servo = servo;
            this.Index = index;
            this.YAxis = yAxis;
            // Captured before ShowChannel runs below, because ShowGridLine writes
            // MajorGridlineThickness.
            _gridLineThickness = YAxis.MajorGridlineThickness;
            this.Series = series;
            // Browsable and ShowChannel redraw through RefreshPlot, which dereferences
            // YAxis.PlotModel. So YAxis and Series must be assigned first, and the axis must
            // already belong to a plot model.
            Browsable = true;
            ShowChannel = true;

            this.Parameters = new BlackBoxOscilloscopeParameters();
            this.Parameters.PropertyChanged += Parameters_PropertyChanged;
            // The service locator must be configured before a channel is built.
            // UpdatePlotAxisInfomation uses this manager for titles.
            _localizationManager = ServiceLocator.Current.GetInstance<ILocalizationManager>();
            SpecifyDataTypes = new SpecifyDataTypes();
            this.SpecifyDataTypes.PropertyChanged += SpecifyDataTypes_PropertyChanged;

            // Polling starts at once and runs until Dispose or StartOrStopMonitorYRange(false).
            StartOrStopMonitorYRange(true);
            // Clicking the trace toggles its axis.
            Series.MouseDown += Series_MouseDown;
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Mirrors the data-type list's SelectedItem into SelecteSpecifyDataType; other property
        /// names are ignored.
        /// </summary>
        private void SpecifyDataTypes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                SelecteSpecifyDataType = SpecifyDataTypes.SelectedItem;
            }
        }

        private void Series_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            // Flips the axis directly. ShowYAxis then writes the same value again, stores it in
            // the shared static field and redraws.
            YAxis.IsAxisVisible = !YAxis.IsAxisVisible;
            ShowYAxis = YAxis.IsAxisVisible;
        }

        /// <summary>
        /// 检查轴的范围值，防止出现double值无限大
        /// </summary>
        /// <param name="axisValue"></param>
        private void CheckYAxisValueRange(ref double axisValue)
        {
            // Values beyond ±ulong.MaxValue (about 1.8e19), including infinities, are clamped to
            // that magnitude with their sign kept. NaN fails the comparison and passes through
            // unchanged.
            var maxAxisRange = ulong.MaxValue;
            var coeff = axisValue < 0 ? -1 : 1;
            if (Math.Abs(axisValue) > maxAxisRange)
            {
                axisValue = coeff < 0 ? -1.0f * maxAxisRange : maxAxisRange;
            }
        }

        /// <summary>
        /// Returns the SpecifyDataTypes entry whose TryGetSpecifyDataTypeEnum matches the selected
        /// parameter's data type, or null when none matches. SelectedParameter must be non-null.
        /// </summary>
        public SpecifyDataTypeHelper GetSpecifyDataType()
        {
            var specifyDataType = ConvertParameterDataTypeToSpecifyDataType(SelectedParameter.DataType.ToString());
            return SpecifyDataTypes.Items.FirstOrDefault(t => t.TryGetSpecifyDataTypeEnum() == specifyDataType);
        }

        private SpecifyDataType ConvertParameterDataTypeToSpecifyDataType(String dataTypeName)
        {
            // The name is parsed into Models.Enums.DataType, and Enum.Parse throws if it is not a
            // member name of that enum.
            IXDELIA.PriraDex.Models.Enums.DataType dataType = (IXDELIA.PriraDex.Models.Enums.DataType)Enum.Parse(typeof(IXDELIA.PriraDex.Models.Enums.DataType), dataTypeName);
            switch (dataType)
            {
                case IXDELIA.PriraDex.Models.Enums.DataType.UInt32:
                    return SpecifyDataType.uInt32;
                case IXDELIA.PriraDex.Models.Enums.DataType.Int32:
                    return SpecifyDataType.int32;
                case IXDELIA.PriraDex.Models.Enums.DataType.UInt16Hex:
                    return SpecifyDataType.uInt16Hex;
                case IXDELIA.PriraDex.Models.Enums.DataType.UInt64:
                    return SpecifyDataType.uInt64;
                case IXDELIA.PriraDex.Models.Enums.DataType.Int16:
                    return SpecifyDataType.int16;
                case IXDELIA.PriraDex.Models.Enums.DataType.UInt16:
                    return SpecifyDataType.uInt16;
                case IXDELIA.PriraDex.Models.Enums.DataType.Boolean:
                    return SpecifyDataType.boolean;
                // Any DataType member without a case maps to uInt16.
                default:
                    return SpecifyDataType.uInt16;   
            }
        }

        /// <summary>
        /// 进行资源清理
        /// </summary>
        public void Dispose()
        {
            // Cancelling ends the polling loop at its next delay; no other state is released here.
            _cts?.Cancel();
        }

        /// <summary>
        /// 通知
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 刷新波形
        /// </summary>
        private void RefreshPlot()
        {
            // InvalidatePlot(true) makes OxyPlot update the series data as well as redraw.
            YAxis.PlotModel.InvalidatePlot(true);
        }
        /// <summary>
        /// Mirrors the parameter list's selection into SelectedParameter, which runs the full
        /// selection logic.
        /// </summary>
        private void Parameters_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                this.SelectedParameter = Parameters.SelectedItem;
            }
        }

        /// <summary>
        /// 刷新y轴范围
        /// </summary>
        private void RefreshYRangeProperties()
        {
            // The backing fields are written directly, not through the setters. Polled values are
            // therefore not clamped, not written back to the axis and do not Reset the user's
            // zoom; only the notifications go out. This runs on the thread-pool loop, so the
            // events are raised off the UI thread.
            var temp = Math.Round(YAxis.ActualMinimum, 2);
            // Changes of 0.001 or less after rounding are not reported.
            if (Math.Abs(temp - _minimum) > 0.001)
            {
                _minimum = temp;
                OnPropertyChanged("Minimum");
                OnPropertyChanged("MinimumValue");
            }
            temp = Math.Round(YAxis.ActualMaximum, 2);
            if (Math.Abs(temp - _maximum) > 0.001)
            {
                _maximum = temp;
                OnPropertyChanged("Maximum");
                OnPropertyChanged("MaximumValue");
            }

            // Half the span becomes the offset, and the minimum plus that half becomes the median.
            // Example: an actual range of -10.004 to 89.996 rounds to -10 and 90, giving offset 50
            // and median 40. YOffset is only rewritten when the median moves, so a span change
            // around the same centre leaves it unchanged.
            temp = Math.Round((_maximum - _minimum) / 2, 2);
            var tmpMedian = temp + _minimum;
            if (Math.Abs(tmpMedian - YMedian) > 0.001)
            {
                _yMedian = tmpMedian;
                OnPropertyChanged("YMedian");

                _yOffset = temp;
                OnPropertyChanged("YOffset");
            }
        }

        /// <summary>
        /// Passing true cancels any running loop and starts a new one; passing false only cancels.
        /// The loop refreshes every 100 ms. On cancellation Task.Delay throws, which ends the task
        /// as cancelled.
        /// </summary>
        public void StartOrStopMonitorYRange(bool canMonitor)
        {
            if (canMonitor)
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        RefreshYRangeProperties();
                        await Task.Delay(TimeSpan.FromMilliseconds(100), this._cts.Token);
                    }
                }
                , _cts.Token);
            }
            else
            {
                _cts?.Cancel();
            }
        }

        /// <summary>
        /// 根据显示地址修改坐标轴上名称和单位
        /// </summary>
        private void UpdatePlotAxisInfomation()
        {
            // Setting both limits to NaN lets OxyPlot pick the range automatically, and the
            // polling loop then copies that actual range into Minimum and Maximum.
            UpdatePlotProperty(() =>
            {
                YAxis.Minimum = double.NaN;
                YAxis.Maximum = double.NaN;
                // In address mode the generated "chN 0x…" text is shown as it is. Otherwise the
                // parameter name is used as a key for the localization manager, and the series
                // gets the same title.
                YAxis.Title = Series.Title = EnableSpecifyAddress ? DisplayName : _localizationManager.GetString(DisplayName);
                // Raw addresses carry no unit.
                YAxis.Unit = EnableSpecifyAddress ? null : SelectedParameter?.Unit;
                // OxyPlot fills {1} and {2} with the X axis title and value, and {3} and {4} with
                // the Y axis title and value. The units follow the two-decimal values.
                Series.TrackerFormatString = "{1}: {2:0.00} " + Series.XAxis?.Unit + "\n{3}: {4:0.00} " + Series.YAxis?.Unit;
            });
        }

        /// <summary>
        /// 更新轴以及波形修改后刷新波形
        /// </summary>
        private void UpdatePlotProperty(Action action = null)
        {
            // The action runs synchronously on the caller's thread, then the plot is invalidated.
            // With no action this only redraws.
            if (action != null) action();
            RefreshPlot();
        }

        /// <summary>
        /// 更新y轴项
        /// </summary>
        private void UpdateYAxisRange()
        {
            // Assigning each property to itself reruns both setters, so the current values are
            // clamped again and pushed to the axis.
            Maximum = Maximum;
            Minimum = Minimum;
        }

        /// <summary>
        /// 更新数据点
        /// </summary>
        private void UpdateSeriesPoints()
        {
            // Points are always cleared. The backup is put back only when Series.Tag matches the
            // current key: the address in address mode, the parameter object otherwise. Example: a
            // backup tagged with address 0x1A is not restored after switching to parameter mode,
            // so the trace stays empty.
            Series.Points.Clear();
            if (EnableSpecifyAddress)
            {
                // Tag holds a boxed uint here, and Equals compares its value with SpecifyAddress.
                if (Series?.Tag?.Equals(SpecifyAddress) == true)
                {
                    Series.Points.AddRange(_backupPoints);
                }
            }
            else
            {
                if (Series?.Tag?.Equals(SelectedParameter) == true)
                {
                    Series.Points.AddRange(_backupPoints);
                }
            }
        }

        /// <summary>
        /// 备份波形对应的地址和显示的数据
        /// </summary>
        public void BackupChannelsPoints()
        {
            // Tags the series with the current key so UpdateSeriesPoints can tell which source the
            // backup belongs to.
            if (EnableSpecifyAddress)
            {
                Series.Tag = SpecifyAddress;
            }
            else
            {
                Series.Tag = SelectedParameter;
            }
            _backupPoints.Clear();
            // DataPoint is a struct, so this copy is unaffected when Series.Points is cleared
            // later.
            _backupPoints.AddRange(Series.Points);
        }

        #endregion Methods
        #region Members
        /// <summary>
        /// Points saved by BackupChannelsPoints and replayed by UpdateSeriesPoints.
        /// </summary>
        private readonly List<DataPoint> _backupPoints = new List<DataPoint>();

        protected readonly IContainerProvider _containerProvider;

        private ILocalizationManager _localizationManager;

        private List<int> channellist = new List<int>();

        /// <summary>
        /// Guards writes to _realPointsCount.
        /// </summary>
        private object _lock = new object();
        #endregion Members
    }
}
