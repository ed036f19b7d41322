using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.DataSource.DataProcess;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.OfflineServos;
using Newtonsoft.Json;
using PriraDex.Tests.DataSqlite;
using Prism.Ioc;
using Xunit;

namespace PriraDex.Tests.Models
{
    /// <summary>
    /// An offline servo made and connected as the connect dialog does it, on the shipped
    /// database's tables of its servo number (10_4_1, ED3L APA).
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class OfflineServoTests
    {
        private static async Task<IServo> ConnectAsync(string name)
        {
            var container = ModelsContainer.Instance;
            var provider = container.Resolve<ServoProvider>();
            var servo = (await provider.SearchOfflineAsync("Offline")).Single();
            servo.Address = container.Resolve<ModbusAddressManager>().GetAddress("0");
            servo.Name = name;
            var series = container.Resolve<IOfflineServoManager>().Configs.Single(c => c.ServoSeries == ServoSeries.ED3L);
            ((OfflineServo)servo).ServoNumber = series.SubSerieses.Single(s => s.SubSeries == "APA").ServoNumber;
            await provider.ConnectAsync(servo);
            return servo;
        }

        [Fact]
        public async Task ConnectsOnTheServoNumberChosenInTheDialogAndReadsItsParameters()
        {
            TestDatabase.EnsureMade();
            var container = ModelsContainer.Instance;
            var connected = new List<IServo>();
            container.Resolve<Prism.Events.IEventAggregator>().GetEvent<ConnectEvent>().Subscribe(a => connected.Add(a.ConnectedServo));

            var servo = await ConnectAsync("ED3L-15APA");

            // The number set before connecting is kept (the name alone would give 0_0_0).
            Assert.Equal("10_4_1", servo.ServoNumber.ToString());
            Assert.Equal(ServoStatus.Offline, servo.Status);
            Assert.Contains(servo, connected);
            Assert.Contains(servo, container.Resolve<List<IServo>>());
            var pn535 = servo.Parameters.Single(p => p.PrimaryNo == 535);
            Assert.Equal(1566, pn535.Address);
            // ED3LProcess, registered for the parameters, set the defaults of a "-15" drive.
            Assert.Equal(40, pn535.DefaultValue);
            Assert.Equal(80, await servo.Upload(servo.Parameters.Single(p => p.PrimaryNo == 536)));
            Assert.Equal(46u, servo.Address.Device_UserPwdAddress);
        }

        [Fact]
        public async Task AnswersTheParametersTheJogAndTuningPagesReadWithValuesInRange()
        {
            TestDatabase.EnsureMade();
            var servo = await ConnectAsync("ED3L-04APA");

            // JOG, programming JOG, offline auto and manual tuning, manual tuning, signal allocation.
            var read = new[] { 305, 306, 307, 164, 165, 166, 167, 168, 169, 170, 171, 102, 103, 104, 105, 106, 112, 113, 114, 127, 173, 181, 184, 187, 940, 5, 509, 511, 512, 528 };
            foreach (var number in read)
            {
                var parameter = servo.Parameters.First(p => p.PrimaryNo == number);
                Assert.Null(parameter.SubNo);
                // Offline, the upload gives the default, which the page then sets as Value.
                parameter.Value = await servo.Upload(parameter);
                Assert.Equal(496 + 2 * number, parameter.Address);
            }

            // Pn005's default holds its digit Pn005.1's default.
            var pn005 = servo.Parameters.First(p => p.PrimaryNo == 5);
            var pn005S1 = servo.Parameters.Single(p => p.PrimaryNo == 5 && p.SubNo == 1);
            Assert.Equal(pn005S1.DefaultValue, Methods.GetNumberBit((uint)pn005.DefaultValue, 1, 16));
        }

        [Fact]
        public async Task TheParameterEditorsFileHoldsTheRowsTheServoReads()
        {
            TestDatabase.EnsureMade();
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                // As the build makes them, from the shipped script alone.
                var database = Path.Combine(folder, "PriraDex.sqlite");
                MakeDatabase.Program.Make(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PriraDex.sql"), database);
                MakeDatabase.Program.WriteParameterFiles(database, folder);
                var servo = await ConnectAsync("ED3L-04APA");

                // Read and adapted as DataBinHelper.GetItemsAsync does.
                var items = JsonConvert.DeserializeObject<List<IXDELIA.PriraDex.DataSource.Model.Parameter>>(File.ReadAllText(Path.Combine(folder, "10_4_1_Pn.json")));
                new ParameterDataProcess().ProcessData(items, servo);

                Assert.Equal(
                    servo.Parameters.Select(p => (p.PrimaryNo, p.SubNo, p.Name, p.Description, p.DataType, p.Authority, p.Address, p.DefaultValue, p.MinValue, p.MaxValue)),
                    items.Select(p => (p.PrimaryNo, p.SubNo, p.Name, p.Description, p.DataType, p.Authority, p.Address, p.DefaultValue, p.MinValue, p.MaxValue)));
                Assert.All(items, p => Assert.False(string.IsNullOrEmpty(p.Description)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task ASerialSearchUpToAddress255EndsAfterTheLastAddress()
        {
            var provider = ModelsContainer.Instance.Resolve<ServoProvider>();
            using (var cancel = new CancellationTokenSource())
            {
                // No such port: every probe fails at once, so the search finds nothing and never
                // waits, which is why it runs on a worker thread here.
                var search = Task.Run(() => provider.SearchSerialAsync("Serial", 9600, "COM250", 250, 255, _ => { }, cancel.Token));
                var ended = await Task.WhenAny(search, Task.Delay(TimeSpan.FromSeconds(20))) == search;
                cancel.Cancel();

                Assert.True(ended);
                Assert.Empty(await search);
            }
        }
    }
}
