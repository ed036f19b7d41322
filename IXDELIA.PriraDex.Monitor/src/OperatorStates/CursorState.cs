/*
 * Abstract plot-interaction state for vertical cursor lines on an OxyPlot view. Entering it
 * rebinds left mouse-down to cursor handling, and leaving it restores dragging. Clicking the plot
 * snaps the nearest LineAnnotation to the clicked X. Pressing a cursor thickens and selects it,
 * moving tracks the mouse, and releasing restores its stroke. A ScreenTextAnnotation is dragged by
 * adding mouse deltas to its Offset, with _preMousePosition shared between its down and move
 * handlers. The protected handlers match OxyPlot mouse event signatures and are not subscribed in
 * this class.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Monitor.Views;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Linq;
using IXDELIA.PriraDex.Monitor.Annotations;

namespace IXDELIA.PriraDex.Monitor.OperatorStates
{
    public abstract class CursorState : StateBase
    {
        /// <summary>
        /// Last mouse position seen while dragging a text annotation; it is set on press and
        /// updated on each move, so every move applies only the step since the previous event.
        /// </summary>
        private ScreenPoint _preMousePosition;

        /// <summary>
        /// Called after every snap or drag of a cursor, once its X has been updated, so the readout
        /// matches the new position.
        /// </summary>
        public abstract void ShowCursorInfo();

        protected ScreenTextAnnotation CursorInfoAnnotation { get; set; }

        public CursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView, rulerYAxisKeyProvider)
        {
        }

        #region State接口实现

        public override void Enter()
        {
            PlotView.ActualController.BindLeftMouseDownEventToCursor(RulerYAxisKeyProvider);
        }

        public override void Exit()
        {
            PlotView.ActualController.BindLeftMouseDownEventToDrag();
        }

        #endregion 状态机接口实现

        #region 事件处理

        protected void Model_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            // With no LineAnnotation present, nothing moves and the plot is only redrawn.
            if (PlotView.Model.Annotations.Any(a => a is LineAnnotation)
                && e.ChangedButton == OxyMouseButton.Left)
            {
                // Converts the click to data coordinates through the axes of the first series.
                var p = (PlotView.Model.Series.First() as LineSeries).InverseTransform(e.Position);
                var clickedAnno = SelectAnnotation(PlotView.Model.Annotations.ToList(), p.X);
                // Example: with cursors at X 2 and 8, a click at 6 picks the cursor at 8 and moves
                // it to 6.
                clickedAnno.X = p.X;

                ShowCursorInfo();
            }

            PlotView.InvalidatePlot();
        }

        protected void Model_MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (PlotView.Model.Annotations.Any(a => a is LineAnnotation))
            {
                foreach (var anno in PlotView.Model.Annotations)
                {
                    var lineAnno = anno as LineAnnotation;
                    if (lineAnno != null)
                    {
                        var p = lineAnno.InverseTransform(e.Position);
                        // Tolerance is 1% of the visible X range, e.g. an axis showing 0 to 500
                        // gives 5 units.
                        var tolerant = (PlotView.Model.DefaultXAxis.ActualMaximum -
                                        PlotView.Model.DefaultXAxis.ActualMinimum) / 100;
                        // Returning on the first hit keeps the resize cursor; the pointer ends as
                        // Default only if no line lies within tolerance.
                        if (p.X.EqualValue(lineAnno.X, tolerant))
                        {
                            PlotView.SetCursorType(CursorType.ResizeHorizontal);
                            return;
                        }
                        else
                        {
                            PlotView.SetCursorType(CursorType.Default);
                        }
                    }
                }
            }
        }

        protected void Cursor_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            // Only left presses thicken and select the cursor; the fivefold stroke is divided back
            // by Cursor_MouseUp, so the two must stay paired.
            if (e.ChangedButton != OxyMouseButton.Left)
                return;

            (sender as LineAnnotation).StrokeThickness = (sender as LineAnnotation).StrokeThickness * 5;
            var cursor = sender as LineAnnotation;
            PlotView.Model.InvalidatePlot(false);
            // Clearing every selection first leaves exactly this cursor selected.
            PlotView.ActualModel.Annotations.ForEach(a => a.Unselect());
            cursor.Select();

            // Marks the event consumed so OxyPlot does not pass it on to the model or controller.
            e.Handled = true;
        }

        protected void Cursor_MouseMove(object sender, OxyMouseEventArgs e)
        {
            var cursor = sender as LineAnnotation;

            //设置光标X坐标
            cursor.X = cursor.InverseTransform(e.Position).X;
            ShowCursorInfo();

            PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void Cursor_MouseUp(object sender, OxyMouseEventArgs e)
        {
            (sender as LineAnnotation).StrokeThickness = (sender as LineAnnotation).StrokeThickness / 5;

            PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void TextAnnotation_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left)
                return;

            // Anchor for the first delta computed in TextAnnotation_MouseMove.
            _preMousePosition = e.Position;

            PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void TextAnnotation_MouseMove(object sender, OxyMouseEventArgs e)
        {
            var series = PlotView.Model.Series.FirstOrDefault(s => ((s as LineSeries)?.YAxisKey 
                                                                    == RulerYAxisKeyProvider.RulerYAxisKey)) as XYAxisSeries;
            var textAnno = sender as ScreenTextAnnotation;
            // Example: previous (100,50) and current (110,45) shift the offset by (10,-5).
            var dis = new ScreenPoint(e.Position.X - _preMousePosition.X,
                e.Position.Y - _preMousePosition.Y);
            textAnno.Offset = new ScreenVector(textAnno.Offset.X + dis.X, textAnno.Offset.Y + dis.Y);

            _preMousePosition = e.Position;

            PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }
        #endregion

        #region 方法

        /// <summary>
        /// Returns the LineAnnotation nearest to x. Model_MouseDown calls it only after confirming
        /// that one exists.
        /// </summary>
        private LineAnnotation SelectAnnotation(System.Collections.Generic.List<Annotation> annotations, double x)
        {
            var min = double.MaxValue;
            var index = 0;
            for (int i = 0; i < annotations.Count; i++)
            {
                var anno = annotations[i] as LineAnnotation;
                if (anno != null)
                {
                    var temp = Math.Abs(anno.X - x);
                    // Strict comparison keeps the earlier annotation when two are equally near.
                    if (temp < min)
                    {
                        min = temp;
                        index = i;
                    }
                }
            }

            return annotations[index] as LineAnnotation;
        }

        protected DataPoint GetNearestPoint(System.Collections.Generic.List<DataPoint> points, DataPoint point)
        {
            var series = PlotView.Model.Series.FirstOrDefault(s => ((s as LineSeries)?.YAxisKey 
                                                                    == RulerYAxisKeyProvider.RulerYAxisKey)) as XYAxisSeries;
            // Example: for points at X 0, 2 and 4 with a target of 2.8, the loop stops at the pair
            // (2,4). The distances are 0.8 and 1.2, so the point at 2 is returned.
            DataPoint pre = default(DataPoint);
            DataPoint back = default(DataPoint);
            // Assumes points are sorted by ascending X. The loop stops at the first defined pair
            // with back.X >= point.X, which brackets the target unless it lies before the start.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                pre = points[i];
                back = points[i + 1];
                // Pairs containing an undefined point are never tested, so gaps in the data cannot
                // end the search.
                if (pre.IsDefined() && back.IsDefined())
                {
                    if (back.X >= point.X)
                        break;
                }
            }

            // Ties go to the left neighbour. If the target lies beyond the last point, the last pair
            // examined wins. With fewer than two points the default DataPoint is returned.
            return !(Math.Abs(pre.X - point.X) <= Math.Abs(back.X - point.X)) ? back : pre;
        }

        #endregion
    }
}
