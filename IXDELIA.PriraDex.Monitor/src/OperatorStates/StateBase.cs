/*
 * Base for plot interaction states: holds the plot view and ruler key provider given at
 * construction, and declares Enter and Exit, which subclasses use to attach and detach their
 * behaviour.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using OxyPlot.Wpf;

namespace IXDELIA.PriraDex.Monitor.OperatorStates
{
    public abstract class StateBase
    {
        protected PlotView PlotView { get; set; }
        protected IRulerYAxisKeyProvider RulerYAxisKeyProvider { get; set; }

        public StateBase(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
        {
            PlotView = plotView;
            RulerYAxisKeyProvider = rulerYAxisKeyProvider;
        }

        public abstract void Enter();
        public abstract void Exit();
    }
}
