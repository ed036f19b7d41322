/*
 * Checks which homing provider HomeProviderFactory returns for a drive model, and what each
 * provider writes and reads. A USBServo subclass with a set ServoNumber sends every register read
 * and write straight to a SimulatedDrive. The tests then take and compare that drive's recorded
 * writes.
 */
using System.Threading.Tasks;
using IXDELIA.PriraDex.Functions.Services;
using IXDELIA.PriraDex.Models.Device;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Prism.Ioc;
using Xunit;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// The homing page's provider, as HomeProviderFactory picks it for a drive's model, on a
    /// drive whose axis registers are a simulated link's.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class HomeProviderTests
    {
        private class Drive : USBServo
        {
            private readonly SimulatedDrive _link;

            public Drive(int series, int subSeries, int detail, SimulatedDrive link)
                : base(ModelsContainer.Instance.Resolve<ServoConfigProvider>())
            {
                ServoNumber = new ServoNumber(series, subSeries, detail);
                _link = link;
            }

            /// <summary>
            /// The axis argument is ignored, so all traffic goes to the one simulated link.
            /// </summary>
            public override Task<int> ReadAsync(uint address, IAxis axis) => _link.ReadAsync(address);

            public override Task WriteAsync(uint address, int value, IAxis axis) => _link.WriteAsync(address, value);
        }

        private static IHomeProvider Provider(int series, int subSeries, int detail, SimulatedDrive link)
        {
            return HomeProviderFactory.GetProvider(new Drive(series, subSeries, detail, link), new Motor("M0", 0));
        }

        [Fact]
        public async Task TheCommandWordModelsRunAndReportAtTheirRegistersWithoutConnecting()
        {
            var link = new SimulatedDrive("D");
            var provider = Provider(11, 3, 1, link);
            link[5889] = 3;

            await provider.WriteAddress(HomeOperation.Home_Run);
            await provider.WriteAddress(HomeOperation.Home_Stop);

            Assert.IsType<DefaultHomeProvider>(provider);
            // For model 11_3_1, run writes 1 and stop writes 4 to register 5888. The state is read
            // from 5889, set to 3 beforehand.
            Assert.Equal(new (uint, int)[] { (5888, 1), (5888, 4) }, link.TakeWrites());
            Assert.Equal(3, await provider.ReadAddress(HomeOperation.Home_State));
        }

        [Fact]
        public async Task ThePulseModelsConnectFirstWhileTheirStatusBitIsOff()
        {
            var link = new SimulatedDrive("D");
            var provider = Provider(10, 5, 0, link);

            await provider.WriteAddress(HomeOperation.Home_Run);
            link[0x1061] = 1;
            await provider.WriteAddress(HomeOperation.Home_Exit);

            Assert.IsType<PulseHomeProvider>(provider);
            // For model 10_5_0, with the status at 0x1061 off, run writes 1 and then 12 to 0x1060.
            // Once the status is set, exit writes only 6.
            Assert.Equal(new (uint, int)[] { (0x1060, 1), (0x1060, 12), (0x1060, 6) }, link.TakeWrites());
            Assert.Equal(1, await provider.ReadAddress(HomeOperation.Home_OpStatus));
        }

        [Fact]
        public void OtherModelsHaveNoProvider()
        {
            // Model 10_4_1 gets no homing provider.
            Assert.Null(Provider(10, 4, 1, new SimulatedDrive("D")));
        }
    }
}
