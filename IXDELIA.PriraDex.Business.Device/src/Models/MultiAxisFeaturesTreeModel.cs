namespace IXDELIA.PriraDex.Business.Device.Models
{
    /// <summary>
    /// Model of the multi-axis feature tree; it holds no state of its own.
    /// </summary>
    public class MultiAxisFeaturesTreeModel
    {
    }
}
