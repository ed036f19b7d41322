/*
 * Ruler mode binds the left mouse button to the ruler tool on Enter. On Exit it removes the
 * annotations drawn by the controller's ruler manipulator, when one is registered, redraws the
 * plot and restores dragging.
 */
using OxyPlot.Wpf;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    public class RulerState : StateBase
    {
        public RulerState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            this.PlotView.ActualController.BindLeftMouseDownEventToRuler(this.RulerYAxisKeyProvider);
        }

        public override void Exit()
        {
            // Manipulators are kept per controller; if none is registered for this one, there is
            // nothing to remove.
            if (PlotControllerExtension.RulerPanManipulators.TryGetValue(this.PlotView.ActualController, out RulerPanManipulator manipulator))
            {
                manipulator.RemoveAnnotations();
                this.PlotView.ActualModel.InvalidatePlot(false);
            }

            this.PlotView.ActualController.BindLeftMouseDownEventToDrag();
        }
    }
}
