/*
 * Holds the settings, the analysis buffers and two OxyPlot plots (gain and phase over frequency)
 * of a frequency-response measurement. Each plot is built once in the constructor from a
 * logarithmic frequency axis, a linear Y axis, a line series for the curve and a scatter series
 * for the cutoff marker. Settings that change the drawing, such as the colours and the cutoff
 * visibility, are pushed straight into those series and repainted, while a PhaseMode change is
 * handed to the page through PhaseChangeded. The page writes captured words into
 * RawSampleDataArray, reads the split channels from UArray and YArray, and fills the point lists
 * and CutoffPointStruct. It then calls DrawGraph once per series and Center or SetYAxisRange to
 * fit the axes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Advance.DataServices;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Interfaces;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures
{
    /// <summary>
    /// The settings, the measured data and the two plots (gain and phase over frequency) of the
    /// mechanical features page. The page fills the arrays and points; the model draws them.
    /// </summary>
    [CategoryOrder("ParametersSetting", 0)]
    [CategoryOrder("DisplaySetting", 1)]
    [CategoryOrder("CutoffFrequencyPoint", 2)]
    public class MechanicalFeaturesModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The drive's sample interrupt, in microseconds; the sampling period counts in it.
        /// </summary>
        private const double SampleInterruptTime = 62.5;

        /// <summary>
        /// The most values one capture holds (two channels of 8192, or one of 16384).
        /// </summary>
        private const int MaxSampleCount = 16384;

        /// <summary>
        /// One point of a curve: a frequency and its gain or phase.
        /// </summary>
        public class AxisPoint
        {
            /// <summary>
            /// XValue is placed on the logarithmic Hz axis; YValue is in dB or degrees, depending
            /// on which plot's list holds the point.
            /// </summary>
            public double XValue { get; set; }
            public double YValue { get; set; }
        }

        private readonly ILocalizationManager _localizationManager;
        private readonly IServo _servo;
        private MechanicalFeaturesMode _mechanicalFeaturesMode = MechanicalFeaturesMode.VelocityClosedLoop;
        private int _amplitude = 100;
        private int _offset;
        private int _samplingPeriod = 1;
        private int _smoothValue = 5;
        private int _phaseMode;
        private bool _showCutoffFrequency = true;
        /// <summary>
        /// The defaults are the first two entries of AvailableColors, and the constructor builds
        /// the series with these same fields, so the grid and the plot agree before any edit.
        /// </summary>
        private Color _gainColor = AvailableColors.ColorItems[0];
        private Color _phaseColor = AvailableColors.ColorItems[1];
        /// <summary>
        /// Matches the text that Erase restores and the default of CutoffFrequencyBackup.
        /// </summary>
        private string _cutoffFrequency = "N/A";
        private double? _cutoffGain;
        private bool _isBusy;
        private double _progressValue;
        private string _stringTipSwitch;
        private int? _leftSeconds;
        /// <summary>
        /// Holds a Visibility name as a string; Stop writes "Collapsed" back here.
        /// </summary>
        private string _drawProgressBarStyle = "Collapsed";
        private bool _isServoOn;
        private bool _smoothVailable;
        /// <summary>
        /// Allocated at full capacity so that a reader can fill it in place through the property
        /// getter.
        /// </summary>
        private int[] _rawSampleDataArray = new int[MaxSampleCount];
        /// <summary>
        /// While null, the channel is split from the raw capture each time it is read; a non-null
        /// value overrides that until RawSampleDataArray is read or set again.
        /// </summary>
        private int[] _uArray;
        private int[] _yArray;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the model when the phase display changes; the page analyses the data again.
        /// </summary>
        public event Action<object> PhaseChangeded;

        /// <summary>
        /// The axes and series must exist before the plot models take them. OnLocalized comes last
        /// because it sets titles on those axes and repaints both plots.
        /// </summary>
        public MechanicalFeaturesModel(ILocalizationManager localizationManager, IServo servo)
        {
            _localizationManager = localizationManager;
            _servo = servo;

            // Gain and phase get separate axis and series objects; each object below is added to
            // only one of the two plot models.
            GainXAxis = new LogarithmicAxis { Position = AxisPosition.Bottom, Unit = "Hz", MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Dot };
            GainYAxis = new LinearAxis { Position = AxisPosition.Left, Unit = "dB", MajorGridlineStyle = LineStyle.Solid };
            PhaseXAxis = new LogarithmicAxis { Position = AxisPosition.Bottom, Unit = "Hz", MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Dot };
            PhaseYAxis = new LinearAxis { Position = AxisPosition.Left, Unit = "deg", MajorGridlineStyle = LineStyle.Solid };
            GainSeries = new LineSeries { Color = ToOxyColor(_gainColor) };
            PhaseSeries = new LineSeries { Color = ToOxyColor(_phaseColor) };
            // The cutoff markers are always red, independent of the user's curve colours.
            GainCutoffSeries = new ScatterSeries { MarkerType = MarkerType.Circle, MarkerSize = 5, MarkerFill = OxyColors.Red };
            PhaseCutoffSeries = new ScatterSeries { MarkerType = MarkerType.Circle, MarkerSize = 5, MarkerFill = OxyColors.Red };

            GainPlotModel = new PlotModel();
            GainPlotModel.Axes.Add(GainXAxis);
            GainPlotModel.Axes.Add(GainYAxis);
            GainPlotModel.Series.Add(GainSeries);
            GainPlotModel.Series.Add(GainCutoffSeries);
            PhasePlotModel = new PlotModel();
            PhasePlotModel.Axes.Add(PhaseXAxis);
            PhasePlotModel.Axes.Add(PhaseYAxis);
            PhasePlotModel.Series.Add(PhaseSeries);
            PhasePlotModel.Series.Add(PhaseCutoffSeries);
            // This sets the first axis titles and grid texts in the current language.
            OnLocalized();
        }

        #region Settings

        [Display(Prompt = "ParametersSetting", ShortName = "Mode")]
        [ItemsSource(typeof(MechanicalFeaturesModeItemsSource))]
        [PropertyOrder(0)]
        public MechanicalFeaturesMode MechanicalFeaturesMode
        {
            get => _mechanicalFeaturesMode;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the old one.
            set => SetProperty(ref _mechanicalFeaturesMode, value);
        }

        [Display(Prompt = "ParametersSetting", ShortName = "Amplitude")]
        [PropertyOrder(1)]
        public int Amplitude
        {
            get => _amplitude;
            set => SetProperty(ref _amplitude, value);
        }

        /// <summary>
        /// Read-only until the page makes it editable; sent to the drive in Current mode only.
        /// </summary>
        [Display(Prompt = "ParametersSetting", ShortName = "Offset")]
        [ReadOnly(true)]
        [PropertyOrder(2)]
        public int Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value);
        }

        /// <summary>
        /// In sample interrupts.
        /// </summary>
        [Display(Prompt = "ParametersSetting", ShortName = "SampleRate")]
        [PropertyOrder(3)]
        public int SamplingPeriod
        {
            get => _samplingPeriod;
            set => SetProperty(ref _samplingPeriod, value);
        }

        [Display(Prompt = "ParametersSetting", ShortName = "SmoothValue")]
        [PropertyOrder(4)]
        public int SmoothValue
        {
            get => _smoothValue;
            set => SetProperty(ref _smoothValue, value);
        }

        [Display(Prompt = "DisplaySetting", ShortName = "GainColor")]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        [PropertyOrder(5)]
        public Color GainColor
        {
            get => _gainColor;
            set
            {
                // The series colour and the repaint run even when SetProperty found no change.
                // InvalidatePlot(false) repaints without reloading the points, since only the
                // colour changed.
                SetProperty(ref _gainColor, value);
                GainSeries.Color = ToOxyColor(value);
                GainPlotModel.InvalidatePlot(false);
            }
        }

        [Display(Prompt = "DisplaySetting", ShortName = "PhaseColor")]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        [PropertyOrder(6)]
        public Color PhaseColor
        {
            get => _phaseColor;
            set
            {
                SetProperty(ref _phaseColor, value);
                PhaseSeries.Color = ToOxyColor(value);
                PhasePlotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// 1 shows the phase difference (position mode), 0 the phase. A change is analysed again.
        /// </summary>
        [Display(Prompt = "DisplaySetting", ShortName = "PhaseDisplay")]
        [PropertyOrder(7)]
        public int PhaseMode
        {
            get => _phaseMode;
            set
            {
                // This early return keeps a repeated value from triggering another analysis
                // through PhaseChangeded.
                if (_phaseMode == value)
                {
                    return;
                }

                _phaseMode = value;
                OnPropertyChanged();
                // The grid is notified first, then subscribers receive the model itself as the
                // argument.
                PhaseChangeded?.Invoke(this);
            }
        }

        [Display(Prompt = "DisplaySetting", ShortName = "ShowCutoffFrequency")]
        [PropertyOrder(8)]
        public bool ShowCutoffFrequency
        {
            get => _showCutoffFrequency;
            set
            {
                SetProperty(ref _showCutoffFrequency, value);
                // Both markers share one visibility flag. Hiding them keeps their points, so
                // switching back shows the same marker without redrawing from data.
                GainCutoffSeries.IsVisible = PhaseCutoffSeries.IsVisible = value;
                GainPlotModel.InvalidatePlot(false);
                PhasePlotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// The cutoff frequency in Hz with two decimals, or "N/A".
        /// </summary>
        [Display(Prompt = "CutoffFrequencyPoint", ShortName = "CutoffFrequencyPointFrequency")]
        [ReadOnly(true)]
        [PropertyOrder(9)]
        public string CutoffFrequency
        {
            get => _cutoffFrequency;
            set => SetProperty(ref _cutoffFrequency, value);
        }

        [Display(Prompt = "CutoffFrequencyPoint", ShortName = "CutoffFrequencyPointGain")]
        [ReadOnly(true)]
        [PropertyOrder(10)]
        public double? CutoffGain
        {
            get => _cutoffGain;
            set => SetProperty(ref _cutoffGain, value);
        }

        #endregion

        #region Analysis data

        /// <summary>
        /// Filled by the analysis: the limits of gain and phase, and the cutoff point.
        /// </summary>
        [Browsable(false)]
        public Maxmin MaxMinStruct;

        /// <summary>
        /// DrawGraph reads CutFres, CutMag and CutPha from here; a CutFres of 1e-5 or below counts
        /// as no cutoff found.
        /// </summary>
        [Browsable(false)]
        public CutoffPoint CutoffPointStruct;

        /// <summary>
        /// Get-only, so the array instance never changes and the analysis writes into it in place.
        /// </summary>
        [Browsable(false)]
        public double[] GainArray { get; } = new double[MaxSampleCount];

        [Browsable(false)]
        public double[] PhaseArray { get; } = new double[MaxSampleCount];

        [Browsable(false)]
        public double[] FrequenceArray { get; } = new double[MaxSampleCount];

        /// <summary>
        /// The captured words as read. Reading this property (as a reader filling it in place
        /// does) or setting it makes UArray and YArray follow it again.
        /// </summary>
        [Browsable(false)]
        public int[] RawSampleDataArray
        {
            get
            {
                // A caller that reads this property may then overwrite the words, so any override
                // of the split channels is dropped here.
                _uArray = _yArray = null;
                return _rawSampleDataArray;
            }
            set
            {
                _rawSampleDataArray = value;
                _uArray = _yArray = null;
            }
        }

        /// <summary>
        /// The input (torque) channel: the even words of the capture, unless set.
        /// </summary>
        [Browsable(false)]
        public int[] UArray
        {
            // Each read builds a new array with LINQ, so a caller should keep the result rather
            // than read it again in a loop. For example, raw words {a, b, c, d} give U {a, c} and
            // Y {b, d}, and a full capture of 16384 words gives 8192 per channel.
            get => _uArray ?? _rawSampleDataArray.Where((v, i) => i % 2 == 0).ToArray();
            set => _uArray = value;
        }

        /// <summary>
        /// The output (speed) channel: the odd words of the capture, unless set.
        /// </summary>
        [Browsable(false)]
        public int[] YArray
        {
            get => _yArray ?? _rawSampleDataArray.Where((v, i) => i % 2 == 1).ToArray();
            set => _yArray = value;
        }

        [Browsable(false)] public float FreqTn { get; set; }
        [Browsable(false)] public int FreqFs { get; set; }
        [Browsable(false)] public int Fs { get; set; }
        [Browsable(false)] public int EtfeOrder { get; set; } = 13;
        [Browsable(false)] public int RatedCurrent { get; set; }

        /// <summary>
        /// Written to the oscilloscope trigger mode: 0 starts as soon as possible.
        /// </summary>
        [Browsable(false)] public int TriggerCondition { get; set; }

        /// <summary>
        /// The mode the data was measured or loaded in.
        /// </summary>
        [Browsable(false)] public MechanicalFeaturesMode CurrentMode { get; set; }

        /// <summary>
        /// The mode of the backed-up result; null while there is none.
        /// </summary>
        [Browsable(false)] public MechanicalFeaturesMode? HasDataMode { get; set; }

        /// <summary>
        /// These are the Y limits until the analysis writes new ones; SetYAxisRange is what applies
        /// them to the axes.
        /// </summary>
        [Browsable(false)] public double GainMaxY { get; set; } = 10;
        [Browsable(false)] public double GainMinY { get; set; } = -10;
        [Browsable(false)] public double PhaseMaxY { get; set; } = 180;
        [Browsable(false)] public double PhaseMinY { get; set; } = -180;

        /// <summary>
        /// DrawGraph copies these lists into the series. The *Backup members hold a previous result
        /// and are left untouched by Erase.
        /// </summary>
        [Browsable(false)] public List<AxisPoint> GainPoints { get; } = new List<AxisPoint>();
        [Browsable(false)] public List<AxisPoint> PhasePoints { get; } = new List<AxisPoint>();
        [Browsable(false)] public List<AxisPoint> GainPointsBackup { get; } = new List<AxisPoint>();
        [Browsable(false)] public List<AxisPoint> PhasePointsBackup { get; } = new List<AxisPoint>();
        [Browsable(false)] public List<AxisPoint> CutOffFrequencyPointsBackup { get; } = new List<AxisPoint>();
        [Browsable(false)] public string CutoffFrequencyBackup { get; set; } = "N/A";
        [Browsable(false)] public double? CutoffGainBackup { get; set; }

        /// <summary>
        /// Becomes true once the page adds gain points, and false again after Erase.
        /// </summary>
        [Browsable(false)] public bool HasDataPointModel1 => GainPoints.Count > 0;
        [Browsable(false)] public bool HasDataPointModel2 => PhasePoints.Count > 0;

        #endregion

        #region State

        /// <summary>
        /// Get-only instances built in the constructor, so views can bind to them once.
        /// </summary>
        [Browsable(false)] public PlotModel GainPlotModel { get; }
        [Browsable(false)] public PlotModel PhasePlotModel { get; }
        [Browsable(false)] public LogarithmicAxis GainXAxis { get; }
        [Browsable(false)] public LinearAxis GainYAxis { get; }
        [Browsable(false)] public LogarithmicAxis PhaseXAxis { get; }
        [Browsable(false)] public LinearAxis PhaseYAxis { get; }
        [Browsable(false)] public LineSeries GainSeries { get; }
        [Browsable(false)] public LineSeries PhaseSeries { get; }
        [Browsable(false)] public ScatterSeries GainCutoffSeries { get; }
        [Browsable(false)] public ScatterSeries PhaseCutoffSeries { get; }

        [Browsable(false)] public Motor Motor { get; set; }
        [Browsable(false)] public string MotorName { get; set; }
        [Browsable(false)] public string ServoName { get; set; }
        [Browsable(false)] public bool IsOfflineData { get; set; }
        [Browsable(false)] public bool HaveDataNeedToSave { get; set; }
        [Browsable(false)] public bool IsCurrentModuleSampling { get; set; }
        [Browsable(false)] public bool SmoothOperation { get; set; }

        [Browsable(false)]
        public bool SmoothVailable
        {
            get => _smoothVailable;
            set => SetProperty(ref _smoothVailable, value);
        }

        [Browsable(false)]
        public bool IsServoOn
        {
            get => _isServoOn;
            set => SetProperty(ref _isServoOn, value);
        }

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
        public string StringTipSwitch
        {
            get => _stringTipSwitch;
            set => SetProperty(ref _stringTipSwitch, value);
        }

        [Browsable(false)]
        public int? LeftSeconds
        {
            get => _leftSeconds;
            set => SetProperty(ref _leftSeconds, value);
        }

        /// <summary>
        /// The Visibility name of the progress bar ("Visible" while measuring).
        /// </summary>
        [Browsable(false)]
        public string DrawProgressBarStyle
        {
            get => _drawProgressBarStyle;
            set => SetProperty(ref _drawProgressBarStyle, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The progress is reset before busy is set, so a bound bar starts at zero. Stop leaves
        /// ProgressValue as it is.
        /// </summary>
        public void Start()
        {
            ProgressValue = 0;
            IsBusy = true;
        }

        public void Stop()
        {
            IsBusy = false;
            DrawProgressBarStyle = "Collapsed";
        }

        /// <summary>
        /// Clears the curves and the cutoff point; the backups stay.
        /// </summary>
        public void Erase()
        {
            // Both the source lists and the series are cleared. InvalidatePlot(true) makes OxyPlot
            // reread the now empty data.
            GainPoints.Clear();
            PhasePoints.Clear();
            CutoffFrequency = "N/A";
            CutoffGain = null;
            GainSeries.Points.Clear();
            PhaseSeries.Points.Clear();
            GainCutoffSeries.Points.Clear();
            PhaseCutoffSeries.Points.Clear();
            GainPlotModel.InvalidatePlot(true);
            PhasePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Draws one curve from its points; the cutoff point is marked on both plots when the
        /// analysis found one (a frequency above zero).
        /// </summary>
        public void DrawGraph(SeriesDataType seriesDataType)
        {
            // Each case rebuilds one series from its list, so call Gain and Phase after filling
            // the lists and CutoffFrequencyPoint after the analysis sets CutoffPointStruct. Any
            // other value does nothing.
            switch (seriesDataType)
            {
                case SeriesDataType.Gain:
                    GainSeries.Points.Clear();
                    GainSeries.Points.AddRange(GainPoints.Select(p => new DataPoint(p.XValue, p.YValue)));
                    GainPlotModel.InvalidatePlot(true);
                    break;
                case SeriesDataType.Phase:
                    PhaseSeries.Points.Clear();
                    PhaseSeries.Points.AddRange(PhasePoints.Select(p => new DataPoint(p.XValue, p.YValue)));
                    PhasePlotModel.InvalidatePlot(true);
                    break;
                case SeriesDataType.CutoffFrequencyPoint:
                    GainCutoffSeries.Points.Clear();
                    PhaseCutoffSeries.Points.Clear();
                    CutOffFrequencyPointsBackup.Clear();
                    // Both markers and the backup are cleared even when no cutoff is found, so
                    // each holds at most one point. The backup stores only the gain marker
                    // (frequency and CutMag).
                    if (CutoffPointStruct.CutFres > Math.Pow(10, -5))
                    {
                        GainCutoffSeries.Points.Add(new ScatterPoint(CutoffPointStruct.CutFres, CutoffPointStruct.CutMag));
                        PhaseCutoffSeries.Points.Add(new ScatterPoint(CutoffPointStruct.CutFres, CutoffPointStruct.CutPha));
                        CutOffFrequencyPointsBackup.Add(new AxisPoint { XValue = CutoffPointStruct.CutFres, YValue = CutoffPointStruct.CutMag });
                    }

                    GainPlotModel.InvalidatePlot(true);
                    PhasePlotModel.InvalidatePlot(true);
                    break;
            }
        }

        /// <summary>
        /// Fits the frequency axes to the curves and the Y axes to the analysed limits.
        /// </summary>
        public void Center()
        {
            // Reset drops any zoom or pan. The frequency range then falls back to the axis limits,
            // whose maximum ChangeAxisMaxLabel sets.
            GainXAxis.Reset();
            PhaseXAxis.Reset();
            SetYAxisRange();
        }

        public void SetYAxisRange()
        {
            // The analysed limits fix the Y range, and Reset removes any zoom so that range is
            // shown. With the defaults this is -10 to 10 dB and -180 to 180 degrees.
            GainYAxis.Minimum = GainMinY;
            GainYAxis.Maximum = GainMaxY;
            PhaseYAxis.Minimum = PhaseMinY;
            PhaseYAxis.Maximum = PhaseMaxY;
            GainYAxis.Reset();
            PhaseYAxis.Reset();
            GainPlotModel.InvalidatePlot(false);
            PhasePlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// The frequency axes end at the highest frequency the sampling period can show (half the
        /// sample frequency); e.g. a period of 2 interrupts of 62.5 μs gives 4000 Hz.
        /// </summary>
        public void ChangeAxisMaxLabel(int samplingPeriod)
        {
            // For a period of 1: 1,000,000 / 62.5 = 16000 Hz sample rate, halved to 8000 Hz. A
            // period of zero or below gives NaN, which lets OxyPlot fit the axis to the data.
            var maximum = samplingPeriod > 0 ? 1000000 / (SampleInterruptTime * samplingPeriod) / 2 : double.NaN;
            GainXAxis.Maximum = PhaseXAxis.Maximum = maximum;
            GainPlotModel.InvalidatePlot(false);
            PhasePlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// The drive's sample interrupt in microseconds.
        /// </summary>
        public Task<double> GetSampleInterruptTimeAsync()
        {
            // Returns an already completed task; no value is read from the drive.
            return Task.FromResult(SampleInterruptTime);
        }

        /// <summary>
        /// Shows the grid rows and the axes in the current language.
        /// </summary>
        public void OnLocalized()
        {
            // Refreshes the localized texts of the grid rows first, then the axis titles, then
            // repaints the plots.
            MethodsToolkit.LocalizeProperty(typeof(MechanicalFeaturesModel));
            GainXAxis.Title = PhaseXAxis.Title = _localizationManager.GetString("Frequency");
            GainYAxis.Title = _localizationManager.GetString("Gain");
            PhaseYAxis.Title = _localizationManager.GetString("Phase");
            GainPlotModel.InvalidatePlot(false);
            PhasePlotModel.InvalidatePlot(false);
        }

        private static OxyColor ToOxyColor(Color color)
        {
            // The alpha channel is carried over, so a transparent WPF colour stays transparent on
            // the plot.
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equals works on the boxed values, so structs such as Color and nullables such as
            // double? are compared by value.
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
