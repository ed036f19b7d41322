/*
 * Pans the plot while the left button is dragged. Started calls the base, which picks the axes
 * under the press point, stores that point and decides whether any of those axes allows panning.
 * Delta pans from the stored point to the current one and then stores the current point. Completed
 * restores the default cursor, but only when panning was enabled.
 */
using OxyPlot;

namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public class PanManipulator : MouseManipulator
    {
        private bool IsPanEnabled { get; set; }

        private ScreenPoint PreviousPosition { get; set; }

        public PanManipulator(IPlotView plotView)
            : base(plotView)
        {
        }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            if (!IsPanEnabled)
            {
                return;
            }

            View.SetCursorType(CursorType.Default);
            e.Handled = true;
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            if (!IsPanEnabled)
            {
                return;
            }

            // Inside the plot area every axis is panned. Outside it, for example over an axis,
            // only the axes picked at Started move.
            if (PlotView.ActualModel.PlotArea.Contains(e.Position))
            {
                foreach (var axis in PlotView.ActualModel.Axes)
                {
                    axis.Pan(PreviousPosition, e.Position);
                }
            }
            else
            {
                XAxis?.Pan(PreviousPosition, e.Position);
                YAxis?.Pan(PreviousPosition, e.Position);
            }

            // Passing false redraws the plot without updating its data.
            PlotView.InvalidatePlot(false);

            // Storing the new point makes each Delta pan by the movement since the previous event,
            // not since the press.
            PreviousPosition = e.Position;
            e.Handled = true;
        }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);

            PreviousPosition = e.Position;
            IsPanEnabled = ((XAxis != null) && XAxis.IsPanEnabled) || ((YAxis != null) && YAxis.IsPanEnabled);

            if (IsPanEnabled)
            {
                View.SetCursorType(CursorType.Pan);
                e.Handled = true;
            }
        }
    }
}
