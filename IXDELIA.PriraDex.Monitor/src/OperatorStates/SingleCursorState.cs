/*
 * Shows one draggable vertical line in the middle of the plot and a screen text box that reports
 * the X and Y of the series point nearest to it. Enter builds both annotations and hooks the
 * inherited mouse handlers to the model and the cursor. Exit unhooks the model and cursor handlers
 * and removes both annotations. ShowCursorInfo rebuilds the text from the cursor's current X, and
 * it reads Cursor and CursorInfoAnnotation, so Enter must run before it.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Monitor.Annotations;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Monitor.OperatorStates
{
    /// <summary>
    /// One vertical cursor. The info box shows the values of the nearest point on the line series
    /// bound to the ruler Y axis.
    /// </summary>
    internal class SingleCursorState : CursorState
    {
        /// <summary>
        /// Set only in Enter; Exit and ShowCursorInfo dereference it, so calling either before
        /// Enter throws.
        /// </summary>
        private LineAnnotation Cursor
        {
            get; set;
        }

        public SingleCursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider) : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            base.Enter();
            PlotView.Model.MouseDown += Model_MouseDown;
            PlotView.Model.MouseMove += Model_MouseMove;
            // Starts at half the view width, converted from pixels to data X; with ActualWidth 900
            // this is pixel 450.
            LineAnnotation lineAnnotation = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = PlotView.Model.DefaultXAxis.InverseTransform(PlotView.ActualWidth / 2),
                ToolTip = "Cursor",
                Color = OxyColors.White
            };
            Cursor = lineAnnotation;
            Cursor.MouseDown += Cursor_MouseDown;
            Cursor.MouseMove += Cursor_MouseMove;
            Cursor.MouseUp += Cursor_MouseUp;
            PlotView.Model.Annotations.Add(Cursor);

            // Enter needs a LineSeries whose YAxisKey matches the ruler key; with none, the text
            // below throws on lineSeries.
            LineSeries lineSeries = PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == RulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            Axis rulerYAxis = PlotView.Model.Axes.FirstOrDefault(a => a.Key == RulerYAxisKeyProvider.RulerYAxisKey);
            // Values are shown without sign, so -3.2 appears as 3.20.
            DataPoint nearestPoint = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor.X, 0));
            // Two lines joined by a newline, X then Y, each as axis title, value to two decimals,
            // then axis unit.
            string cursorInfoText = string.Format("{0}: {1:F2} {2}\n", lineSeries.XAxis.Title, Math.Abs(nearestPoint.X), lineSeries.XAxis.Unit) +
                string.Format("{0}: {1:F2} {2}", lineSeries.YAxis.Title, Math.Abs(nearestPoint.Y), lineSeries.YAxis.Unit);
            // The text box has no border because StrokeThickness is 0, and it is aligned right and
            // top with an offset of -10, 10.
            CursorInfoAnnotation = new ScreenTextAnnotation
            {
                TextColor = OxyColor.Parse(Colors.White.ToString()),
                Offset = new ScreenVector(-10, 10),
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextVerticalAlignment = VerticalAlignment.Top,
                Background = OxyColor.Parse("#40D5D5D5"),
                StrokeThickness = 0,
                Text = cursorInfoText
            };
            CursorInfoAnnotation.MouseDown += TextAnnotation_MouseDown;
            CursorInfoAnnotation.MouseMove += TextAnnotation_MouseMove;
            PlotView.Model.Annotations.Add(CursorInfoAnnotation);
            // Needed so the new annotations appear; false because the series data has not changed.
            PlotView.Model.InvalidatePlot(false);
        }

        public override void Exit()
        {
            base.Exit();
            // Removes exactly what Enter added, so re-entering does not double-subscribe.
            PlotView.Model.MouseDown -= Model_MouseDown;
            PlotView.Model.MouseMove -= Model_MouseMove;
            Cursor.MouseDown -= Cursor_MouseDown;
            Cursor.MouseMove -= Cursor_MouseMove;
            Cursor.MouseUp -= Cursor_MouseUp;
            // Both annotations leave the model here, and the redraw below makes them vanish from
            // the view.
            PlotView.Model.Annotations.Remove(CursorInfoAnnotation);
            PlotView.Model.Annotations.Remove(Cursor);
            PlotView.Model.InvalidatePlot(false);
        }

        public override void ShowCursorInfo()
        {
            // Does nothing when no ruler axis key is set.
            if (RulerYAxisKeyProvider.RulerYAxisKey == null)
            {
                return;
            }

            // The series is looked up again on each call, so a changed ruler key is followed; with
            // a key set but no matching LineSeries, lineSeries is null and the next line throws.
            LineSeries lineSeries = PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == RulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            // Only the cursor's X is used, since a vertical line has no Y position; the probe's Y
            // is fixed at 0.
            DataPoint nearestPoint = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor.X, 0));
            // F2 rounds to two decimals, so 12.345 shows as 12.35.
            CursorInfoAnnotation.Text = string.Format("{0}: {1:F2} {2}\n", lineSeries.XAxis.Title, Math.Abs(nearestPoint.X), lineSeries.XAxis.Unit) + 
                string.Format("{0}: {1:F2} {2}", lineSeries.YAxis.Title, Math.Abs(nearestPoint.Y), lineSeries.YAxis.Unit);
            PlotView.Model.InvalidatePlot(false);
        }
    }
}
