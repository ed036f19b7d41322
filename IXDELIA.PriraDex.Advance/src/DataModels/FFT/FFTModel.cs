/*
 * Holds the state behind an FFT view: the sampling settings shown in a property grid, the plotted
 * points, the axis bounds and the frequency and amplitude readouts. The parameter list, the typed
 * address and the data type stay in step through change handlers. Choosing a parameter pushes its
 * address and data type. Typing an address selects the matching parameter, or else the entry named
 * by Resources.OtherSampleParameter. Reset rebuilds the parameter list and shows or hides grid
 * entries by servo kind and authority, while PropertyGridChanged and CenterPlotEvent ask the view
 * to rebuild the grid and recenter the plot. Points saved by BackUpLinesData come back when the
 * address returns to the saved one, as long as no offline data types are loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Advance.DataServices;
using IXDELIA.PriraDex.Advance.Properties;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Attributes;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Interfaces;
using DataType = IXDELIA.PriraDex.Models.Enums.DataType;

namespace IXDELIA.PriraDex.Advance.DataModels.FFT
{
    /// <summary>
    /// Orders the property grid categories; the names match the Prompt values and
    /// LocalizableCategory keys used by the properties below.
    /// </summary>
    [CategoryOrder("OfflineFile", 0)]
    [CategoryOrder("Settings", 1)]
    [CategoryOrder("FirstFrequencyPoint", 2)]
    [CategoryOrder("SecondFrequencyPoint", 3)]
    [CategoryOrder("MaxFrequencyPoint", 4)]
    [CategoryOrder("OfflineFile", 5)]
    public class FFTModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The servo supplies the authority and connection-type checks used in Reset and
        /// ResetPropertyGridProperties, and the localization manager is handed to the data type
        /// helpers that Reset creates.
        /// </summary>
        public FFTModel(IServo servo, ILocalizationManager localizationManager)
        {
            // Points must exist before Erase runs, because Erase clears it and the SampleFrequency
            // setter it triggers reads Points.Count.
            Points = new ObservableCollection<OxyPlot.DataPoint>();
            // Erase runs while _sampleFrequency is still 0 and CenterPlotEvent has no handlers.
            // Without its flag, Erase leaves the three SpecifyDataTypes and Parameters members
            // alone, so it is fine that they are created later.
            Erase();
            // Five placeholders: a label line, then two name and value pairs whose values print
            // with three decimals, e.g. 12.34567 prints as 12.346.
            ShowTipStringFormat = "{0}\n{1}: {2:0.000}\n{3}: {4:0.000}";

            MaxXAxis = 500;
            AbsoluteXAxisMin = "50";

            // Takes the smallest value offered by SampleFrequencyItemsSource; Min throws on an
            // empty sequence, so that source must yield at least one value.
            var sampleFrequencyMin = Convert.ToInt32(new SampleFrequencyItemsSource().GetValues().Select(f => f.Value).Min());
            // Points is empty here, so this assignment recomputes MaxXAxis and AbsoluteXAxisMin
            // from the minimum frequency and replaces the values set just above. For example, a
            // minimum of 1000 gives MaxXAxis 500, XMajorStep 50 and AbsoluteXAxisMin "50".
            SampleFrequency = sampleFrequencyMin;

            _servo = servo;
            _localizationManager = localizationManager;
            Parameters = new OscilloscopeParameters();
            SpecifyDataTypes = new SpecifyDataTypes();
            OffLineFileDataTypes = new SpecifyDataTypes();
            // Subscribing here wires the selection chain: a new Parameters.SelectedItem flows into
            // SelectedParameter, and a new SpecifyDataTypes.SelectedItem flows into
            // SelecteSpecifyDataType.
            Parameters.PropertyChanged += Parameters_PropertyChanged;
            SpecifyDataTypes.PropertyChanged += SpecifyDataTypes_PropertyChanged;
        }


        ushort _axisNumber = 1;
        Color _curveColor = AvailableColors.ColorItems[0];
        int _xMajorStep = 500;
        double _points = 10000;
        private int _sampleFrequency;
        private SpecifyDataTypeHelper _selecteOffLineFileDataType;


        public long[] MFft = new long[1024]; //存储FFT结果
        public readonly long[,] MaxArray = new long[2, 2];
        // 两个最大值对应的傅里叶序列索引
        public readonly int[] IndexMax = new int[2];

        #region IO
        public float ScaleHeight = 401;												// 数据刻度高度，UI
        public float ScaleWidth = 617;   											// 数据刻度宽度，UI
        public long MMax;    														// 数值最大值
        public long MMin;    													    // 数值最小值
        #endregion

        [Browsable(false)]
        public bool IsOfflineData;

        #region 属性


        public event PropertyChangedEventHandler PropertyChanged;
        public event Action PropertyGridChanged;
        public event Action CenterPlotEvent;
        [Browsable(false)]
        public ObservableCollection<OxyPlot.DataPoint> Points { get; set; }
        [Browsable(false)]
        public long[] MPlot { get; set; } // 在图像上绘制的数据

        /// <summary>
        /// 伺服型号
        /// </summary>
        [Browsable(false)]
        public string ServoName { get; set; }

        /// <summary>
        /// 电机名称
        /// </summary>
        [Browsable(false)]
        public string MotorName { get; set; }

        /// <summary>
        /// 电机参数类
        /// </summary>
        [Browsable(false)]
        public IMotor Motor { get; set; }

        /// <summary>
        /// Snapshot of Points taken by BackUpLinesData. UpdateSeriesPoints copies it back only
        /// while SpecifyAddress equals the address saved with it, and Erase empties it.
        /// </summary>
        private readonly List<OxyPlot.DataPoint> _backupPoints = new List<OxyPlot.DataPoint>();

        private string _stringTipSwitch;
        [Browsable(false)]
        public string StringTipSwitch
        {
            get { return _stringTipSwitch; }
            set
            {
                _stringTipSwitch = value;
                OnPropertyChanged();
            }
        }

        private string _absoluteXAxisMin;
        [Browsable(false)]
        public string AbsoluteXAxisMin
        {
            get { return _absoluteXAxisMin; }
            set
            {
                _absoluteXAxisMin = value;
                OnPropertyChanged();
            }
        }

        private double _maxXAxis;
        [Browsable(false)]
        public double MaxXAxis
        {
            get { return _maxXAxis; }
            set
            {
                _maxXAxis = value;
                // The cast applies before the division, so this is integer division: 500 gives 50,
                // and 1005.7 gives 1005 / 10 = 100. Either way the axis gets about ten major
                // steps.
                XMajorStep = (int)_maxXAxis / 10;
                OnPropertyChanged();
            }
        }
        [Browsable(false)]
        public int XMajorStep
        {
            get { return _xMajorStep; }
            set
            {
                _xMajorStep = value;
                OnPropertyChanged();
            }
        }

        private double _progressValue;
        [Browsable(false)]
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        private int? _leftSeconds;
        [Browsable(false)]
        public int? LeftSeconds
        {
            get { return _leftSeconds; }
            set
            {
                _leftSeconds = value;
                OnPropertyChanged();
            }
        }
        [Browsable(false)]
        public int FreqFs { get; set; }

        private SavedLines _savedLines;
        [Browsable(false)]
        public SavedLines SavedLines
        {
            get { return _savedLines; }
            set
            {
                // A null assignment is ignored, so the getter keeps returning the last non-null
                // value and no change is raised.
                if (value != null)
                {
                    _savedLines = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _showTooltip;
        private string _showTipStringFormat;
        [Browsable(false)]
        public string ShowTipStringFormat
        {
            get
            {
                return _showTipStringFormat;
            }
            set
            {
                _showTipStringFormat = value;
                OnPropertyChanged();
            }
        }

        private double? _max;
        [Browsable(false)]
        public double? Max
        {
            get { return _max; }
            set
            {
                _max = value;
                OnPropertyChanged();
            }
        }


        private double? _min;
        [Browsable(false)]
        public double? Min
        {
            get { return _min; }
            set
            {
                _min = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public bool ShowTooltip
        {
            get { return _showTooltip; }
            set
            {
                _showTooltip = value;
                OnPropertyChanged();
            }
        }

        private bool _isBusy;
        [Browsable(false)]
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }
        [Browsable(false)]
        public OxyPlot.Series.LineSeries Series { get; }
        private readonly IServo _servo;
        [Browsable(false)]
        public bool EnableSpecifyAddress { get; set; }
        [Browsable(true)]
        [Display(Prompt = "Settings", ShortName = "SampleParameter")] //采样参数
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(0)]
        [Editor(typeof(OscilloscopeParametersEditor), typeof(OscilloscopeParametersEditor))]
        public OscilloscopeParameters Parameters { get; }
        [Browsable(false)]
        public bool IsFFTCurrentIntensityData { get; set; }

        // 关联的参数
        private OscilloscopeParameter _selectedParameterFFT;
        [Browsable(false)]
        public OscilloscopeParameter SelectedParameter
        {
            get { return _selectedParameterFFT; }
            set
            {
                // This equality guard ends the round trip with SpecifyAddress, whose setter writes
                // back into Parameters.SelectedItem.
                if (_selectedParameterFFT != value)
                {
                    _selectedParameterFFT = value;
                    // Only a listed parameter pushes its address and data type. Choosing the entry
                    // named by Resources.OtherSampleParameter leaves SpecifyAddress as it is, so a
                    // hand-entered address is kept.
                    if (_selectedParameterFFT != null && _selectedParameterFFT.Name != Resources.OtherSampleParameter)
                    {
                        // This runs the SpecifyAddress setter, which finds this same parameter by
                        // its address already selected, so no second selection change follows.
                        SpecifyAddress = (uint)_selectedParameterFFT.Address;
                        // GetSpecifyDataType returns null when no entry matches the mapped type.
                        // With only the Int16 and Int32 entries that Reset adds, an unsigned
                        // parameter type clears the data type selection.
                        SpecifyDataTypes.SelectedItem = GetSpecifyDataType();
                    }

                    // Loaded offline data owns the plot, so the backed-up device curve is restored
                    // or cleared only when no offline data types are present.
                    if (OffLineFileDataTypes.Items.Count == 0)
                        UpdateSeriesPoints();

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts at 0, so a first assignment of 0 is stopped by the setter's equality check and
        /// raises nothing.
        /// </summary>
        private uint _specifyAddress;
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        [Display(Prompt = "Settings", ShortName = "SpecifyAddress")]
        [Editor(typeof(BlackBoxSpecifyAddressEditor), typeof(BlackBoxSpecifyAddressEditor))]
        public uint SpecifyAddress
        {
            get { return _specifyAddress; }
            set
            {
                if (_specifyAddress != value)
                {
                    _specifyAddress = value;
                    //ParameterItem是参数属性界面选择的参数项，SepcifyAddress是选择采样参数框中的参数项之后，修改采样参数框相关项。
                    var sameAddressParameter = Parameters.Items.FirstOrDefault(p => p.Address == _specifyAddress) ??
                                               Parameters.Items.FirstOrDefault(p => p.Name == Resources.OtherSampleParameter);
                    // An already selected parameter is not reassigned. A new selection returns
                    // through Parameters_PropertyChanged into SelectedParameter, which writes back
                    // the same address, or none for the other entry, and so stops at the guard
                    // above.
                    if (sameAddressParameter != null && !sameAddressParameter.Equals(Parameters.SelectedItem))
                    {
                        Parameters.SelectedItem = sameAddressParameter;
                    }

                    if (OffLineFileDataTypes.Items.Count == 0)
                        UpdateSeriesPoints();

                    OnPropertyChanged();
                    // Raises PropertyGridChanged so the view rebuilds the grid after the address
                    // changes.
                    UpdatePropertyGrid();
                }
            }
        }

        [Display(Prompt = "Settings", ShortName = "SpecifyDataTypes")]
        [Editor(typeof(OsilloscopeDataTypesEditor), typeof(OsilloscopeDataTypesEditor))]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public SpecifyDataTypes SpecifyDataTypes { get; }

        private SpecifyDataTypeHelper _selecteSpecifyDataType;
        [Browsable(false)]
        public SpecifyDataTypeHelper SelecteSpecifyDataType
        {
            get { return _selecteSpecifyDataType; }
            set
            {
                _selecteSpecifyDataType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Range(1, 8) only configures the RangeIntEditor; this setter stores any value without
        /// clamping.
        /// </summary>
        private int _samplingRate = 1;
        [Display(Prompt = "Settings", ShortName = "SampleRate")]
        [IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors.Range(1, 8)]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        [Editor(typeof(RangeIntEditor), typeof(RangeIntEditor))]
        [Browsable(true)]
        public int SamplingRate
        {
            get => _samplingRate;
            set
            {
                _samplingRate = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// Choices come from SampleFrequencyItemsSource. ResetPropertyGridProperties shows this
        /// entry only for a serial servo.
        /// </summary>
        [Display(Prompt = "Settings", ShortName = "SampleFrequency")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(typeof(SampleFrequencyItemsSource))]
        public int SampleFrequency
        {
            get { return _sampleFrequency; }
            set
            {
                _sampleFrequency = value;
                OnPropertyChanged();
                // Axis bounds follow the frequency only while nothing is plotted, so a drawn curve
                // keeps its scale. MaxXAxis is half the sample frequency, the highest frequency an
                // FFT of those samples can resolve; e.g. 8000 gives MaxXAxis 4000 and
                // AbsoluteXAxisMin "400".
                if (Points.Count == 0)
                {
                    MaxXAxis = _sampleFrequency / 2;
                    AbsoluteXAxisMin = (_sampleFrequency / 20).ToString();
                }
            }
        }

        [Display(Prompt = "Settings", ShortName = "CurveColor")] //曲线颜色
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        public Color CurveColor
        {
            get { return _curveColor; }
            set
            {
                _curveColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The first and second frequency point readouts are read-only, are null after Erase, and
        /// are switched into view only for a serial servo.
        /// </summary>
        private double? _firstFrequency;
        [LocalizableCategory(typeof(Resources), "FirstFrequencyPoint")]
        [LocalizableDisplayName(typeof(Resources), "FrequencyUnit")]
        [LocalizableDescription(typeof(Resources), "FrequencyOfFirstFrequencyPoint")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(6)]
        [ReadOnly(true)]
        [Browsable(false)]
        public double? FirstFrequency
        {
            get { return _firstFrequency; }
            set
            {
                _firstFrequency = value;
                OnPropertyChanged();
            }
        }

        private double? _firstAmplitude;
        [LocalizableCategory(typeof(Resources), "FirstFrequencyPoint")]
        [LocalizableDisplayName(typeof(Resources), "Amplitude")]
        [LocalizableDescription(typeof(Resources), "AmplitudeOfFirstFrequencyPoint")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(7)]
        [ReadOnly(true)]
        [Browsable(false)]
        public double? FirstAmplitude
        {
            get { return _firstAmplitude; }
            set
            {
                _firstAmplitude = value;
                OnPropertyChanged();
            }
        }

        private double? _secondFrequency;
        [LocalizableCategory(typeof(Resources), "SecondFrequencyPoint")]
        [LocalizableDisplayName(typeof(Resources), "FrequencyUnit")]
        [LocalizableDescription(typeof(Resources), "FrequencyOfSecondFrequencyPoint")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(8)]
        [ReadOnly(true)]
        [Browsable(false)]
        public double? SecondFrequency
        {
            get { return _secondFrequency; }
            set
            {
                _secondFrequency = value;
                OnPropertyChanged();
            }
        }

        private double? _secondAmplitude;
        [LocalizableCategory(typeof(Resources), "SecondFrequencyPoint")]
        [LocalizableDisplayName(typeof(Resources), "Amplitude")]
        [LocalizableDescription(typeof(Resources), "AmplitudeOfSecondFrequencyPoint")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(9)]
        [ReadOnly(true)]
        [Browsable(false)]
        public double? SecondAmplitude
        {
            get { return _secondAmplitude; }
            set
            {
                _secondAmplitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only readouts for the maximum frequency point, shown for USB and offline servos;
        /// Erase resets both to null.
        /// </summary>
        private double? _maxFrequency;
        [Display(Prompt = "MaxFrequencyPoint", ShortName = "Advance_FFT_MaxFrequency")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(10)]
        [ReadOnly(true)]
        [Browsable(true)]
        public double? MaxFrequency
        {
            get { return _maxFrequency; }
            set
            {
                _maxFrequency = value;
                OnPropertyChanged();
            }
        }

        private double? _maxAmplitude;
        [Display(Prompt = "MaxFrequencyPoint", ShortName = "Advance_FFT_MaxAmplitude")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(11)]
        [ReadOnly(true)]
        [Browsable(true)]
        public double? MaxAmplitude
        {
            get { return _maxAmplitude; }
            set
            {
                _maxAmplitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// AutoGenerateField = false keeps this entry out of the grid until
        /// TogglePropertyBrowsability turns it on. Erase with needClearOfflineData hides it again.
        /// </summary>
        [Display(Prompt = "OfflineFile", ShortName = "FFT_SpecifyDataType",AutoGenerateField = false)]
        [Editor(typeof(OsilloscopeDataTypesEditor), typeof(OsilloscopeDataTypesEditor))]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(12)]
        public SpecifyDataTypes OffLineFileDataTypes { get; }
        #endregion

        private readonly ILocalizationManager _localizationManager;
        private uint _sampleAddressBackup;
        /// <summary>
        /// Stores the current points together with the current SpecifyAddress. This pairing lets
        /// UpdateSeriesPoints redraw them when that address is selected again.
        /// </summary>
        public void BackUpLinesData()
        {
            _backupPoints.Clear();
            _backupPoints.AddRange(Points);
            _sampleAddressBackup = SpecifyAddress;
        }
        public void Reset()
        {
            // Erasing first means no old curve, readouts or backup outlive the rebuilt parameter
            // list.
            Erase();
            Parameters.Items.Clear();
            SpecifyDataTypes.Items.Clear();
            // Fixed parameter list. Each entry is a raw Int16 value visible to the Viewer
            // authority, and only the third carries the Sampling property.
            Parameters.Items.Add(new OscilloscopeParameter { Name = "Oscilloscope_2_ID_47_Name", Unit = "rpm", Address = 3856, DataType = DataType.Int16, CalculateMethod = RawValueCalculateMethod.Raw, Authority = Authority.Viewer });
            Parameters.Items.Add(new OscilloscopeParameter { Name = "Oscilloscope_2_ID_48_Name", Unit = "rpm", Address = 3857, DataType = DataType.Int16, CalculateMethod = RawValueCalculateMethod.Raw, Authority = Authority.Viewer });
            Parameters.Items.Add(new OscilloscopeParameter { Name = "Oscilloscope_2_ID_18_Name", Unit = "%", Address = 3872, DataType = DataType.Int16, CalculateMethod = RawValueCalculateMethod.Raw, Authority = Authority.Viewer, Property = OscilloscopeParameterProperty.Sampling });
            Parameters.Items.Add(new OscilloscopeParameter { Name = "Oscilloscope_2_ID_19_Name", Unit = "%", Address = 3873, DataType = DataType.Int16, CalculateMethod = RawValueCalculateMethod.Raw, Authority = Authority.Viewer });
            // Only an admin gets this extra Int16 entry at address 0.
            if (_servo.CurrentAuthority == Authority.Admin)
                Parameters.Items.Add(new OscilloscopeParameter() { Name = "OtherSampleParameter", Address = 0, DataType = DataType.Int16 });
            // Only Int16 and Int32 are offered. The first, Int16, is preselected, and
            // SpecifyDataTypes_PropertyChanged copies that selection into SelecteSpecifyDataType
            // when it is reported.
            SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager) { SpecifyDataType = SpecifyDataType.Int16 });
            SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager) { SpecifyDataType = SpecifyDataType.Int32 });
            SpecifyDataTypes.SelectedItem = SpecifyDataTypes.Items.First();
            // Prefers the parameter named Oscilloscope_2_ID_18_Name, matched case-insensitively,
            // and falls back to the first entry. Selecting it sets SpecifyAddress and the data
            // type through SelectedParameter.
            var dataStream = Parameters.Items.FirstOrDefault(p => string.Equals(p.Name, "Oscilloscope_2_ID_18_Name", StringComparison.OrdinalIgnoreCase));
            Parameters.SelectedItem = dataStream ?? Parameters.Items.First();

            // Grid entries are shown or hidden only after both lists are rebuilt, and
            // UpdatePropertyGrid then raises a final PropertyGridChanged.
            ResetPropertyGridProperties();
            UpdatePropertyGrid();
        }

        private void UpdatePropertyGrid()
        {
            PropertyGridChanged?.Invoke();
        }

        public void Erase(bool needClearOfflineData = false)
        {
            Points.Clear();
            // Reassigning the current frequency reruns its setter now that Points is empty, which
            // resets MaxXAxis and AbsoluteXAxisMin to match that frequency.
            SampleFrequency = _sampleFrequency;
            // The readouts go to null, so stale values from an earlier run are not shown beside an
            // empty plot.
            FirstFrequency = null;
            SecondFrequency = null;
            FirstAmplitude = null;
            SecondAmplitude = null;
            MaxAmplitude = null;
            MaxFrequency = null;

            // Only when asked does Erase drop loaded offline data types and hide their grid entry;
            // otherwise OffLineFileDataTypes is left untouched.
            if (needClearOfflineData)
            {
                OffLineFileDataTypes?.Items?.Clear();
                TogglePropertyBrowsability(nameof(OffLineFileDataTypes), false);

            }

            // Clearing the backup means a later address switch cannot bring back points from
            // before this erase.
            _backupPoints.Clear();
            Center();
        }

        /// <summary>
        /// Marks the model busy and clears the previous run; IsBusy stays true until Stop is
        /// called.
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
        /// USB and offline servos show the parameter list, the sampling rate and the maximum
        /// frequency point, with address and data type shown only to an admin. A serial servo
        /// instead shows the first and second frequency points and the sample frequency. Any other
        /// servo type is left unchanged.
        /// </summary>
        private void ResetPropertyGridProperties()
        {
            if (_servo as USBServo != null || _servo as OfflineServo != null)
            {
                bool enabled = _servo.CurrentAuthority == Authority.Admin;
                TogglePropertyBrowsability(nameof(SpecifyAddress), enabled);
                TogglePropertyBrowsability(nameof(SpecifyDataTypes), enabled);
                TogglePropertyBrowsability(nameof(FirstFrequency), false);
                TogglePropertyBrowsability(nameof(FirstAmplitude), false);
                TogglePropertyBrowsability(nameof(SecondFrequency), false);
                TogglePropertyBrowsability(nameof(SecondAmplitude), false);
                TogglePropertyBrowsability(nameof(SampleFrequency), false);

                TogglePropertyBrowsability(nameof(MaxFrequency), true);
                TogglePropertyBrowsability(nameof(MaxAmplitude), true);

                TogglePropertyBrowsability(nameof(Parameters), true);
                TogglePropertyBrowsability(nameof(SamplingRate), true);
            }
            else if (_servo as SerialServo != null)
            {
                //UseSerialOsilloscope
                TogglePropertyBrowsability(nameof(Parameters), false);
                TogglePropertyBrowsability(nameof(SpecifyAddress), false);
                TogglePropertyBrowsability(nameof(SpecifyDataTypes), false);
                TogglePropertyBrowsability(nameof(MaxFrequency), false);
                TogglePropertyBrowsability(nameof(MaxAmplitude), false);

                TogglePropertyBrowsability(nameof(SamplingRate), false);

                TogglePropertyBrowsability(nameof(FirstFrequency), true);
                TogglePropertyBrowsability(nameof(FirstAmplitude), true);
                TogglePropertyBrowsability(nameof(SecondFrequency), true);
                TogglePropertyBrowsability(nameof(SecondAmplitude), true);
                TogglePropertyBrowsability(nameof(SampleFrequency), true);
            }
        }

        /// <summary>
        /// Sets the AutoGenerateField flag on the DisplayAttribute of the named property of the
        /// runtime type, then raises PropertyGridChanged on every call. The name must match a
        /// property exactly, which the nameof calls here guarantee.
        /// </summary>
        public void TogglePropertyBrowsability(string propertyName, bool showable)
        {
            Methods.SetPropertyAttribute<DisplayAttribute>(GetType(), propertyName, nameof(DisplayAttribute.AutoGenerateField), showable);
            UpdatePropertyGrid();
        }

        /// <summary>
        /// Setters call this without arguments, and CallerMemberName fills in the property name.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Copies the data type selection into SelecteSpecifyDataType and ignores every other
        /// property change on SpecifyDataTypes.
        /// </summary>
        private void SpecifyDataTypes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SpecifyDataTypes.SelectedItem))
            {
                SelecteSpecifyDataType = SpecifyDataTypes.SelectedItem;
            }
        }

        /// <summary>
        /// Requires SelectedParameter to be non-null; the SelectedParameter setter checks this
        /// before calling.
        /// </summary>
        private SpecifyDataTypeHelper GetSpecifyDataType()
        {
            var dataType = ConvertParameterDataTypeToSpecifyDataType(SelectedParameter.DataType);
            return
                SpecifyDataTypes.Items.FirstOrDefault(
                    t => (SpecifyDataType)t.SpecifyDataType == dataType);
        }

        /// <summary>
        /// Each listed DataType maps to the SpecifyDataType of the same name. Any other value falls
        /// back to Int16.
        /// </summary>
        private SpecifyDataType ConvertParameterDataTypeToSpecifyDataType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Uint64:
                    return SpecifyDataType.Uint64;
                case DataType.Uint32:
                    return SpecifyDataType.Uint32;
                case DataType.Uint16:
                    return SpecifyDataType.Uint16;
                case DataType.Uint8:
                    return SpecifyDataType.Uint8;
                case DataType.Int32:
                    return SpecifyDataType.Int32;
                case DataType.Int16:
                    return SpecifyDataType.Int16;
                default:
                    return SpecifyDataType.Int16;
            }
        }

        /// <summary>
        /// Forwards the parameter chosen in the grid into SelectedParameter, which starts the
        /// address and data type sync.
        /// </summary>
        private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameters.SelectedItem))
            {
                SelectedParameter = Parameters.SelectedItem;
            }
        }

        /// <summary>
        /// Redraws the curve for the current address. The backup returns only if it was taken at
        /// this address: backed up at 3872, switching to 3873 leaves the plot empty, and switching
        /// back restores it. Before any backup, the saved address is 0 and the list is empty.
        /// </summary>
        private void UpdateSeriesPoints()
        {
            Points.Clear();
            if (SpecifyAddress == _sampleAddressBackup)
            {
                Points.AddRange(_backupPoints);
            }

            Center();
        }

        /// <summary>
        /// Raises CenterPlotEvent so the view recenters the plot; Erase and UpdateSeriesPoints both
        /// end with this call.
        /// </summary>
        public void Center()
        {
            CenterPlotEvent?.Invoke();
        }

        /// <summary>
        /// Passes the runtime type rather than FFTModel itself, so a derived model hands over its
        /// own type.
        /// </summary>
        internal void OnLocalized()
        {
            MethodsToolkit.LocalizeProperty(GetType());
        }
    }
}
