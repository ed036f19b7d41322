using System.Linq;
using global::OxyPlot;
using global::OxyPlot.Annotations;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Input
{
    /// <summary>
    /// The Left and Right keys move the selected cursor line (the one last clicked) by a hundredth
    /// of the visible X range, the same distance that counts as a hit on a cursor. The parent
    /// view then refreshes its cursor readout through its public ShowCursorInfo, if it has one.
    /// </summary>
    public class KeyDownManipulator : ManipulatorBase<OxyKeyEventArgs>
    {
        private readonly IPlotView _plotView;
        private readonly object _parent;

        public KeyDownManipulator(IPlotView plotView, object parent)
            : base(plotView)
        {
            _plotView = plotView;
            _parent = parent;
        }

        public override void Started(OxyKeyEventArgs e)
        {
            var model = _plotView.ActualModel;
            var cursor = model?.Annotations.OfType<LineAnnotation>()
                .FirstOrDefault(a => a.Type == LineAnnotationType.Vertical && a.IsSelected());
            if (cursor == null)
            {
                return;
            }

            var step = (model.DefaultXAxis.ActualMaximum - model.DefaultXAxis.ActualMinimum) / 100;
            cursor.X += e.Key == OxyKey.Left ? -step : step;
            _parent?.GetType().GetMethod("ShowCursorInfo")?.Invoke(_parent, null);
            model.InvalidatePlot(false);
            e.Handled = true;
        }
    }
}
