/*
 * Provides a two-cursor measuring mode on a plot. Entering adds two draggable vertical lines and a
 * text box showing the absolute X and Y differences between the series points nearest each line,
 * and leaving removes them. Enter and Exit must stay symmetric because each handler attached on
 * entry is detached on exit. ShowCursorInfo recomputes the text from the lines' current positions
 * and redraws. The measured series is the first line series whose Y axis key matches the
 * provider's ruler key.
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
    internal class DoubleCursorState : CursorState
    {
        /// <summary>
        /// Both lines are wired to the same three mouse handlers, so Exit has to detach each
        /// handler from both lines.
        /// </summary>
        private LineAnnotation Cursor1
        {
            get; set;
        }
        private LineAnnotation Cursor2
        {
            get; set;
        }

        public DoubleCursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider) : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            base.Enter();
            PlotView.Model.MouseDown += Model_MouseDown;
            PlotView.Model.MouseMove += Model_MouseMove;

            // The line starts at one third of the view width in screen pixels, converted to a data
            // X by the default X axis; with a 900-pixel-wide view it sits at screen x 300, and
            // Cursor2 at 600.
            LineAnnotation lineAnnotation1 = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = PlotView.Model.DefaultXAxis.InverseTransform(PlotView.ActualWidth / 3),
                ToolTip = "Cursor1",
                Color = OxyColors.White
            };
            Cursor1 = lineAnnotation1;
            Cursor1.MouseDown += Cursor_MouseDown;
            Cursor1.MouseMove += Cursor_MouseMove;
            Cursor1.MouseUp += Cursor_MouseUp;
            PlotView.Model.Annotations.Add(Cursor1);

            LineAnnotation lineAnnotation2 = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = PlotView.Model.DefaultXAxis.InverseTransform(PlotView.ActualWidth / 3 * 2),
                ToolTip = "Cursor2",
                Color = OxyColors.White
            };
            Cursor2 = lineAnnotation2;
            Cursor2.MouseDown += Cursor_MouseDown;
            Cursor2.MouseMove += Cursor_MouseMove;
            Cursor2.MouseUp += Cursor_MouseUp;
            PlotView.Model.Annotations.Add(Cursor2);

            // Only the first line series on the ruler Y axis is measured; the points nearest each
            // cursor's X, queried with Y set to 0, supply the differences.
            LineSeries lineSeries = PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == RulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            Axis rulerYAxis = PlotView.Model.Axes.FirstOrDefault(a => a.Key == RulerYAxisKeyProvider.RulerYAxisKey);
            DataPoint nearestPoint1 = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor1.X, 0));
            DataPoint nearestPoint2 = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor2.X, 0));
            // Differences are absolute, so swapping the cursors leaves the text unchanged; nearest
            // points (1.0, 5.0) and (3.5, 2.0) give "X title: 2.50 X unit" on the first line and
            // "Y title: 3.00 Y unit" on the second.
            string cursorInfoText = string.Format("{0}: {1:F2} {2}\n", lineSeries.XAxis.Title, Math.Abs(nearestPoint1.X - nearestPoint2.X), lineSeries.XAxis.Unit) +
                string.Format("{0}: {1:F2} {2}", lineSeries.YAxis.Title, Math.Abs(nearestPoint1.Y - nearestPoint2.Y), lineSeries.YAxis.Unit);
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
            // Passing false redraws without re-reading series data, since only annotations
            // changed.
            PlotView.Model.InvalidatePlot(false);
        }

        public override void Exit()
        {
            base.Exit();
            // Detaches exactly what Enter attached, so re-entering the state does not stack a
            // second set of model mouse handlers.
            PlotView.Model.MouseDown -= Model_MouseDown;
            PlotView.Model.MouseMove -= Model_MouseMove;
            Cursor1.MouseDown -= Cursor_MouseDown;
            Cursor1.MouseMove -= Cursor_MouseMove;
            Cursor1.MouseUp -= Cursor_MouseUp;
            Cursor2.MouseDown -= Cursor_MouseDown;
            Cursor2.MouseMove -= Cursor_MouseMove;
            Cursor2.MouseUp -= Cursor_MouseUp;
            PlotView.Model.Annotations.Remove(CursorInfoAnnotation);
            PlotView.Model.Annotations.Remove(Cursor1);
            PlotView.Model.Annotations.Remove(Cursor2);
            PlotView.Model.InvalidatePlot(false);
        }

        public override void ShowCursorInfo()
        {
            // Without a ruler key no series can be matched, so the text is left as it was.
            if (RulerYAxisKeyProvider.RulerYAxisKey == null)
            {
                return;
            }

            LineSeries lineSeries = PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == RulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            // This is the same computation as Enter, redone from the cursors' current X values.
            DataPoint nearestPoint1 = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor1.X, 0));
            DataPoint nearestPoint2 = GetNearestPoint(lineSeries.Points, new DataPoint(Cursor2.X, 0));
            CursorInfoAnnotation.Text = string.Format("{0}: {1:F2} {2}\n", lineSeries.XAxis.Title, Math.Abs(nearestPoint1.X - nearestPoint2.X), lineSeries.XAxis.Unit) +
                string.Format("{0}: {1:F2} {2}", lineSeries.YAxis.Title, Math.Abs(nearestPoint1.Y - nearestPoint2.Y), lineSeries.YAxis.Unit);
            PlotView.Model.InvalidatePlot(false);
        }
    }
}
