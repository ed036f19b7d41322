using System.Threading;
using IXDELIA.PriraDex.Business.Device.Properties;
using IXDELIA.PriraDex.Business.Device.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Logic.Adapter.Adapters;
using Xunit;

namespace PriraDex.Tests.V3Screens
{
    [Collection(InstancesCollection.Name)]
    public class DeviceSearchTests
    {
        /// <summary>
        /// The search asks every serial port of this computer through the program's adapter
        /// (SerialAdapter over the Modbus stand-in); no drive answers on any of them.
        /// </summary>
        [Fact]
        public void ASearchOverTheSerialPortsFindsNoDriveAndSaysSo()
        {
            Instances.Adapter = new SerialAdapter();
            var viewModel = new CommunicationSettingViewModel();

            viewModel.SearchCommand.Execute(null);

            Assert.True(SpinWait.SpinUntil(() => !viewModel.Model.IsSearching, 120000));
            Assert.Empty(viewModel.Model.Devices);
            Assert.Null(viewModel.Model.SelectedDevice);
            Assert.Equal(Resources.CannotFindDrivers, viewModel.Model.SearchTip);
            Assert.False(Instances.Adapter.IsOpen);
        }
    }
}
