/*
 * Carries a fit's outcome: two coefficients, a change point, RMSE and MAE errors, and a
 * convergence flag.
 */
namespace IXDELIA.PriraDex.Functions.Models
{
    public class FittingResult
    {
        public double A { get; set; }
        public double B { get; set; }
        public double ChangePoint { get; set; }
        public double RMSE { get; set; }
        public double MAE { get; set; }
        public bool IsConverged { get; set; }
    }
}
