/*
 * Switches the left mouse button between ruler measuring and dragging. Enter binds it to the ruler
 * for the current ruler key, and Exit clears any ruler annotations on this view's controller
 * before rebinding it to drag.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using OxyPlot.Wpf;
using OxyPlot;

namespace IXDELIA.PriraDex.Monitor.OperatorStates
{
    internal class RulerState : StateBase
    {
        public RulerState(PlotView plotView , IRulerYAxisKeyProvider rulerYAxisKeyProvider) : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            PlotController plotController = PlotView.ActualController;
            plotController.BindLeftMouseDownEventToRuler(RulerYAxisKeyProvider);
        }

        public override void Exit()
        {
            // If no manipulator is registered for this controller, nothing is removed and only the
            // rebinding happens.
            if (PlotControllerExtension.RulerPanManipulators.TryGetValue(PlotView.ActualController, out RulerPanManipulator rulerPanManipulator))
            {
                rulerPanManipulator.RemoveAnnotations();
                PlotView.ActualModel.InvalidatePlot(false);
            }

            PlotView.ActualController.BindLeftMouseDownEventToDrag();
        }
    }
}
