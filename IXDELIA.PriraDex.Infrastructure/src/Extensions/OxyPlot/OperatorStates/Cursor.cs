/*
 * Base for the cursor modes. It switches the controller's left-button binding between cursor and
 * drag, and supplies handlers that subclasses attach to their vertical LineAnnotation cursors and
 * to screen text boxes. A cursor drag runs Cursor_MouseDown, which thickens and selects the line.
 * Cursor_MouseMove then moves the line to the mouse, calls the subclass's ShowCursorInfo and
 * redraws. Cursor_MouseUp restores the thickness. GetNearestPoint maps a cursor X to the series
 * sample that is read out.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using PlotView = OxyPlot.Wpf.PlotView;
using System.Collections.Generic;
using System.Linq;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    public abstract class CursorState : StateBase
    {
        /// <summary>
        /// Called after each cursor move to refresh the readout, so subclasses add their cursor
        /// annotations before calling it.
        /// </summary>
        public abstract void ShowCursorInfo();

        public CursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            // Derived Enter overrides call this first, then attach their own handlers and
            // annotations.
            this.PlotView.ActualController.BindLeftMouseDownEventToCursor(this.RulerYAxisKeyProvider);
        }

        public override void Exit()
        {
            this.PlotView.ActualController.BindLeftMouseDownEventToDrag();
        }

        protected void Model_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
        }

        protected void Model_MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (this.PlotView.Model.Annotations.Any(a => a is LineAnnotation))
            {
                foreach (var item in this.PlotView.Model.Annotations)
                {
                    if (item is LineAnnotation info)
                    {
                        var pos = info.InverseTransform(e.Position);
                        // The hover tolerance is one hundredth of the visible X range. An axis
                        // showing 0 to 200 gives 2, so a mouse at X 99.5 counts as on a cursor at
                        // X 100.
                        var tick = (this.PlotView.Model.DefaultXAxis.ActualMaximum - this.PlotView.Model.DefaultXAxis.ActualMinimum) / 100;
                        if (pos.X.EqualValue(info.X, tick))
                        {
                            // Returning on the first hit keeps later annotations' else branch from
                            // resetting the shape to Default.
                            this.PlotView.SetCursorType(CursorType.ZoomHorizontal);
                            return;
                        }
                        else
                        {
                            // The pan cursor is left alone so hovering during a pan does not
                            // replace it.
                            if (this.PlotView.Cursor != this.PlotView.PanCursor)
                            {
                                this.PlotView.SetCursorType(CursorType.Default);
                            }
                        }
                    }
                }
            }
        }

        protected void Cursor_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left)
            {
                return;
            }
            (sender as LineAnnotation).StrokeThickness *= 5;
            this.PlotView.Model.InvalidatePlot(false);

            // Selection is cleared on every annotation first, so only the grabbed cursor ends up
            // selected.
            this.PlotView.ActualModel.Annotations.ForEach(a => a.Unselect());
            (sender as LineAnnotation).Select();
            e.Handled = true;
        }

        protected void Cursor_MouseMove(object sender, OxyMouseEventArgs e)
        {
            var current = sender as LineAnnotation;
            // Only X is taken because the cursor is vertical, and the annotation's own axes
            // convert the screen position to data units.
            current.X = current.InverseTransform(e.Position).X;
            this.ShowCursorInfo();
            this.PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void Cursor_MouseUp(object sender, OxyMouseEventArgs e)
        {
            (sender as LineAnnotation).StrokeThickness /= 5;
            this.PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void TextAnnotation_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton != OxyMouseButton.Left)
            {
                return;
            }

            // The press point is kept so each move can shift the text box by the distance since
            // the previous event.
            _preMousePosition = e.Position;
            this.PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        protected void TextAnnotation_MouseMove(object sender, OxyMouseEventArgs e)
        {
            // Example: a previous point of (100, 50) and a current point of (104, 47) move the box
            // by (4, -3) pixels.
            ScreenPoint point = new ScreenPoint(e.Position.X - _preMousePosition.X, e.Position.Y - _preMousePosition.Y);
            (sender as ScreenTextAnnotationBase)?.Move(point.X, point.Y);
            _preMousePosition = e.Position;
            this.PlotView.Model.InvalidatePlot(false);
            e.Handled = true;
        }

        /// <summary>
        /// A linear scan by X distance only; the query's Y is ignored. With samples at X 0, 1 and
        /// 2, a query of 1.4 picks X 1. Ties keep the earlier sample because the test is strict,
        /// and an empty list returns a default DataPoint (0, 0).
        /// </summary>
        protected DataPoint GetNearestPoint(List<DataPoint> points, DataPoint point)
        {
            DataPoint mid = new DataPoint();
            double deff = double.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                if (System.Math.Abs(points[i].X - point.X) < deff)
                {
                    mid = points[i];
                    deff = System.Math.Abs(points[i].X - point.X);
                }
            }
            return mid;
        }

        private ScreenPoint _preMousePosition;
    }

    public static class MathExtension
    {
        /// <summary>
        /// X轴值相等的判断，存在允许的最大误差
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="tick"></param>
        /// <returns></returns>
        public static bool EqualValue(this double d1, double d2, double tick = 0.1)
        {
            // The comparison is strict, so a difference exactly equal to tick does not count as
            // equal.
            return System.Math.Abs(d1 - d2) < tick;
        }
    }
}
