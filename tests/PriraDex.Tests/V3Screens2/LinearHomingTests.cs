using System;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.LinearHoming.Models;
using IXDELIA.PriraDex.Global.Shared.Models;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    [Collection(InstancesCollection.Name)]
    public class LinearHomingTests
    {
        [Fact]
        public async Task TheChosenHomingMethodIsWrittenToPn680OfTheMotorsAxis()
        {
            var adapter = ScreensServo.Connect();
            adapter[1, 680] = 17;
            var model = new MainPanelModel { Motor = new Motor { AxisNumber = 1 } };
            Assert.Equal(Enumerable.Range(0, 36), model.HomingMethodEnumItems.Select(i => i.Value));
            await model.InitializeParametersAsync();

            await model.ReadHomingMethodAsync();
            Assert.Equal(17, model.SelectedHomingMethodEnumItem.Value);

            model.SelectedHomingMethodEnumItem = model.HomingMethodEnumItems.Single(i => i.Value == 35);
            await model.WriteHomingModeAsync();
            Assert.Equal(new[] { Tuple.Create(1u, 680u, 35) }, adapter.Writes);
        }

        [Fact]
        public async Task AnUnknownMethodOnTheDriveLeavesNoSelection()
        {
            var adapter = ScreensServo.Connect();
            adapter[0, 680] = 36;
            var model = new MainPanelModel();
            await model.InitializeParametersAsync();

            await Assert.ThrowsAsync<NotSupportedException>(() => model.ReadHomingMethodAsync());
            Assert.Null(model.SelectedHomingMethodEnumItem);
            await model.WriteHomingModeAsync();
            Assert.Empty(adapter.Writes);
        }
    }
}
