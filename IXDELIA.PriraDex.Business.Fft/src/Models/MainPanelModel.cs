/*
 * Keeps the state of an FFT spectrum panel: plotted points, sample frequency, X-axis range
 * strings, two marked frequency points with their amplitudes, and a busy flag. Setters raise
 * PropertyChanged so a bound view and a property grid refresh. Start marks the model busy, which
 * is copied to the shared current device's IsSampling, and then calls Erase. Erase clears the
 * points, resets Min and Max through Center, and reassigns SampleFrequency so the axis defaults
 * are recomputed while the point list is empty. Points must exist before Erase runs, because both
 * Erase and the SampleFrequency setter read it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using IXDELIA.PriraDex.Business.Fft.Annotations;
using IXDELIA.PriraDex.Business.Fft.DataServices;
using IXDELIA.PriraDex.Business.Fft.Properties;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Models;
using OxyPlot;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Item = Xceed.Wpf.Toolkit.PropertyGrid.Attributes.Item;

namespace IXDELIA.PriraDex.Business.Fft.Models
{
    /// <summary>
    /// These attributes rank the three property grid categories; PropertyOrder on each property
    /// sets the order inside them.
    /// </summary>
    [LocalizableCategoryOrder(typeof (Resources), "Setting", 0)]
    [LocalizableCategoryOrder(typeof (Resources), "FirstFrequencyPoint", 1)]
    [LocalizableCategoryOrder(typeof (Resources), "SecondFrequencyPoint", 2)]
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        private string _stringTipSwitch;
        private bool _isBusy;
        private ushort _axisNumber = 1;
        private double? _firstAmplitude;
        private double? _firstFrequency;
        private double? _max;
        private double? _min;
        private int _sampleFrequency;
        private double? _secondAmplitude;
        private double? _secondFrequency;
        private double _progressValue;
        private int? _leftSeconds;
        private bool _showTooltip;
        private string _showTipStringFormat;
        private string _absoluteXAxisMin;
        [Browsable(false)]
        public bool IsOfflineData;
        private string _maxXAxis;
        private SavedLines _savedLines;

        /// <summary>
        /// MMax and MMin are public fields with no change notification, unlike the Max and Min
        /// properties below.
        /// </summary>
        public long MMax;
        public long MMin;

        /// <summary>
        /// The initial colour is the first entry of the shared AvailableColors, so construction
        /// throws if that collection is empty.
        /// </summary>
        private Color _curveColor = Global.Shared.Instances.AvailableColors[0];

        /// <summary>
        /// The constructor overwrites this default through the MaxXAxis setter, so 500 only holds
        /// until construction finishes.
        /// </summary>
        private int _xMajorStep = 500;

        private double _points = 10000;
        /// <summary>
        /// The arrays have fixed sizes; MaxArray and IndexMax are readonly references, but their
        /// elements can still be written.
        /// </summary>
        public long[] MFft = new long[1024];
        public readonly long[,] MaxArray = new long[2, 2];
        public readonly int[] IndexMax = new int[2];
        public float ScaleHeight = 401;
        public float ScaleWidth = 617;

        /// <summary>
        /// Order matters: Points, then Erase, then the literal axis strings, then SampleFrequency.
        /// SampleFrequency is set last and recomputes MaxXAxis and AbsoluteXAxisMin, so the literal
        /// "500" and "50" are replaced.
        /// </summary>
        public MainPanelModel()
        {
            // Must come before Erase, which clears this collection and whose SampleFrequency
            // assignment reads Points.Count.
            Points = new ObservableCollection<DataPoint>();
            Erase();
            // Five placeholders: a plain first item, then two label/value pairs with values shown
            // to three decimals.
            ShowTipStringFormat = "{0}\n{1}: {2:0.000}\n{3}: {4:0.000}";
            MaxXAxis = "500";
            AbsoluteXAxisMin = "50";
            // Takes the smallest value offered by the item source; Min throws if the source yields
            // nothing.
            SampleFrequency = Convert.ToInt32(new SampleFrequencyItemsSource().GetValues().Min(f => f.Value));
        }

        /// <summary>
        ///     All of the points in series.
        /// </summary>
        public ObservableCollection<DataPoint> Points { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until something assigns it.
        /// </summary>
        public long[] MPlot { get; set; }

        [Browsable(false)]
        public string ServoName { get; set; }

        [Browsable(false)]
        public string MotorName { get; set; }

        [Browsable(false)]
        public Motor Motor { get; set; }

        [Browsable(false)]
        public string StringTipSwitch
        {
            get { return _stringTipSwitch; }
            set
            {
                _stringTipSwitch = value;
                OnPropertyChanged(nameof(StringTipSwitch));
            }
        }

        [Browsable(false)]
        public string AbsoluteXAxisMin
        {
            get { return _absoluteXAxisMin; }
            set
            {
                _absoluteXAxisMin = value;
                OnPropertyChanged(nameof(AbsoluteXAxisMin));
            }
        }

        [Browsable(false)]
        public string MaxXAxis
        {
            get { return _maxXAxis; }
            set
            {
                _maxXAxis = value;
                // The cast applies to the parsed double before the integer division: "1250.7"
                // gives 1250, then 125; any value below "10" gives 0. A non-numeric string makes
                // Parse throw after the field has already been stored, so no notification is
                // raised.
                XMajorStep = (int) double.Parse(_maxXAxis)/10;
                OnPropertyChanged(nameof(MaxXAxis));
            }
        }

        [Browsable(false)]
        public int XMajorStep
        {
            get { return _xMajorStep; }
            set
            {
                _xMajorStep = value;
                OnPropertyChanged(nameof(XMajorStep));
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

        /// <summary>
        ///     时间
        /// </summary>
        [Browsable(false)]
        public int? LeftSeconds
        {
            get { return _leftSeconds; }
            set
            {
                _leftSeconds = value;
                OnPropertyChanged(nameof(LeftSeconds));
            }
        }

        [Browsable(false)]
        public SavedLines SavedLines
        {
            get { return _savedLines; }
            set
            {
                // A null assignment is ignored, and the previous value and listeners stay as they
                // were.
                if (value != null)
                {
                    _savedLines = value;
                    OnPropertyChanged(nameof(SavedLines));
                }
            }
        }

        [Browsable(false)]
        public string ShowTipStringFormat
        {
            get { return _showTipStringFormat; }
            set
            {
                _showTipStringFormat = value;
                OnPropertyChanged(nameof(ShowTipStringFormat));
            }
        }

        /// <summary>
        ///     参数编号
        /// </summary>
        [LocalizableCategory(typeof (Resources), "Setting")]
        [LocalizableDisplayName(typeof (Resources), "AxisNumber")]
        [LocalizableDescription(typeof (Resources), "SetAxisNumber")]
        [PropertyOrder(0)]
        [ReadOnly(true)]
        public ushort AxisNumber
        {
            get { return _axisNumber; }
            set
            {
                _axisNumber = value;
                OnPropertyChanged("AxisNumber");
            }
        }

        [LocalizableCategory(typeof (Resources), "FirstFrequencyPoint")]
        [LocalizableDisplayName(typeof (Resources), "Amplitude")]
        [LocalizableDescription(typeof (Resources), "AmplitudeOfFirstFrequencyPoint")]
        [PropertyOrder(4)]
        [ReadOnly(true)]
        public double? FirstAmplitude
        {
            get { return _firstAmplitude; }
            set
            {
                _firstAmplitude = value;
                OnPropertyChanged(nameof(FirstAmplitude));
            }
        }

        [LocalizableCategory(typeof (Resources), "FirstFrequencyPoint")]
        [LocalizableDisplayName(typeof (Resources), "FrequencyUnit")]
        [LocalizableDescription(typeof (Resources), "FrequencyOfFirstFrequencyPoint")]
        [PropertyOrder(3)]
        [ReadOnly(true)]
        public double? FirstFrequency
        {
            get { return _firstFrequency; }
            set
            {
                _firstFrequency = value;
                OnPropertyChanged(nameof(FirstFrequency));
            }
        }

        public double? Max
        {
            get { return _max; }
            set
            {
                _max = value;
                OnPropertyChanged(nameof(Max));
            }
        }

        public double? Min
        {
            get { return _min; }
            set
            {
                _min = value;
                OnPropertyChanged(nameof(Min));
            }
        }

        [Browsable(true)]
        [LocalizableCategory(typeof (Resources), "Setting")]
        [LocalizableDisplayName(typeof (Resources), "SampleFrequency")]
        [LocalizableDescription(typeof (Resources), "SampleFrequencyDescription")]
        [PropertyOrder(1)]
        [ItemsSource(typeof (SampleFrequencyItemsSource))]
        public int SampleFrequency
        {
            get { return _sampleFrequency; }
            set
            {
                _sampleFrequency = value;
                OnPropertyChanged(nameof(SampleFrequency));


                // Axis defaults follow the sample frequency only while nothing is plotted. For
                // example, 20000 gives MaxXAxis "10000" (XMajorStep 1000) and AbsoluteXAxisMin
                // "1000"; integer division truncates, so 15 gives "7" and "0".
                if (Points.Count == 0)
                {
                    MaxXAxis = (_sampleFrequency/2).ToString();
                    AbsoluteXAxisMin = (_sampleFrequency/20).ToString();
                }
            }
        }

        [Browsable(true)]
        [LocalizableCategory(typeof (Resources), "Setting")]
        [LocalizableDisplayName(typeof (Resources), "CurveColor")]
        [LocalizableDescription(typeof (Resources), "CurveColor")]
        [PropertyOrder(2)]
        public Color CurveColor
        {
            get { return _curveColor; }
            set
            {
                _curveColor = value;
                OnPropertyChanged(nameof(CurveColor));
            }
        }

        [LocalizableCategory(typeof (Resources), "SecondFrequencyPoint")]
        [LocalizableDisplayName(typeof (Resources), "Amplitude")]
        [LocalizableDescription(typeof (Resources), "AmplitudeOfSecondFrequencyPoint")]
        [PropertyOrder(6)]
        [ReadOnly(true)]
        public double? SecondAmplitude
        {
            get { return _secondAmplitude; }
            set
            {
                _secondAmplitude = value;
                OnPropertyChanged(nameof(SecondAmplitude));
            }
        }

        [LocalizableCategory(typeof (Resources), "SecondFrequencyPoint")]
        [LocalizableDisplayName(typeof (Resources), "FrequencyUnit")]
        [LocalizableDescription(typeof (Resources), "FrequencyOfSecondFrequencyPoint")]
        [PropertyOrder(5)]
        [ReadOnly(true)]
        public double? SecondFrequency
        {
            get { return _secondFrequency; }
            set
            {
                _secondFrequency = value;
                OnPropertyChanged(nameof(SecondFrequency));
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

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Writes through to the shared current device before notifying; if no device is
                // set this throws after the field has already changed.
                Global.Shared.Instances.CurrentDevice.IsSampling = _isBusy;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so bound views do not see updates to this value.
        /// </summary>
        public double Points1
        {
            get { return _points; }
            set { _points = value; }
        }

        /// <summary>
        /// Each of Min and Max raises two notifications, first with double.MinValue and then with
        /// null. Listeners end with both cleared.
        /// </summary>
        public void Center()
        {
            Min = double.MinValue;
            Max = double.MinValue;
            Min = null;
            Max = null;
        }

        public void Erase()
        {
            Points.Clear();
            Center();

            // Reassigning the same value reruns the setter. Points has just been cleared, so the
            // axis strings and XMajorStep are reset from the current sample frequency.
            SampleFrequency = _sampleFrequency;

            // Clears both marked points; the grid shows these read-only fields as empty.
            FirstFrequency = null;
            SecondFrequency = null;
            FirstAmplitude = null;
            SecondAmplitude = null;
        }

        public void Start()
        {
            // The device is flagged as sampling before the previous data is erased.
            IsBusy = true;
            Erase();
        }

        /// <summary>
        /// Only clears the busy flag; the points and marked values stay for inspection.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on every set, even when the value is unchanged. All callers in this
        /// class pass a name explicitly instead of relying on CallerMemberName.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
