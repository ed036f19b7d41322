/*
 * Drag-to-zoom rectangle manipulator for OxyPlot. Started decides whether any zoomable axis exists
 * and shows a zero-size rectangle at the start point. Delta clamps the pointer to the plot area
 * and rebuilds the rectangle, widening it to the full area along an axis that cannot zoom.
 * Completed hides the rectangle and, when it exceeds 10 by 10 pixels, zooms every axis of the
 * model to it. IsZoomEnabled, set in Started, gates the other two, and _zoomRectangle carries the
 * rectangle from Delta to Completed.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Windows;
using ModifierKeys = OxyPlot.OxyModifierKeys;
using MouseButton = OxyPlot.OxyMouseButton;

namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public class ZoomRectangleManipulator : MouseManipulator
    {
        private OxyRect _zoomRectangle;

        public ZoomRectangleManipulator(IPlotView plotView)
            : base(plotView)
        {
        }

        /// <summary>
        /// Set only in Started; Delta and Completed return early when it is false, so a gesture
        /// begun with no zoomable X or Y axis changes nothing.
        /// </summary>
        private bool IsZoomEnabled { get; set; }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            if (!IsZoomEnabled)
            {
                return;
            }

            PlotView.SetCursorType(CursorType.Default);
            PlotView.HideZoomRectangle();

            // A drag of 8 by 40 pixels fails this test: the axes stay unchanged, but the event is
            // still marked handled below.
            if (_zoomRectangle.Width > 10 && _zoomRectangle.Height > 10)
            {
                // Iterates all axes of the model, not just XAxis and YAxis; horizontal axes take
                // the rectangle's Left and Right, vertical ones its Top and Bottom.
                foreach (var axis in this.PlotView.ActualModel.Axes)
                {
                    double left = axis.IsHorizontal() ? axis.InverseTransform(_zoomRectangle.Left) : axis.InverseTransform(_zoomRectangle.Top);
                    double right = axis.IsHorizontal() ? axis.InverseTransform(_zoomRectangle.Right) : axis.InverseTransform(_zoomRectangle.Bottom);
                    axis.Zoom(left, right);
                }

                this.PlotView.InvalidatePlot();
            }

            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            if (!IsZoomEnabled)
            {
                return;
            }

            var area = this.PlotView.ActualModel.PlotArea;
            var x1 = e.Position.X;
            var y1 = e.Position.Y;

            // Clamping keeps the rectangle inside the plot area; with area.Left at 50 and the
            // pointer at -20, x1 becomes 50.
            if (x1 < area.Left)
            {
                x1 = area.Left;
            }

            if (x1 > area.Right)
            {
                x1 = area.Right;
            }

            if (y1 < area.Top)
            {
                y1 = area.Top;
            }

            if (y1 > area.Bottom)
            {
                y1 = area.Bottom;
            }

            double x = Math.Min(StartPosition.X, x1);
            double w = Math.Abs(StartPosition.X - x1);

            double y = Math.Min(StartPosition.Y, y1);
            double h = Math.Abs(StartPosition.Y - y1);

            // Constrain to zoomable axes
            if (XAxis == null || !XAxis.IsZoomEnabled)
            {
                // With no zoomable X axis the rectangle spans the whole plot width, so the drag
                // selects only a Y range; the Y case below mirrors this.
                x = area.Left;
                w = area.Width;
            }

            if (YAxis == null || !YAxis.IsZoomEnabled)
            {
                y = area.Top;
                h = area.Height;
            }

            _zoomRectangle = new OxyRect(x, y, w, h);
            PlotView.ShowZoomRectangle(_zoomRectangle);
            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);

            IsZoomEnabled = (XAxis != null && XAxis.IsZoomEnabled) || (YAxis != null && YAxis.IsZoomEnabled);
            if (IsZoomEnabled)
            {
                // Starts as a zero-size rectangle at the press point; Delta replaces it as the
                // pointer moves.
                _zoomRectangle = new OxyRect(StartPosition.X, StartPosition.Y, 0, 0);
                PlotView.ShowZoomRectangle(_zoomRectangle);
                PlotView.SetCursorType(GetCursorType());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only null axes are checked here, not IsZoomEnabled, so a present but non-zoomable X axis
        /// still gets the rectangle cursor.
        /// </summary>
        private CursorType GetCursorType()
        {
            if (XAxis == null)
            {
                return CursorType.ZoomVertical;
            }

            if (YAxis == null)
            {
                return CursorType.ZoomHorizontal;
            }

            return CursorType.ZoomRectangle;
        }
    }
}
