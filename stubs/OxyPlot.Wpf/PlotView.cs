// Stand-in for OxyPlot.Wpf (not the real library): PlotView shows the PlotModel given in Model; Plot
// shows a model of its own built from the axes and series declared on it.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot.Axes;
using OxyPlot.Wpf.XamlSeries;

namespace OxyPlot.Wpf
{
    public class PlotView : PlotBase
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel),
            typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }

        public override PlotModel ActualModel => Model;

        /// <summary>A model shows in one view at a time: it is taken from the old view and attached to this one.</summary>
        private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            if (oldModel != null) lock (oldModel.SyncRoot) ((IPlotModel)oldModel).AttachPlotView(null);
            if (newModel != null) lock (newModel.SyncRoot) ((IPlotModel)newModel).AttachPlotView(this);
            InvalidatePlot();
        }
    }

    public class Plot : PlotBase
    {
        private readonly PlotModel _model = new PlotModel();

        public Plot()
        {
            ((IPlotModel)_model).AttachPlotView(this);
            Series.CollectionChanged += OnSeriesChanged;
        }

        /// <summary>The axes of the plot; a change shows at the next InvalidatePlot.</summary>
        public List<PlotAxis> Axes { get; } = new List<PlotAxis>();

        /// <summary>The series of the plot, logical children so their bindings see the plot's DataContext.</summary>
        public ObservableCollection<LineSeries> Series { get; } = new ObservableCollection<LineSeries>();

        public override PlotModel ActualModel => _model;

        protected override IEnumerator LogicalChildren => Series.GetEnumerator();

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            e.OldItems?.OfType<LineSeries>().ToList().ForEach(RemoveLogicalChild);
            e.NewItems?.OfType<LineSeries>().ToList().ForEach(AddLogicalChild);
            InvalidatePlot();
        }

        protected override void UpdateModel(bool updateData)
        {
            lock (_model.SyncRoot)
            {
                var axes = Axes.Select(a => a.Sync()).ToList();
                if (!axes.SequenceEqual(_model.Axes))
                {
                    _model.Axes.Clear();
                    axes.ForEach(_model.Axes.Add);
                }
                var series = Series.Select(a => a.Sync()).ToList();
                if (!series.SequenceEqual(_model.Series))
                {
                    _model.Series.Clear();
                    series.ForEach(_model.Series.Add);
                }
            }
            base.UpdateModel(updateData);
        }
    }

    /// <summary>An axis declared on a Plot; its settings go to the model axis it stands for at each update.</summary>
    public abstract class PlotAxis
    {
        private Axis _axis;

        public string Title { get; set; }
        public AxisPosition Position { get; set; } = AxisPosition.Left;
        public FontWeight FontWeight { get; set; } = System.Windows.FontWeights.Normal;
        public FontWeight TitleFontWeight { get; set; } = System.Windows.FontWeights.Normal;
        public double FontSize { get; set; } = double.NaN;
        public double TitleFontSize { get; set; } = double.NaN;
        public LineStyle AxislineStyle { get; set; } = LineStyle.None;
        public Color MajorGridlineColor { get; set; } = Color.FromArgb(0x40, 0, 0, 0);

        protected abstract Axis CreateAxis();

        internal Axis Sync()
        {
            var axis = _axis ?? (_axis = CreateAxis());
            axis.Title = Title;
            axis.Position = Position;
            axis.FontWeight = FontWeight.ToOpenTypeWeight();
            axis.TitleFontWeight = TitleFontWeight.ToOpenTypeWeight();
            axis.FontSize = FontSize;
            axis.TitleFontSize = TitleFontSize;
            axis.AxislineStyle = AxislineStyle;
            axis.MajorGridlineColor = OxyColor.FromArgb(MajorGridlineColor.A, MajorGridlineColor.R, MajorGridlineColor.G, MajorGridlineColor.B);
            return axis;
        }
    }

    public class LinearAxis : PlotAxis
    {
        protected override Axis CreateAxis() => new OxyPlot.Axes.LinearAxis();
    }
}
