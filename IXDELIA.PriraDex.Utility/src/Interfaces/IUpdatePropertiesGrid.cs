using System;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Asks the view to refresh its property grid.
    /// </summary>
    public interface IUpdatePropertiesGrid
    {
        event EventHandler UpdateProGridEvent;
    }
}
