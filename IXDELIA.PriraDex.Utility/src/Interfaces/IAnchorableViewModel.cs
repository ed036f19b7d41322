using System;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// View model of a side pane. The pane title is bound to TitleKey, TitleKeyParam and
    /// CultureName by name.
    /// </summary>
    public interface IAnchorableViewModel
    {
        bool CanHide { get; }

        bool CanAutoHide { get; }

        /// <summary>
        /// False starts the pane auto-hidden.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Raised to toggle the pane between pinned and auto-hidden.
        /// </summary>
        event EventHandler OnToggleVisibleEvent;

        /// <summary>
        /// Called when the pane is shown or hidden.
        /// </summary>
        void ToggleMonitorTask(bool shouldMonitor);
    }
}
