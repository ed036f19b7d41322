using System;
using System.Collections.Generic;
using System.Linq;

namespace IXDELIA.PriraDex.Functions.Models
{
    /// <summary>
    /// Fits the piecewise overload curve to points: no alarm at or below the change point K,
    /// t(I) = A / (I^B - K^B) above it. K is the caller's start current, held fixed; B and A are
    /// found from the points, best on a log time scale.
    /// </summary>
    public class PiecewiseFitter
    {
        /// <summary>
        /// Points above the change point with a positive finite time count. With fewer than two
        /// the curve is not determined, and the given A and B come back unconverged.
        /// </summary>
        public FittingResult Fit(List<double> currents, List<double> times, double initialA, double initialB, double changePoint)
        {
            var points = currents.Zip(times, (i, t) => (i, t))
                .Where(p => p.i > changePoint && p.t > 0 && !double.IsInfinity(p.t)).ToList();
            var result = new FittingResult { A = initialA, B = initialB, ChangePoint = changePoint };
            if (points.Count >= 2)
            {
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
