/*
 * Measures between two points on a chart. On press it finds the line series whose YAxisKey matches
 * the provider's key, stores the press point in that series' data coordinates and clears all
 * annotations. On each drag step it replaces the annotations with an arrow from the start to the
 * pointer and a label showing the X and Y differences, and on release it resets the cursor. The
 * cursor is set through WPF's Mouse.OverrideCursor, not the plot view.
 */
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public class RulerPanManipulator : MouseManipulator
    {
        private readonly IPlotView _plotView;

        private readonly IRulerYAxisKeyProvider _rulerYAxisKeyProvider;

        /// <summary>
        /// Press point in data coordinates. It stays unchanged if no matching series was found at
        /// Started.
        /// </summary>
        private DataPoint _rulerStartDataPoint;

        public RulerPanManipulator(IPlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView)
        {
            _plotView = plotView;
            _rulerYAxisKeyProvider = rulerYAxisKeyProvider;
        }

        /// <summary>
        /// Clearing the override brings back the normal cursor. The ruler annotations stay on the
        /// plot until the next press clears them.
        /// </summary>
        public override void Completed(OxyMouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            // The series and the axis are looked up again on every move, so both must still exist
            // under the provider's current key. Otherwise nothing is drawn, but the plot is still
            // refreshed.
            var lineSeries =
                _plotView.ActualModel.Series.FirstOrDefault(
                    s => (s as LineSeries)?.YAxisKey == _rulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            var axis =
                _plotView.ActualModel.Axes.FirstOrDefault(a => a.Key == _rulerYAxisKeyProvider.RulerYAxisKey);

            if ((lineSeries != null) && (axis != null))
            {
                var start = _rulerStartDataPoint;
                // InverseTransform turns the screen position into data coordinates on the series'
                // own axes.
                var end = lineSeries.InverseTransform(e.Position);

                // IsDefined rules out NaN coordinates. Equal points are skipped, so no zero-length
                // ruler is drawn.
                if (start.IsDefined() && end.IsDefined() && !start.Equals(end))
                {
                    // Clearing removes every annotation on the model, not only the ruler's, so
                    // exactly one label and one arrow remain.
                    _plotView.ActualModel.Annotations.Clear();

                    // Example: start (1.00, 2.00) and end (3.50, 1.25) give X 2.50 and Y -0.75.
                    // Each difference has two decimals and sits between its axis title and its
                    // unit.
                    _plotView.ActualModel.Annotations.Add(
                        new TextAnnotation
                            {
                                TextColor = OxyColor.Parse(Colors.White.ToString()),
                                TextPosition = end,
                                XAxisKey = lineSeries.XAxisKey,
                                YAxisKey = lineSeries.YAxisKey,
                                Background = OxyColor.Parse("#40D5D5D5"),
                                StrokeThickness = 0,
                                Text =
                                    $"{lineSeries.XAxis.Title}: {end.X - start.X:F2} {lineSeries.XAxis.Unit}\n{lineSeries.YAxis.Title}: {end.Y - start.Y:F2} {lineSeries.YAxis.Unit}"
                            });

                    _plotView.ActualModel.Annotations.Add(
                        new ArrowAnnotation
                            {
                                StartPoint = start,
                                EndPoint = end,
                                XAxisKey = lineSeries.XAxisKey,
                                YAxisKey = lineSeries.YAxisKey,
                                Color = OxyColor.Parse(Colors.FloralWhite.ToString())
                            });
                }
            }

            // With no argument this also updates the data, and it runs even when nothing was
            // drawn.
            _plotView.InvalidatePlot();

            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            // The base Started is not called, so no axes are assigned to the manipulator. It
            // relies on the series lookup instead.
            Mouse.OverrideCursor = Cursors.Cross;

            var lineSeries =
                _plotView.ActualModel.Series.FirstOrDefault(
                    s => (s as LineSeries)?.YAxisKey == _rulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;

            if (lineSeries != null)
            {
                _rulerStartDataPoint = lineSeries.InverseTransform(e.Position);
                _plotView.ActualModel.Annotations.Clear();
            }

            e.Handled = true;
        }
    }
}
