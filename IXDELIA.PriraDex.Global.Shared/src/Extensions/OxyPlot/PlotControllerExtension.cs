/*
 * Rebinds OxyPlot controller gestures. Modify removes every binding and installs this set: hover
 * tracking on mouse enter, a PanManipulator on left press, step zoom on the wheel and a
 * ZoomRectangleManipulator on right press. Both left-press binders first remove the current
 * left-press binding, so switching between pan and ruler mode replaces the previous command.
 */
using OxyPlot;
using OxyPlot.Series;

namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public static class PlotControllerExtension
    {
        public static void BindLeftMouseDownEventToDrag(this IPlotController plotController)
        {
            UnbindLeftMouseDownEvent(plotController);

            var command =
                new DelegatePlotCommand<OxyMouseDownEventArgs>(
                    (view, controller, args) =>
                        {
                            // A new manipulator is created for each press, so no pan state carries
                            // over between drags.
                            controller.AddMouseManipulator(view, new PanManipulator(view), args);
                        });
            plotController.BindMouseDown(OxyMouseButton.Left, command);
        }

        public static void BindLeftMouseDownEventToRuler(
            this IPlotController plotController,
            IRulerYAxisKeyProvider rulerYAxisKeyProvider)
        {
            UnbindLeftMouseDownEvent(plotController);

            var command =
                new DelegatePlotCommand<OxyMouseDownEventArgs>(
                    (view, controller, args) =>
                        {
                            // The closure captures the provider, and the manipulator reads its key
                            // on every event, so a key change takes effect without rebinding.
                            var manipulator = new RulerPanManipulator(view, rulerYAxisKeyProvider);
                            controller.AddMouseManipulator(view, manipulator, args);
                        });
            plotController.BindMouseDown(OxyMouseButton.Left, command);
        }

        public static void BindMouseEnterEvent(this IPlotController plotController)
        {
            // HoverPointsOnlyTrack shows the tracker for series points while the pointer hovers,
            // without a button press.
            plotController.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);
        }

        public static void BindMouseWheelEvent(this IPlotController plotController)
        {
            var controlZoomingCommand =
                new DelegatePlotCommand<OxyMouseDownEventArgs>(
                    (view, controller, args) =>
                        {
                            controller.AddMouseManipulator(view, new ZoomRectangleManipulator(view), args);
                        });
            // Binds the right button, with no modifier, to rectangle zoom.
            plotController.BindMouseDown(OxyMouseButton.Right, controlZoomingCommand);
        }

        public static void BindRightMouseDownEvent(this IPlotController plotController)
        {
            var zoomingCommand =
                new DelegatePlotCommand<OxyMouseWheelEventArgs>(
                    (view, controller, args) =>
                        {
                            // Example: a wheel delta of 120 gives Step 0.12, and holding Control
                            // sets FineControl. The manipulator is only started and never added to
                            // the controller, and its Started applies the single zoom step.
                            var manipulator = new ZoomStepManipulator(view)
                                                  {
                                                      Step = args.Delta * 0.001,
                                                      FineControl = args.IsControlDown
                                                  };
                            manipulator.Started(args);
                        });
            plotController.BindMouseWheel(zoomingCommand);
        }

        public static void UnbindMouseEnterEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseEnter();
        }

        public static void Modify(this IPlotController plotController)
        {
            // UnbindAll also drops the library's default bindings, so only the four bindings below
            // remain.
            plotController.UnbindAll();

            plotController.BindMouseEnterEvent();
            plotController.BindLeftMouseDownEventToDrag();
            plotController.BindRightMouseDownEvent();
            plotController.BindMouseWheelEvent();
        }

        public static void UnbindLeftMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Left);
        }

        /// <summary>
        /// Removes the middle-button press binding, which the library's defaults can have.
        /// </summary>
        public static void UnbindMiddleMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Middle);
        }

        public static void UnbindControlMouseWheelEvent(this IPlotController plotController)
        {
            // Removes only the Control plus wheel gesture. A plain wheel binding stays.
            plotController.Unbind(new OxyMouseWheelGesture(OxyModifierKeys.Control));
        }

        public static void UnbindRightMouseDownEvent(this IPlotController plotController)
        {
            plotController.UnbindMouseDown(OxyMouseButton.Right);
        }
    }
}
