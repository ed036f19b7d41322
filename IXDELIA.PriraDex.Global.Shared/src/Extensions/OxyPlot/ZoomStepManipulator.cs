/*
 * Zooms by one step, centred on the pointer, when a mouse gesture starts. Started does all the
 * work: it returns unless XAxis or YAxis can zoom, then derives the factor as 1 + Step, with Step
 * tripled under FineControl, and floors it at 0.1. Inside the plot area it zooms every model axis
 * about the data value under the pointer, and outside it zooms only XAxis and YAxis. Example: Step
 * 0.2 with FineControl gives 0.6, then 1.6; Step -1 gives 0, which the floor raises to 0.1.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Linq;

namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public class ZoomStepManipulator : MouseManipulator
    {
        public ZoomStepManipulator(IPlotView plotView)
            : base(plotView)
        {
        }

        public bool FineControl { get; set; }

        public double Step { get; set; }

        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);
            if (this.XAxis == null || !this.XAxis.IsZoomEnabled)
                if (this.YAxis == null || !this.YAxis.IsZoomEnabled)
                    return;

            double scaleFactor = this.Step;
            if (this.FineControl)
            {
                scaleFactor *= 3;
            }

            scaleFactor = 1 + scaleFactor;

            // Constrain to a lower limit of 0.1
            if (scaleFactor < 0.1)
            {
                scaleFactor = 0.1;
            }

            if (this.PlotView.ActualModel.PlotArea.Contains(e.Position))
            {
                var axes = PlotView.ActualModel.Axes;
                // All centres are taken from the current transforms and materialised by ToList
                // before any axis is zoomed; vertical axes use the pointer's Y, horizontal ones
                // its X.
                var centers = axes.Select(axis =>
                {
                    if (!axis.IsHorizontal())
                        return axis.InverseTransform(e.Position.Y);
                    else
                        return axis.InverseTransform(e.Position.X);
                }).ToList();

                if (centers.Count != axes.Count)
                    throw new InvalidOperationException();

                for (int i = 0; i < axes.Count; i++)
                {
                    axes[i].ZoomAt(scaleFactor, centers[i]);
                }
            }
            else
            {
                // Outside the plot area the point is inverse-transformed against XAxis and YAxis,
                // and a null axis is skipped by the null-conditional call.
                var c = this.InverseTransform(e.Position.X, e.Position.Y);
                this.XAxis?.ZoomAt(scaleFactor, c.X);
                this.YAxis?.ZoomAt(scaleFactor, c.Y);
            }

            // Passing false redraws the plot without updating series data.
            this.PlotView.InvalidatePlot(false);

            e.Handled = true;
        }
    }
}
