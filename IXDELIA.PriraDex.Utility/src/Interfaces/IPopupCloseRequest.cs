using System;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Lets a popup's view model close its window; may be raised from any thread.
    /// </summary>
    public interface IPopupCloseRequest
    {
        event EventHandler CloseRequested;
    }
}
