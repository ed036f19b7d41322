using System;
using IXDELIA.PriraDex.Global.Shared;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// Notifications between the menu and the docked panels of the main window. The menu toggles a
    /// dock panel; the panels report one hidden or closed by the user.
    /// </summary>
    public static class Events
    {
        public static event EventHandler HideDeviceDockPanelEvent;
        public static void HideDeviceDockPanel(object sender) => HideDeviceDockPanelEvent?.Invoke(sender, EventArgs.Empty);

        public static event EventHandler HideMonitorDockPanelEvent;
        public static void HideMonitorDockPanel(object sender)
        {
            HideMonitorDockPanelEvent?.Invoke(sender, EventArgs.Empty);
            MonitorDockPanelIsVisibleChanged(sender, false);
        }

        public static event EventHandler<bool> ToggleDeviceDockPanelVisibilityEvent;
        public static void ToggleDeviceDockPanelVisibility(object sender, bool isVisible) => ToggleDeviceDockPanelVisibilityEvent?.Invoke(sender, isVisible);

        public static event EventHandler<bool> ToggleMonitorDockPanelVisibilityEvent;
        public static void ToggleMonitorDockPanelVisibility(object sender, bool isVisible)
        {
            ToggleMonitorDockPanelVisibilityEvent?.Invoke(sender, isVisible);
            MonitorDockPanelIsVisibleChanged(sender, isVisible);
        }

        /// <summary>
        /// The monitor panel reads the drive only while it can be seen (Instances and the shared
        /// event tell it so).
        /// </summary>
        private static void MonitorDockPanelIsVisibleChanged(object sender, bool isVisible)
        {
            Instances.IsMonitorDockPanelVisible = isVisible;
            Global.Shared.Events.MonitorDockPanelIsVisibleChanged(sender, isVisible);
        }
    }
}
