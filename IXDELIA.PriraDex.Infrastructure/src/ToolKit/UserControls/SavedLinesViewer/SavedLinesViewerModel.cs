using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer.PropertyGridModel;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// The plot and property-grid rows of one saved lines file. Setting SavedLines rebuilds the
    /// plot from the file's axes and lines; the file keeps resource keys, which OnLocalize turns
    /// into the texts shown (a key without a text is shown as it is).
    /// </summary>
    public class SavedLinesViewerModel : INotifyPropertyChanged, IRulerYAxisKeyProvider
    {
        private SavedLines _savedLines;
        private PlotModel _plotModel = new PlotModel();
        private Axis _selectedRulerYAxis;
        private bool _useCursor;
        private CurveCollection _curves = new CurveCollection();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the rows of the property grid change, so the grid rebuilds them.
        /// </summary>
        public event EventHandler PropertyGridPropertiesChanged;

        /// <summary>
        /// Raised when a curve is shown, hidden or recoloured in the grid.
        /// </summary>
        public event EventHandler CurvePropertiesChangeed;

        public SavedLines SavedLines
        {
            get => _savedLines;
            set
            {
                _savedLines = value;
                BuildPlot();
                OnPropertyChanged();
            }
        }

        public PlotModel PlotModel
        {
            get => _plotModel;
            private set
            {
                _plotModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The rows of the property grid: the settings saved with the lines, then one row holding
        /// the curves.
        /// </summary>
        public ObservableCollection<EsProperty> Parameters { get; } = new ObservableCollection<EsProperty>();

        public Axis SelectedRulerYAxis
        {
            get => _selectedRulerYAxis;
            set
            {
                _selectedRulerYAxis = value;
                OnPropertyChanged();
            }
        }

        public string RulerYAxisKey => SelectedRulerYAxis?.Key;

        /// <summary>
        /// The Y axis and line colour of every shown line, in plot order.
        /// </summary>
        public IEnumerable<Tuple<string, Color>> EnabledYAxisKeys =>
            PlotModel.Series.OfType<LineSeries>().Where(s => s.IsVisible)
                .Select(s => Tuple.Create(s.YAxisKey, Color.FromArgb(s.Color.A, s.Color.R, s.Color.G, s.Color.B)))
                .ToList();

        public bool UseCursor
        {
            get => _useCursor;
            set
            {
                _useCursor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fits every axis to the lines again, undoing zoom and pan.
        /// </summary>
        public void Center()
        {
            foreach (var axis in PlotModel.Axes)
            {
                axis.Minimum = double.NaN;
                axis.Maximum = double.NaN;
                axis.Reset();
            }

            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Clears the points of every line and the ruler and cursor marks.
        /// </summary>
        public void Erase()
        {
            foreach (var series in PlotModel.Series.OfType<LineSeries>())
            {
                series.Points.Clear();
            }

            PlotModel.Annotations.Clear();
            Center();
        }

        /// <summary>
        /// Shows the title, axes, lines and saved settings in the current language, then tells
        /// the plot's helpers (the ruler) to rebuild their texts.
        /// </summary>
        public void OnLocalize()
        {
            if (SavedLines == null)
            {
                return;
            }

            var localizationManager =
                CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(ILocalizationManager)) as ILocalizationManager;
            string Text(string key)
            {
                var text = string.IsNullOrEmpty(key) ? null : localizationManager?.GetString(key);
                return string.IsNullOrEmpty(text) ? key : text;
            }

            PlotModel.Title = Text(SavedLines.Title);
            foreach (var esAxis in SavedLines.EsLinearAxises)
            {
                var axis = PlotModel.Axes.FirstOrDefault(a => a.Key == esAxis.Key);
                if (axis != null)
                {
                    axis.Title = Text(esAxis.Title);
                    axis.Unit = Text(esAxis.Unit);
                }
            }

            var lines = PlotModel.Series.OfType<LineSeries>().ToList();
            for (var i = 0; i < lines.Count && i < SavedLines.EsLineSeries.Count; i++)
            {
                lines[i].Title = Text(SavedLines.EsLineSeries[i].Title);
            }

            // The rows are copies, so the saved keys stay keys for the next language change.
            Parameters.Clear();
            foreach (var esProperty in SavedLines.EsProperties)
            {
                Parameters.Add(new EsProperty
                {
                    Name = Text(esProperty.Name),
                    ValueId = esProperty.ValueId,
                    Unit = esProperty.Unit,
                    IsVisible = esProperty.IsVisible,
                    Value = esProperty.Value is string ? Text(esProperty.ValueId) : esProperty.Value
                });
            }

            Parameters.Add(new EsProperty { Name = Text("Curves"), Value = _curves });

            MethodsToolkit.LocalizeProperty(typeof(Curve));
            PlotModel.InvalidatePlot(false);
            OnLocalizeChangeHelper.Publish(PlotModel);
        }

        public void UpdatePropertyGridProperties()
        {
            PropertyGridPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void BuildPlot()
        {
            _curves.ForEach(c =>
            {
                c.PropertyChanged -= Curve_PropertyChanged;
                c.Dispose();
            });
            _curves = new CurveCollection();

            var plotModel = new PlotModel();
            if (SavedLines != null)
            {
                foreach (var esAxis in SavedLines.EsLinearAxises)
                {
                    plotModel.Axes.Add(new LinearAxis
                    {
                        Key = esAxis.Key,
                        Angle = esAxis.Angle,
                        Title = esAxis.Title,
                        Unit = esAxis.Unit,
                        Position = esAxis.Position,
                        PositionTier = esAxis.PositionTier,
                        MajorGridlineStyle = esAxis.MajorGridlineStyle
                    });
                }

                foreach (var esLine in SavedLines.EsLineSeries)
                {
                    var series = new LineSeries
                    {
                        Title = esLine.Title,
                        IsVisible = esLine.IsVisible,
                        Color = OxyColor.FromArgb(esLine.Color.A, esLine.Color.R, esLine.Color.G, esLine.Color.B),
                        LineStyle = esLine.LineStyle,
                        XAxisKey = esLine.XAxisKey,
                        YAxisKey = esLine.YAxisKey,
                        TrackerFormatString = esLine.TrackerFormatString
                    };
                    series.Points.AddRange(esLine.Points.Select(p => new DataPoint(p.X, p.Y)));
                    plotModel.Series.Add(series);
                }
            }

            PlotModel = plotModel;

            var index = 0;
            foreach (var series in PlotModel.Series.OfType<LineSeries>())
            {
                var yAxis = PlotModel.Axes.FirstOrDefault(a => a.Key == series.YAxisKey);
                if (yAxis == null)
                {
                    continue;
                }

                var curve = new Curve(index++, yAxis, series, series.Title);
                curve.PropertyChanged += Curve_PropertyChanged;
                _curves.Add(curve);
            }

            SelectedRulerYAxis = PlotModel.Axes.FirstOrDefault(a => a.IsVertical());
        }

        /// <summary>
        /// Only showing, hiding and recolouring a curve change what the channel and cursor
        /// readouts list; range changes (also polled from the axes in the background) do not.
        /// </summary>
        private void Curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Curve.ShowCurve) || e.PropertyName == nameof(Curve.Color))
            {
                CurvePropertiesChangeed?.Invoke(sender, EventArgs.Empty);
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
