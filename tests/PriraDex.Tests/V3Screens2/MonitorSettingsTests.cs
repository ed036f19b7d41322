using System.IO;
using System.Linq;
using IXDELIA.PriraDex.Business.Monitor.Models;
using IXDELIA.PriraDex.Business.Monitor.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    [Collection(InstancesCollection.Name)]
    public class MonitorSettingsTests
    {
        private static MonitorParameter Item(uint axis, int address, bool isMonitoring) =>
            new MonitorParameter { AxisNumber = axis, Address = address, Name = "P" + address, IsMonitoring = isMonitoring };

        [Fact]
        public void TheMonitoredItemsOfADriveAreSavedOnDisconnectAndReadBackByTheNextPanel()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MonitorModel.ProjectionXmlPath));
            File.Delete(MonitorModel.ProjectionXmlPath);
            Instances.CurrentDevice.ServoName = "Drive A";
            var first = new MainPanelViewModel();
            try
            {
                MonitorModel.UserConfiguration = new UserConfiguration();
                MonitorModel.UserConfiguration.MonitorConfigurations.Add(new MonitorConfiguration { Device = "Drive B" });
                MonitorModel.UserConfiguration.MonitorConfigurations.Add(new MonitorConfiguration { Device = "Drive A" });
                MonitorModel.Items.Clear();
                foreach (var item in new[] { Item(0, 100, true), Item(0, 101, false), Item(1, 100, false), Item(0, 100, false) })
                {
                    MonitorModel.Items.Add(item);
                }

                Events.ServoDisConnected(this);
            }
            finally
            {
                first.Dispose();
            }

            MonitorModel.UserConfiguration = null;
            var second = new MainPanelViewModel();
            second.Dispose();

            var configurations = MonitorModel.UserConfiguration.MonitorConfigurations;
            Assert.Equal(new[] { "Drive B", "Drive A" }, configurations.Select(c => c.Device));
            Assert.Empty(configurations[0].MonitorSettings);
            // One entry per axis and address, the first item's choice kept.
            Assert.Equal(new[] { "0_100_True", "0_101_False", "1_100_False" },
                configurations[1].MonitorSettings.Select(s => $"{s.AxisNumber}_{s.Address}_{s.IsMonitoring}"));
            File.Delete(MonitorModel.ProjectionXmlPath);
        }
    }
}
