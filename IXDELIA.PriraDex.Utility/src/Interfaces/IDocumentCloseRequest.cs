using System;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Lets a document's view model close its own tab; the sender is the view model.
    /// </summary>
    public interface IDocumentCloseRequest
    {
        event EventHandler CloseRequested;
    }
}
