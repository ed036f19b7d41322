using System;
using System.IO;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.InputReference.Models;
using IXDELIA.PriraDex.Business.InputReference.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xunit;

namespace PriraDex.Tests.V3Screens
{
    [Collection(InstancesCollection.Name)]
    public class InputReferenceStepTests
    {
        [Fact]
        public async Task ConfirmingTheSpeedPageWritesPn300AndPn501OfItsAxis()
        {
            var adapter = ScreensServo.Connect();
            var page = new SpeedControlStep1ViewModel();
            page.Model.Motor = new Motor { AxisNumber = 2 };
            await page.Model.InitializeParametersAsync();
            await page.Model.ReadParametersAsync();

            page.Model.Pn300.Value = 600;
            page.Model.Pn501.Value = 10;
            await page.PreviewConfirmAsync();

            Assert.Equal(new[] { Tuple.Create(2u, 300u, 600), Tuple.Create(2u, 501u, 10) }, adapter.Writes);
        }

        /// <summary>
        /// Pn004.2 is digit 2 of the hexadecimal word Pn004: writing it changes that digit only.
        /// </summary>
        [Fact]
        public async Task ADigitParameterIsWrittenIntoItsWordKeepingTheOtherDigits()
        {
            var adapter = ScreensServo.Connect();
            adapter[0, 4] = 0x1234;
            var model = new PositionControlStep1Model();
            await model.InitializeParametersAsync();
            await model.ReadParametersAsync();
            Assert.Equal(2, model.Pn004S2.Value);

            model.Pn004S2.Value = 0xA;
            await model.WriteParametersAsync();

            Assert.Equal(new[] { Tuple.Create(0u, 4u, 0x1A34) }, adapter.Writes);
        }

        [Fact]
        public async Task APageWithAValueNotReadRefusesToWrite()
        {
            var adapter = ScreensServo.Connect();
            var model = new SpeedControlStep1Model();
            await model.InitializeParametersAsync();
            model.Pn300.Value = 600;

            await Assert.ThrowsAsync<IOException>(() => model.WriteParametersAsync());
            Assert.Empty(adapter.Writes);
        }
    }
}
