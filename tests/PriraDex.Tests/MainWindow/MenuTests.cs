using IXDELIA.PriraDex.Business.MainWindow.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.MainWindow
{
    [Collection(InstancesCollection.Name)]
    public class MenuTests
    {
        [Fact]
        public void TheMenuTakesTheConnectedDrivesFeaturesAndOffersANewConnectionAfterADisconnect()
        {
            var menu = new MenuViewModel();
            var device = Instances.CurrentDevice;
            var features = new ServoFeatures();
            try
            {
                device.ServoConfiguration = new ServoConfiguration { ServoFeatures = features };
                device.ServoStatus = ServoStatus.Connected;
                Events.ServoConnected(this);
                Assert.Same(features, menu.Model.ServoFeatures);
                Assert.False(menu.Model.OpenConnnectionSettingsEnabled);

                // A disconnect may leave no configuration.
                device.ServoConfiguration = null;
                device.ServoStatus = ServoStatus.Detached;
                Events.ServoDisConnected(this);
                Assert.Null(menu.Model.ServoFeatures);
                Assert.True(menu.Model.OpenConnnectionSettingsEnabled);
            }
            finally
            {
                device.ServoConfiguration = new ServoConfiguration();
            }
        }
    }
}
