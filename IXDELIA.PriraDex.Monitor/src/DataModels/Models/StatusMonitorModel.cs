/*
 * Holds the monitor parameter items and four group-description collections, one each for data and
 * IO items on the setting panel and on the main panel, so views can group the same items
 * differently. The constructor creates all five collections empty. The four group lists have
 * public setters and can be replaced as a whole, while Items can only be changed in place.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    public class StatusMonitorModel
    {
        public ObservableCollection<MonitorParameter> Items { get; }

        public StatusMonitorModel()
        {
            Items = new ObservableCollection<MonitorParameter>();
            DataItemsGroupDescriptionsForSettingPanel = new ObservableCollection<GroupDescription>();
            IoItemsGroupDescriptionsForMainPanel = new ObservableCollection<GroupDescription>();
            DataItemsGroupDescriptionsForMainPanel = new ObservableCollection<GroupDescription>();
            IoItemsGroupDescriptionsForSettingPanel = new ObservableCollection<GroupDescription>();
        }

        public ObservableCollection<GroupDescription> DataItemsGroupDescriptionsForSettingPanel { get; set; }
        public ObservableCollection<GroupDescription> IoItemsGroupDescriptionsForSettingPanel { get; set; }
        public ObservableCollection<GroupDescription> DataItemsGroupDescriptionsForMainPanel { get; set; }
        public ObservableCollection<GroupDescription> IoItemsGroupDescriptionsForMainPanel { get; set; }
    }
}
