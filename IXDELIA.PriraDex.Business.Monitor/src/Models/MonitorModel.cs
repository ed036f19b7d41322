using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Monitor.Models
{
    /// <summary>
    /// The monitored items shared by the monitor and setting panels, the user's monitor choices per
    /// drive (saved as XML) and the grouping of the monitor panel's two tables.
    /// </summary>
    public static class MonitorModel
    {
        /// <summary>
        /// Every monitor parameter of every axis of the connected drive.
        /// </summary>
        public static ObservableCollection<MonitorParameter> Items { get; } = new ObservableCollection<MonitorParameter>();

        /// <summary>
        /// The file the user's monitor choices are saved to, in the program's Configurations folder.
        /// </summary>
        public static string ProjectionXmlPath { get; } = Path.Combine(Methods.GetCurrentDirectory(), "Configurations", "MonitorSettings.xml");

        public static UserConfiguration UserConfiguration { get; set; }

        public static ObservableCollection<GroupDescription> DataItemsGroupDescriptionsForMainPanel { get; set; } = new ObservableCollection<GroupDescription>();

        public static ObservableCollection<GroupDescription> IoItemsGroupDescriptionsForMainPanel { get; set; } = new ObservableCollection<GroupDescription>();
    }
}
