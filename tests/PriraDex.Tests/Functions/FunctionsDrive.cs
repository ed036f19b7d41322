using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// A USB drive of the given model at the other end of a simulated link, made by the servo
    /// factory, connected by ServoProvider and selected as the current servo; and the container
    /// the pages get. A parameter of a USB drive is two registers from 496 + 2 * its number, low
    /// word first.
    /// </summary>
    internal static class FunctionsDrive
    {
        public static uint Register(int pn) => (uint)(496 + 2 * pn);

        public static async Task<(UnityContainerExtension, SimulatedDrive, IServo)> ConnectAsync(string name, int series, int subSeries, int detail)
        {
            var drive = new SimulatedDrive(name);
            drive[1] = series;
            drive[2] = subSeries;
            drive[3] = detail;
            var container = PageContainer.Make();
            container.Instance.RegisterInstance<ICommunicateService>("USB", drive);
            var servo = container.Resolve<IServoFactory>().Create("USB", new CommunicateConfig());
            Assert.True(await servo.ExistAsync());
            await ModelsContainer.Instance.Resolve<ServoProvider>().ConnectAsync(servo);
            var servos = ModelsContainer.Instance.Resolve<List<IServo>>();
            ModelsContainer.Instance.Resolve<IEventAggregator>().GetEvent<SelectedServoChangedEvent>().Publish(servos.IndexOf(servo));
            return (container, drive, servo);
        }

        public static void Release(IServo servo)
        {
            ModelsContainer.Instance.Resolve<List<IServo>>().Remove(servo);
        }
    }
}
