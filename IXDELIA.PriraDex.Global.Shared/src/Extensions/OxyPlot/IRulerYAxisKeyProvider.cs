/*
 * Implementers expose a read-only RulerYAxisKey string for a ruler Y axis.
 */
namespace IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot
{
    public interface IRulerYAxisKeyProvider
    {
        string RulerYAxisKey { get; }
    }
}
