using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Di;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    [Collection(InstancesCollection.Name)]
    public class DiPortTests
    {
        [Fact]
        public async Task TheOriginSignalGivenToTwoPortsLeavesTheOriginPortUndefined()
        {
            var adapter = ScreensServo.Connect();
            var config1 = Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address;
            // Pins 0..7 carry input functions 0..7, a nibble each, lowest first.
            adapter[1, config1] = 0x3210;
            adapter[1, config1 + 1] = 0x7654;
            var module = new DiModule();
            Assert.Equal(HomeInputPort.NOT_DEFINED_PORT, await module.ReadOrgPort(1));

            await module.WriteOrgPort(HomeInputPort.CN1_16, 1);
            await module.WriteShomPort(HomeInputPort.CN1_40, 1);
            Assert.Equal(0x3E10, adapter[1, config1]);
            Assert.Equal(0x76D4, adapter[1, config1 + 1]);
            Assert.Equal(HomeInputPort.CN1_16, await module.ReadOrgPort(1));
            Assert.Equal(HomeInputPort.CN1_40, await module.ReadShomPort(1));

            await module.WriteOrgPort(HomeInputPort.CN1_42, 1);
            Assert.Equal(HomeInputPort.NOT_DEFINED_PORT, await module.ReadOrgPort(1));
            Assert.Equal(HomeInputPort.NOT_DEFINED_PORT, await module.ReadShomPort(1));
        }
    }
}
