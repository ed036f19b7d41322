using System;
using System.Collections.Generic;
using System.Linq;

namespace IXDELIA.PriraDex.Functions.Models
{
    /// <summary>
    /// The overload curves of the overload protection page. A custom curve is
    /// t(I) = A / (I^B - C^B): no alarm at or below the start current C, and close to the power law
    /// A * I^-B at high currents. Currents are multiples of the rated current.
    /// </summary>
    public static class FittingHelper
    {
        /// <summary>
        /// Intervals between the points of a generated curve.
        /// </summary>
        private const int CurveIntervals = 50;

        /// <summary>
        /// Largest relative gap between the curve and a given point that ends the fitting.
        /// </summary>
        private const double Tolerance = 0.05;

        /// <summary>
        /// Overload time at current I on the custom curve; infinite at or below C.
        /// </summary>
        public static double OverloadTime(double a, double b, double c, double current)
        {
            return current <= c ? double.PositiveInfinity : a / (Math.Pow(current, b) - Math.Pow(c, b));
        }

        /// <summary>
        /// A and B of the custom curve through the points with C held fixed: B is searched for,
        /// A follows from it. Only points above C with a finite time count; fewer than two throws.
        /// </summary>
        public static void EstimateInitialParameters(List<double> currents, List<double> times, double c, out double a, out double b)
        {
            var points = currents.Zip(times, (i, t) => (i, t))
                .Where(p => p.i > c && p.t > 0 && !double.IsInfinity(p.t)).ToList();
            if (points.Count < 2)
            {
                throw new ArgumentException("At least two points above the start current are needed.");
            }

            b = BestExponent(points, c, out double logA, out _);
            a = Math.Exp(logA);
        }

        /// <summary>
        /// The exponent B in 0.1 to 10 whose curve with start current c fits the points best on a
        /// log time scale (golden-section search), with its log A and squared log error.
        /// </summary>
        internal static double BestExponent(List<(double i, double t)> points, double c, out double logA, out double error)
        {
            double b = GoldenSection(0.1, 10, x => LogError(points, c, x, out _), out error);
            LogError(points, c, b, out logA);
            return b;
        }

        /// <summary>
        /// Minimum of f between low and high, for a function with one minimum there.
        /// </summary>
        internal static double GoldenSection(double low, double high, Func<double, double> f, out double minimum)
        {
            double ratio = (Math.Sqrt(5) - 1) / 2;
            double x1 = high - ratio * (high - low), x2 = low + ratio * (high - low);
            double f1 = f(x1), f2 = f(x2);
            while (high - low > 1e-7)
            {
                if (f1 <= f2)
                {
                    high = x2; x2 = x1; f2 = f1;
                    x1 = high - ratio * (high - low); f1 = f(x1);
                }
                else
                {
                    low = x1; x1 = x2; f1 = f2;
                    x2 = low + ratio * (high - low); f2 = f(x2);
                }
            }
            double x = (low + high) / 2;
            minimum = f(x);
            return x;
        }

        /// <summary>
        /// Squared error of log time between the points and the curve with start current c and
        /// exponent b, with the best log A (the mean gap).
        /// </summary>
        private static double LogError(List<(double i, double t)> points, double c, double b, out double logA)
        {
            var gaps = points.Select(p => Math.Log(p.t) + Math.Log(Math.Pow(p.i, b) - Math.Pow(c, b))).ToList();
            double mean = gaps.Average();
            logA = mean;
            return gaps.Sum(g => (g - mean) * (g - mean));
        }

        /// <summary>
        /// The custom curve at evenly spaced currents from start to end, both included.
        /// </summary>
        public static void GenerateFittingCurve(double a, double b, double c, double start, double end, out List<double> currents, out List<double> times)
        {
            currents = new List<double>();
            times = new List<double>();
            for (int k = 0; k <= CurveIntervals; k++)
            {
                double current = start + (end - start) * k / CurveIntervals;
                currents.Add(current);
                times.Add(OverloadTime(a, b, c, current));
            }
        }

        /// <summary>
        /// Compares the curve with the given points. timeAverage holds, for each curve point, the
        /// curve's time weighted by scaleRatio plus the points' time there (interpolated on a log
        /// scale) weighted by 1 - scaleRatio: the data of the next fitting pass. Returns true while
        /// some given point above C lies more than 5% off the curve, that is, while fitting should
        /// go on.
        /// </summary>
        public static bool CompareFittingCurve(List<double> currentOriginal, List<double> timeOriginal, double a, double b, double c,
            List<double> currentFitted, List<double> timeFitted, double scaleRatio, out List<double> timeAverage)
        {
            var points = currentOriginal.Zip(timeOriginal, (i, t) => (i, t))
                .Where(p => p.t > 0 && !double.IsInfinity(p.t)).OrderBy(p => p.i).ToList();

            timeAverage = new List<double>();
            for (int k = 0; k < currentFitted.Count; k++)
            {
                double given = Interpolate(points, currentFitted[k]);
                timeAverage.Add(double.IsInfinity(timeFitted[k]) || double.IsNaN(given)
                    ? timeFitted[k]
                    : scaleRatio * timeFitted[k] + (1 - scaleRatio) * given);
            }

            return points.Where(p => p.i > c).Any(p => Math.Abs(OverloadTime(a, b, c, p.i) - p.t) / p.t > Tolerance);
        }

        /// <summary>
        /// The drive's own curve, from the thermal model t(I) = T * ln(I^2 / (I^2 - I0^2)): the
        /// start current I0 is Pn526 in percent of the rated current, and T is such that the
        /// motor's peak current (imax / imin, Pn813 over Pn812) is carried for Pn527 (times are in
        /// Pn527's unit). The curve runs from I0 to end; with a peak or end not above I0 it is
        /// empty.
        /// </summary>
        public static void GenerateInternalOverloadCurve(int pn526, double end, int pn527, int imax, int imin, out List<double> currents, out List<double> times)
        {
            currents = new List<double>();
            times = new List<double>();
            double start = pn526 / 100.0;
            double peak = (double)imax / imin;
            if (peak <= start || end <= start)
            {
                return;
            }

            double constant = pn527 / Math.Log(peak * peak / (peak * peak - start * start));
            for (int k = 0; k <= CurveIntervals; k++)
            {
                double current = start + (end - start) * k / CurveIntervals;
                currents.Add(current);
                times.Add(k == 0 ? double.PositiveInfinity : constant * Math.Log(current * current / (current * current - start * start)));
            }
        }

        /// <summary>
        /// Time at a current between the sorted points, linear in log time; the end points' times
        /// outside them; NaN without points.
        /// </summary>
        private static double Interpolate(List<(double i, double t)> points, double current)
        {
            if (points.Count == 0)
            {
                return double.NaN;
            }
            if (current <= points[0].i)
            {
                return points[0].t;
            }
            for (int k = 1; k < points.Count; k++)
            {
                if (current <= points[k].i)
                {
                    var (i0, t0) = points[k - 1];
                    var (i1, t1) = points[k];
                    double share = (current - i0) / (i1 - i0);
                    return Math.Exp(Math.Log(t0) + share * (Math.Log(t1) - Math.Log(t0)));
                }
            }
            return points[points.Count - 1].t;
        }
    }
}
