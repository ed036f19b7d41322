/*
 * Base for the plot interaction modes. It holds the plot view and the Y axis key provider; each
 * mode installs its bindings and annotations in Enter and undoes them in Exit.
 */
using OxyPlot.Wpf;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    public abstract class StateBase
    {
        #region properites

        protected PlotView PlotView { get; set; }

        protected IRulerYAxisKeyProvider RulerYAxisKeyProvider { get; set; }

        #endregion

        #region constructor

        public StateBase(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
        {
            this.PlotView = plotView;
            this.RulerYAxisKeyProvider = rulerYAxisKeyProvider;
        }

        #endregion

        #region abstract function

        public abstract void Enter();

        public abstract void Exit();

        #endregion
    }
}
