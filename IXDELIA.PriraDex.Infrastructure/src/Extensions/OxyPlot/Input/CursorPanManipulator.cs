using global::OxyPlot;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Input
{
    /// <summary>
    /// The left-button drag while a cursor mode is on. A press on a cursor line is taken by the
    /// line's own handlers before the plot's bindings run; any other press pans the plot as in
    /// drag mode. The cursor lines keep their data X, so their readouts stay valid while panning.
    /// </summary>
    public class CursorPanManipulator : PanManipulator
    {
        public CursorPanManipulator(IPlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView)
        {
        }
    }
}
