using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Homing.Models;
using IXDELIA.PriraDex.Business.Homing.ViewModels;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xunit;

namespace PriraDex.Tests.V3Screens
{
    [Collection(InstancesCollection.Name)]
    public class HomingStepTests
    {
        [Fact]
        public async Task ConfirmingTheSpeedsPageWritesPn685To691OfItsAxis()
        {
            var adapter = ScreensServo.Connect();
            adapter[1, 685] = 500;
            adapter[1, 686] = 30;
            var page = new HomingControlStep2ViewModel();
            page.Model.Motor = new Motor { AxisNumber = 1 };
            await page.Model.InitializeParametersAsync();
            await page.Model.ReadParametersAsync();
            Assert.Equal(500, page.Model.Pn685.Value);
            Assert.Equal(30, page.Model.Pn686.Value);

            page.Model.Pn685.Value = 600;
            page.Model.Pn690.Value = 2;
            page.Model.Pn691.Value = 7;
            await page.PreviewConfirmAsync();

            Assert.Equal(new[]
            {
                Tuple.Create(1u, 685u, 600), Tuple.Create(1u, 686u, 30), Tuple.Create(1u, 690u, 2), Tuple.Create(1u, 691u, 7)
            }, adapter.Writes);
        }

        [Fact]
        public async Task AServoWithoutParametersOrAValueNotReadWritesNothing()
        {
            var adapter = ScreensServo.Connect();
            var model = new HomingControlStep2Model();
            await model.InitializeParametersAsync();
            model.Pn685.Value = 600;
            await model.WriteParametersAsync();
            Assert.Empty(adapter.Writes);

            Instances.CurrentDevice.ServoNumber = new ServoNumber(72);
            await Assert.ThrowsAsync<DataException>(() => new HomingControlStep2Model().InitializeParametersAsync());
        }
    }
}
