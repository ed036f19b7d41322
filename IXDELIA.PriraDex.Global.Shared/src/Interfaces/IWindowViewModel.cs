using System;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    /// <summary>
    /// Closing is requested through this event, not done by the view model itself.
    /// </summary>
    public interface IWindowViewModel : IViewModel
    {
        /// <summary>
        /// The event to request to close the window which binding to this view model.
        /// </summary>
        event EventHandler RequestToCloseWindowEvent;
    }
}
