using System;
using System.Collections.Generic;
using System.Linq;

namespace IXDELIA.PriraDex.Functions.Models
{
    /// <summary>
    /// Fits the piecewise overload curve to points: no alarm at or below the change point K,
    /// t(I) = A / (I^B - K^B) above it. K, B and A are all found from the points, K between 0 and
    /// the lowest current; the fit is best on a log time scale.
    /// </summary>
    public class PiecewiseFitter
    {
        /// <summary>
        /// Points with a positive current and a positive finite time count. With fewer than three
        /// the curve is not determined, and the given A and B come back unconverged.
        /// </summary>
        public FittingResult Fit(List<double> currents, List<double> times, double initialA, double initialB)
        {
            var points = currents.Zip(times, (i, t) => (i, t))
                .Where(p => p.i > 0 && p.t > 0 && !double.IsInfinity(p.t)).ToList();
            var result = new FittingResult { A = initialA, B = initialB };
            if (points.Count >= 3)
            {
                double lowest = points.Min(p => p.i);
                result.ChangePoint = FittingHelper.GoldenSection(0, lowest * 0.999,
                    k => { FittingHelper.BestExponent(points, k, out _, out double error); return error; }, out _);
                result.B = FittingHelper.BestExponent(points, result.ChangePoint, out double logA, out _);
                result.A = Math.Exp(logA);
                result.IsConverged = !double.IsNaN(result.A) && !double.IsInfinity(result.A);
            }

            var residuals = points.Select(p => p.t - FittingHelper.OverloadTime(result.A, result.B, result.ChangePoint, p.i)).ToList();
            if (residuals.Count > 0)
            {
                result.RMSE = Math.Sqrt(residuals.Average(r => r * r));
                result.MAE = residuals.Average(r => Math.Abs(r));
            }
            return result;
        }
    }
}
