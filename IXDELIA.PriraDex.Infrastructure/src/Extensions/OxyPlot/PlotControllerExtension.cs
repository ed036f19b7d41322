/*
 * Replaces the default OxyPlot mouse and key bindings with custom interactions: left-drag panning,
 * a ruler that measures X and Y differences between two points, a cursor mode, hover tracking,
 * right-drag rectangle zoom, wheel zoom and arrow-key handling. Each left-button binder first
 * unbinds the left button, so only one left-button mode is active at a time. Ruler and cursor
 * manipulators are cached per controller in static dictionaries, so one instance is reused across
 * drags. The manipulators keep their state in fields between the Started, Delta and Completed
 * calls of a gesture and redraw the view with InvalidatePlot.
 */
namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot
{
    using IXDELIA.PriraDex.Utility.Localization;
    using Input;
    using global::OxyPlot;
    using global::OxyPlot.Axes;
    using global::OxyPlot.Series;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    ///     PlotControllerExtension
    /// </summary>
    public static class PlotControllerExtension
    {
        /// <summary>
        /// Shared by every controller in the process. An entry is added the first time the left
        /// button is pressed in ruler mode and nothing in this class removes it, so later presses
        /// reuse the same manipulator and its annotations.
        /// </summary>
        public static Dictionary<IPlotController, RulerPanManipulator> RulerPanManipulators
            = new Dictionary<IPlotController, RulerPanManipulator>();

        /// <summary>
        /// Same per-controller cache, for the cursor mode.
        /// </summary>
        public static Dictionary<IPlotController, CursorPanManipulator> CursorPanManipulators
            = new Dictionary<IPlotController, CursorPanManipulator>();

        public static void BindLeftMouseDownEventToDrag(this IPlotController plotController)
        {
            // Clearing the left button first replaces any ruler or cursor binding instead of
            // adding a second one.
            plotController.UnbindLeftMouseDownEvent();

            // Pan
            plotController.BindMouseDown(OxyMouseButton.Left,
                new DelegatePlotCommand<OxyMouseDownEventArgs>(
                    (view, controller, args) => controller.AddMouseManipulator(view, new PanManipulator(view), args)));
        }

        public static void BindLeftMouseDownEventToRuler(this IPlotController plotController,
            IRulerYAxisKeyProvider rulerYAxisKeyProvider)
        {
            plotController.UnbindLeftMouseDownEvent();

            plotController.BindMouseDown(OxyMouseButton.Left,
                new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
                    {
                        // The cache key is the outer plotController captured by the closure, not
                        // the controller argument of the command.
                        if (!RulerPanManipulators.ContainsKey(plotController))
                        {
                            // Created on the first press, so it is bound to the view that received
                            // that press.
                            var rulerPanManipulator = new RulerPanManipulator(view, rulerYAxisKeyProvider);
                            RulerPanManipulators.Add(plotController, rulerPanManipulator);
                            controller.AddMouseManipulator(view, rulerPanManipulator, args);
                        }
                        else
                        {
                            controller.AddMouseManipulator(view, RulerPanManipulators[plotController], args);
                        }
                    }));
        }

        public static void BindLeftMouseDownEventToCursor(this IPlotController plotController,
            IRulerYAxisKeyProvider rulerYAxisKeyProvider)
        {
            plotController.UnbindLeftMouseDownEvent();

            plotController.BindMouseDown(OxyMouseButton.Left,
                new DelegatePlotCommand<OxyMouseDownEventArgs>((view, controller, args) =>
                {
                    if (!CursorPanManipulators.ContainsKey(plotController))
                    {
                        var cursorPanManipulator = new CursorPanManipulator(view, rulerYAxisKeyProvider);
                        CursorPanManipulators.Add(plotController, cursorPanManipulator);
                        controller.AddMouseManipulator(view, cursorPanManipulator, args);
                    }
                    else
                    {
                        controller.AddMouseManipulator(view, CursorPanManipulators[plotController], args);
                    }
                }));
        }

        public static void BindMouseEnterEvent(this IPlotController plotController)
        {
            // Hovering shows the tracker on data points only.
            plotController.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);
        }

        public static void BindRightMouseDownEvent(this IPlotController plotController, object parent = null)
        {
            // Zoom rectangle
            plotController.BindMouseDown(OxyMouseButton.Right,
                new DelegatePlotCommand<OxyMouseDownEventArgs>(
                    (view, controller, args) =>
                        controller.AddMouseManipulator(view, new ZoomRectangleManipulator(view, parent), args)));
        }

        public static void BindMouseWheelEvent(this IPlotController plotController, object parent = null)
        {
            // Zoom with single step
            var zoomStepCommand = new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, controller, args) =>
                new ZoomStepManipulator(view, parent)
                {
                    Step = args.Delta * 0.001,
                    FineControl = args.IsControlDown
                }.Started(args));

            plotController.BindMouseWheel(zoomStepCommand);
        }

        public static void BindKeyDownEvent(this IPlotController plotController, object parent = null)
        {
            // A new KeyDownManipulator is created and started on each key press, and it receives
            // the parent passed here.
            var delegatePlotCommand = new DelegatePlotCommand<OxyKeyEventArgs>((view, contorller, args) => new KeyDownManipulator(view, parent).Started(args));

            // Only the Left and Right arrow keys are bound, and both use the same command.
            plotController.BindKeyDown(OxyKey.Left, delegatePlotCommand);
            plotController.BindKeyDown(OxyKey.Right, delegatePlotCommand);
        }

        public static void Modify(this IPlotController plotController, object parent = null)
        {
            // UnbindAll removes the library defaults first, so only the bindings below remain, and
            // the left button starts in drag mode.
            plotController.UnbindAll();
            plotController.BindMouseEnterEvent();
            plotController.BindLeftMouseDownEventToDrag();
            plotController.BindRightMouseDownEvent(parent);
            plotController.BindMouseWheelEvent(parent);
            plotController.BindKeyDownEvent(parent);
        }

        public static void UnbindMouseEnterEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseEnter();
        }

        public static void UnbindLeftMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Left);
        }

        public static void UnbindMiddleMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Middle);
        }

        public static void UnbindControlMouseWheelEvent(this IPlotController plotController)
        {
            // Removes only the wheel gesture with Control held. The plain wheel binding from
            // BindMouseWheelEvent is a separate gesture.
            plotController.Unbind(new OxyMouseWheelGesture(OxyModifierKeys.Control));
        }

        public static void UnbindRightMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Right);
        }
    }

    /// <summary>
    ///     尺子拉取方式平移
    /// </summary>
    public class RulerPanManipulator : MouseManipulator
    {
        private readonly IPlotView _plotView;
        private readonly IRulerYAxisKeyProvider _rulerYAxisKeyProvider;
        /// <summary>
        /// Ruler start in the data coordinates of the ruler series, set in Started and kept so that
        /// the localization handler can rebuild the text.
        /// </summary>
        private DataPoint _rulerStartDataPoint;
        /// <summary>
        /// Latest mouse position in data coordinates, updated on every Delta.
        /// </summary>
        private DataPoint _endDataPoint;

        public global::OxyPlot.Annotations.TextAnnotation RulerInfoAnnotation { get; set; }

        public global::OxyPlot.Annotations.ArrowAnnotation RulerArrowAnnotation { get; set; }

        public RulerPanManipulator(IPlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView)
        {
            _plotView = plotView;
            _rulerYAxisKeyProvider = rulerYAxisKeyProvider;

            // The handler stays subscribed for the life of the instance and is raised for any
            // localized model, which is why it checks the model first.
            OnLocalizeChangeHelper.OnLocalizeChanged += OnPlotModelLocalized;
        }

        private void OnPlotModelLocalized(PlotModel model)
        {
            // Events for other plots are ignored.
            if (model != _plotView.ActualModel)
                return;

            var lineSeries = _plotView.ActualModel.Series.FirstOrDefault(s =>
                    (s as LineSeries)?.YAxisKey == _rulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            var yAxis = _plotView.ActualModel.Axes.FirstOrDefault(a => a.Key == _rulerYAxisKeyProvider.RulerYAxisKey);
            if (lineSeries != null && yAxis != null)
            {
                var start = _rulerStartDataPoint;
                var end = _endDataPoint;
                // Rebuilds only the text, with the newly localized axis titles and units. The
                // arrow and text positions stay where they were.
                if (start.IsDefined() && end.IsDefined() && !start.Equals(end))
                {
                    RulerInfoAnnotation.Text = $"{lineSeries.XAxis.Title}: {end.X - start.X:F2} {lineSeries.XAxis.Unit}\n{lineSeries.YAxis.Title}: {end.Y - start.Y:F2} {lineSeries.YAxis.Unit}";
                    
                }
            }

            _plotView.InvalidatePlot();
        }

        public override void Completed(OxyMouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            // The series whose YAxisKey matches the provider's ruler key defines the coordinates
            // used for the measurement. If there is no such series or axis, nothing is updated,
            // but the plot is still redrawn.
            var lineSeries = _plotView.ActualModel.Series.FirstOrDefault(s =>
                    (s as LineSeries)?.YAxisKey == _rulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            var yAxis = _plotView.ActualModel.Axes.FirstOrDefault(a => a.Key == _rulerYAxisKeyProvider.RulerYAxisKey);
            if (lineSeries != null && yAxis != null)
            {
                var start = _rulerStartDataPoint;
                var end = lineSeries.InverseTransform(e.Position);
                _endDataPoint = end;
                // Skipped while the mouse is still on the start point or either point is
                // undefined. For example, start (1.0, 2.0) and end (3.5, 2.5) give an X difference
                // of 2.50 and a Y difference of 0.50 in the text.
                if (start.IsDefined() && end.IsDefined() && !start.Equals(end))
                {
                    RulerInfoAnnotation.TextPosition = end;
                    RulerInfoAnnotation.Text = $"{lineSeries.XAxis.Title}: {end.X - start.X:F2} {lineSeries.XAxis.Unit}\n{lineSeries.YAxis.Title}: {end.Y - start.Y:F2} {lineSeries.YAxis.Unit}";
                    RulerArrowAnnotation.StartPoint = start;
                    RulerArrowAnnotation.EndPoint = end;
                }
            }

            _plotView.InvalidatePlot();
            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            // The cross cursor is set for the whole WPF application and reset in Completed.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;

            // Clears the previous measurement before a new one begins, because the cached
            // manipulator keeps its annotations between drags.
            RemoveAnnotations();
            var lineSeries = _plotView.ActualModel.Series.FirstOrDefault(s =>
                    (s as LineSeries)?.YAxisKey == _rulerYAxisKeyProvider.RulerYAxisKey) as LineSeries;
            if (lineSeries != null)
            {
                _rulerStartDataPoint = lineSeries.InverseTransform(e.Position);
                // Both annotations start at DataPoint.Undefined and use the series' axis keys, so
                // nothing is drawn until the first Delta places them in the ruler series'
                // coordinates.
                RulerInfoAnnotation = new global::OxyPlot.Annotations.TextAnnotation
                {
                    TextColor =
                    OxyColor.Parse(Colors.White.ToString()),
                    TextPosition = DataPoint.Undefined,
                    XAxisKey = lineSeries.XAxisKey,
                    YAxisKey = lineSeries.YAxisKey,
                    Background = (OxyColor.Parse("#40D5D5D5")),
                    StrokeThickness = 0
                };
                RulerArrowAnnotation = new global::OxyPlot.Annotations.ArrowAnnotation
                {
                    StartPoint = DataPoint.Undefined,
                    EndPoint = DataPoint.Undefined,
                    XAxisKey = lineSeries.XAxisKey,
                    YAxisKey = lineSeries.YAxisKey,
                    Color = OxyColor.Parse(Colors.FloralWhite.ToString())
                };
                AddAnnotations();

            }

            e.Handled = true;
        }

        public void AddAnnotations()
        {
            // The Contains checks keep the same annotation from being added twice.
            if (!_plotView.ActualModel.Annotations.Contains(RulerInfoAnnotation))
            {
                _plotView.ActualModel.Annotations.Add(RulerInfoAnnotation);
            }

            if (!_plotView.ActualModel.Annotations.Contains(RulerArrowAnnotation))
            {
                _plotView.ActualModel.Annotations.Add(RulerArrowAnnotation);
            }
        }

        public void RemoveAnnotations()
        {
            if (_plotView.ActualModel.Annotations.Contains(RulerInfoAnnotation))
            {
                _plotView.ActualModel.Annotations.Remove(RulerInfoAnnotation);
            }

            if (_plotView.ActualModel.Annotations.Contains(RulerArrowAnnotation))
            {
                _plotView.ActualModel.Annotations.Remove(RulerArrowAnnotation);
            }
        }
    }

    /// <summary>
    ///     视图矩形缩放: 按下右键绘制矩形区域
    /// </summary>
    public class ZoomRectangleManipulator : MouseManipulator
    {
        private OxyRect _zoomRectangle;
        private object _parentControl;

        public ZoomRectangleManipulator(IPlotView plotView, object parent) : base(plotView)
        {
            _parentControl = parent;
        }

        /// <summary>
        /// Set in Started when either axis under the press allows zooming. Delta and Completed do
        /// nothing when it is false.
        /// </summary>
        private bool IsZoomEnabled { get; set; }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            if (!IsZoomEnabled)
                return;

            this.PlotView.SetCursorType(CursorType.Default);
            this.PlotView.HideZoomRectangle();

            // A rectangle of 10 pixels or less in either direction is treated as a click and zooms
            // nothing.
            if (_zoomRectangle.Width > 10 && _zoomRectangle.Height > 10)
            {
                // Every axis in the model is zoomed, not only the two under the press. Horizontal
                // axes take the rectangle's left and right pixels, and vertical axes take its top
                // and bottom.
                foreach (var axis in this.PlotView.ActualModel.Axes)
                {
                    var min = axis.IsHorizontal() ? axis.InverseTransform(_zoomRectangle.Left) : axis.InverseTransform(_zoomRectangle.Top);
                    var max = axis.IsHorizontal() ? axis.InverseTransform(_zoomRectangle.Right) : axis.InverseTransform(_zoomRectangle.Bottom);
                    axis.Zoom(min, max);
                }

                this.PlotView.InvalidatePlot();
            }

            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            // Check if zooming is enabled for any of the axes along the two coordinates
            if (!IsZoomEnabled)
                return;

            // restrict the zoom rectangle to the plot area
            var pa = this.PlotView.ActualModel.PlotArea;
            var x = e.Position.X;
            var y = e.Position.Y;
            // Example: a start at (100, 50) and a mouse at (40, 200), with the plot area's left
            // edge at 60, give left 60 and width 40.
            if (x < pa.Left)
                x = pa.Left;
            if (x > pa.Right)
                x = pa.Right;
            if (y < pa.Top)
                y = pa.Top;
            if (y > pa.Bottom)
                y = pa.Bottom;

            var left = Math.Min(StartPosition.X, x);
            var width = Math.Abs(StartPosition.X - x);
            var top = Math.Min(StartPosition.Y, y);
            var height = Math.Abs(StartPosition.Y - y);

            // override if we are not zooming on the x-axis
            if (this.XAxis == null || !this.XAxis.IsZoomEnabled)
            {
                // The rectangle then spans the whole plot width, so only the vertical range
                // changes.
                left = pa.Left;
                width = pa.Width;
            }

            // override if we are not zooming on the y-axis
            if (this.YAxis == null || !this.YAxis.IsZoomEnabled)
            {
                // Likewise it spans the whole plot height, so only the horizontal range changes.
                top = pa.Top;
                height = pa.Height;
            }

            _zoomRectangle = new OxyRect(left, top, width, height);

            this.PlotView.ShowZoomRectangle(_zoomRectangle);

            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            // The shared start handling from MouseManipulatorExtension runs before the zoom check.
            MouseManipulatorExtension.OnStarted(this, e.Position);

            this.StartPosition = e.Position;

            IsZoomEnabled = (this.XAxis != null && this.XAxis.IsZoomEnabled)
                               || (this.YAxis != null && this.YAxis.IsZoomEnabled);

            if (IsZoomEnabled)
            {
                // Starts as a zero-size rectangle at the press point, and Delta grows it.
                _zoomRectangle = new OxyRect(this.StartPosition.X, this.StartPosition.Y, 0, 0);
                this.PlotView.ShowZoomRectangle(_zoomRectangle);
                this.PlotView.SetCursorType(GetCursorType());
                e.Handled = true;
            }
        }

        private CursorType GetCursorType()
        {
            // With no horizontal axis under the point only vertical zoom applies, and with no
            // vertical axis only horizontal zoom applies.
            if (this.XAxis == null)
            {
                return CursorType.ZoomVertical;
            }

            return this.YAxis == null ? CursorType.ZoomHorizontal : CursorType.ZoomRectangle;
        }
    }

    /// <summary>
    ///     滚轮缩放
    /// </summary>
    public class ZoomStepManipulator : MouseManipulator
    {
        private object _parentControl;
        public ZoomStepManipulator(IPlotView plotView, object parent) : base(plotView)
        {
            _parentControl = parent;
        }
        /// <summary>
        /// When true, the step is tripled before the scale is computed, e.g. 0.12 becomes 0.36 and
        /// gives a factor of 1.36.
        /// </summary>
        public bool FineControl { get; set; }

        /// <summary>
        /// Signed zoom amount; the factor applied is 1 + Step.
        /// </summary>
        public double Step { get; set; }

        public override void Started(OxyMouseEventArgs e)
        {
            MouseManipulatorExtension.OnStarted(this, e.Position);

            this.StartPosition = e.Position;

            // Nothing happens when neither axis under the wheel position allows zooming.
            if ((this.XAxis == null || !this.XAxis.IsZoomEnabled)
                                   && (this.YAxis == null || !this.YAxis.IsZoomEnabled))
            {
                return;
            }

            var step = this.Step;
            if (this.FineControl)
            {
                step *= 3;
            }

            var scale = 1 + step;

            // Keeps the factor positive: a Step of -1 would give 0 and is raised to 0.1.
            if (scale < 0.1)
            {
                scale = 0.1;
            }

            if (this.PlotView.ActualModel.PlotArea.Contains(e.Position))
            {
                var axes = this.PlotView.ActualModel.Axes;
                // Each axis is converted to its data value under the cursor before any axis is
                // zoomed, so every axis zooms about the point under the mouse using values from
                // before the zoom.
                var xx = axes.Select(
                    axis =>
                    axis.IsHorizontal() ? axis.InverseTransform(e.Position.X) : axis.InverseTransform(e.Position.Y)).ToList
                    ();
                // Throws InvalidOperationException if the projected list and the axis collection
                // differ in length.
                if (xx.Count != axes.Count)
                {
                    throw new System.InvalidOperationException();
                }

                for (var i = 0; i < axes.Count; i++)
                {
                    axes[i].ZoomAt(scale, xx[i]);
                }
            }
            else
            {
                // Outside the plot area, only the axes found under the position are zoomed, about
                // the point converted through them.
                var p = this.InverseTransform(e.Position.X, e.Position.Y);
                this.XAxis?.ZoomAt(scale, p.X);
                this.YAxis?.ZoomAt(scale, p.Y);
            }

            // Passing false redraws without re-reading series data.
            this.PlotView.InvalidatePlot(false);
            e.Handled = true;
        }
    }
}
