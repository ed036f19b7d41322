using Prism.Regions;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Asked before its document tab closes.
    /// </summary>
    public interface IDocumentCloseAware
    {
        /// <summary>
        /// Returning false keeps the tab open.
        /// </summary>
        bool OnClosing(IRegion region);
    }
}
