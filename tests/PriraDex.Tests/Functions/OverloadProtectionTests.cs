using System;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Functions.Models;
using IXDELIA.PriraDex.Functions.ViewModels;
using IXDELIA.PriraDex.Models.DataModels;
using OxyPlot.Axes;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Xunit;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// The overload protection page's curves. Its parameters are read and written through
    /// reflection over all its properties, which includes a WPF-typed one, so that part does not
    /// run under Mono; the parameters are given here.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class OverloadProtectionTests
    {
        private static Parameter Pn(int no, long value = 0) =>
            new Parameter { PrimaryNo = no, MaxValue = int.MaxValue, Value = value };

        private static readonly double[] Currents = { 1.5, 2, 2.5, 3 };

        /// <summary>
        /// The page after fitting points of t = 10 / (I^2 - start^2); without its parameters, as
        /// before the drive's are read.
        /// </summary>
        private static async Task<OverloadProtectionViewModel> FitAsync(double start, bool withParameters = true)
        {
            var page = new OverloadProtectionViewModel(PageContainer.Make());
            if (withParameters)
            {
                (page.Pn841, page.Pn842, page.Pn843) = (Pn(841), Pn(842), Pn(843));
            }
            foreach (var current in Currents)
            {
                page.AddItemCommand.Execute(null);
                page.OverloadParameters.Last().Current = current;
                page.OverloadParameters.Last().OverloadTime = 10 / (current * current - start * start);
            }

            page.FittingCommand.Execute(null);
            await PageContainer.Until(() => !page.IsGenerating);
            return page;
        }

        [Fact]
        public async Task FittingPointsOfACurveFromTheStartCurrentFindsItAndSetsItsParameters()
        {
            var page = await FitAsync(1.15);

            Assert.Equal((10, 2, 1.15), (Math.Round(page.CoefficientA, 4), Math.Round(page.CoefficientB, 4), page.CoefficientC));
            // The drive holds each coefficient times 10000, cut to a whole number.
            Assert.Equal(new long?[] { 99999, 19999, 11500 }, new[] { page.Pn841.Value, page.Pn842.Value, page.Pn843.Value });
            Assert.Equal((1.5, 3.0), (page.OverloadParametersFitting.First().Current, page.OverloadParametersFitting.Last().Current));
            Assert.Equal(2, page.Model.Series.Count);
            // Currents are the points' X values: the current axis is the horizontal one, and the
            // overload times are on the vertical log axis.
            Assert.Equal(AxisPosition.Bottom, page.Model.Axes.Single(a => a.Title == "Current").Position);
            Assert.IsType<LogarithmicAxis>(page.Model.Axes.Single(a => a.Position == AxisPosition.Left));

            // Points of a curve from 1: A and B are fitted for the page's C, written with it, and
            // that curve passes within 5 % of every point.
            page = await FitAsync(1);
            Assert.Equal(11500, page.Pn843.Value);
            Assert.All(Currents, i => Assert.InRange(
                FittingHelper.OverloadTime(page.CoefficientA, page.CoefficientB, 1.15, i) * (i * i - 1) / 10, 0.95, 1.05));
        }

        [Fact]
        public async Task BeforeTheDrivesParametersAreReadDrawingDoesNothingAndAFitEnds()
        {
            var page = new OverloadProtectionViewModel(PageContainer.Make());
            page.DrawCurveCommand.Execute(null);
            Assert.Empty(page.Model.Series);

            // With no parameters to write the fit into, the fit still ends and may be run again.
            await FitAsync(1, withParameters: false);
        }

        [Fact]
        public async Task TheInternalCurveStartsAtPn526AndLastsPn527AtTheMotorsPeakCurrent()
        {
            var page = new OverloadProtectionViewModel(PageContainer.Make());
            // Start at 100 % of the rated current; peak current 30 over rated current 10 lasts 2.
            (page.Pn526, page.Pn527, page.Pn812, page.Pn813) = (Pn(526, 100), Pn(527, 2), Pn(812, 10), Pn(813, 30));

            // Each change of method redraws on the thread pool; the custom method's (empty) drawing
            // is let finish before the internal one starts.
            page.SelectedMethod = 1;
            await Task.Delay(500);
            page.SelectedMethod = 0;
            await PageContainer.Until(() => page.OverloadParametersFitting.Count == 51);

            var curve = page.OverloadParametersFitting;
            Assert.Equal((1.0, double.PositiveInfinity), (curve[0].Current, curve[0].OverloadTime));
            Assert.Equal((3.0, 2.0), (curve[40].Current, Math.Round(curve[40].OverloadTime, 9)));
            Assert.Equal(3.5, curve[50].Current);
            Assert.True(page.IsInternalCurve);
        }
    }
}
