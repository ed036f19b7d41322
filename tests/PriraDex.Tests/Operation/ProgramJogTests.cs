/*
 * These tests drive the program JOG page view model against a SimulatedDrive standing in for a USB
 * link. MakeTables writes the 2_1_1 tables, with one Parameters row per Profile entry.
 * OpenPageAsync seeds the drive's registers, registers the drive as the "USB" service in a page
 * container, and has the servo factory create the servo. It then connects the servo through
 * ServoProvider, publishes it as the selected servo, and waits for the page to finish reading.
 * Each test checks values and the ordered writes from TakeWrites, and then removes the servo from
 * the shared list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Operation.ViewModels;
using OxyPlot.Series;
using PriraDex.Tests.DataSqlite;
using PriraDex.Tests.Models;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace PriraDex.Tests.Operation
{
    /// <summary>
    /// The program JOG page on a USB drive made here (model 2_1_1, its parameter table made in the
    /// program's database), made by the servo factory and connected by ServoProvider. A parameter
    /// of a USB drive is two registers from 496 + 2 * its number, low word first.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class ProgramJogTests
    {
        // Number, value on the drive, minimum, maximum of each profile parameter, in the order the
        // page writes them; Pn168 holds -500 as a 16-bit word.
        private static readonly (int No, int Raw, int Min, int Max)[] Profile =
        {
            (164, 1000, -6000, 6000), (165, 100, 0, 10000), (166, 200, 0, 10000), (167, 300, 0, 10000),
            (168, 65036, -6000, 6000), (169, 110, 0, 10000), (170, 120, 0, 10000), (171, 130, 0, 10000),
            (223, 1, 0, 100), (224, 2, 0, 100), (146, 10, 0, 1000), (147, 20, 0, 1000), (148, 30, 0, 1000),
        };

        private static void MakeTables()
        {
            // EnsureMade returns the database path the connection string needs.
            using (var connection = new SQLiteConnection($"Data Source={TestDatabase.EnsureMade()}"))
            {
                // The password is set before Open, so the protected database can be opened.
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                // The other tables are created only if missing, but Parameters_2_1_1 is emptied
                // each time, so repeated calls do not duplicate its rows.
                new SQLiteCommand(@"
CREATE TABLE IF NOT EXISTS Parameters_2_1_1 (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Name TEXT, Description TEXT,
    DataType TEXT, Authority TEXT, Address INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER);
DELETE FROM Parameters_2_1_1;
CREATE TABLE IF NOT EXISTS Alarm_2_1_1 (Id INTEGER, Name TEXT, Description TEXT, Correction_Measures TEXT, Remark TEXT);
CREATE TABLE IF NOT EXISTS IoConfig_2_1_1 (Id INTEGER, Name TEXT, Type TEXT);
CREATE TABLE IF NOT EXISTS Monitor_2_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, DataType TEXT,
    Unit TEXT, Type INTEGER, CalculateMethod INTEGER, AndBy INTEGER, IsInterfaceDisplay INTEGER);
CREATE TABLE IF NOT EXISTS Oscilloscope_2_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER,
    CalculateMethod INTEGER, DataType TEXT, Authority TEXT, Unit TEXT, Property INTEGER, AndBy INTEGER);
CREATE TABLE IF NOT EXISTS PinConfig_2_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Type TEXT, StatePrimaryNo INTEGER, StateSubNo INTEGER);",
                    connection).ExecuteNonQuery();
                foreach (var p in Profile)
                {
                    // Id and PrimaryNo both take the parameter number; every row is Int16 with a
                    // default of 0 and a property of 1.
                    var insert = new SQLiteCommand("INSERT INTO Parameters_2_1_1 VALUES (@no, @no, NULL, @name, NULL, 'Int16', 'Common', @address, 0, @min, @max, NULL, 1)", connection);
                    insert.Parameters.AddWithValue("@no", p.No);
                    insert.Parameters.AddWithValue("@name", $"Pn{p.No}");
                    insert.Parameters.AddWithValue("@address", Register(p.No));
                    insert.Parameters.AddWithValue("@min", p.Min);
                    insert.Parameters.AddWithValue("@max", p.Max);
                    insert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// For example, Pn164 is at 496 + 328 = 824, and Pn168 occupies 832 (low word) and 833
        /// (high word).
        /// </summary>
        private static uint Register(int pn) => (uint)(496 + 2 * pn);

        /// <summary>
        /// Connects the drive as the current servo and opens the page on it; the drive is ready
        /// for servo on, is on, and answers a calculation with the timings t1, t2, n of both
        /// curves (PJOG0: 100, 200, 3000; PJOG1: 50, 0, 1500).
        /// </summary>
        private static async Task<(SinglePJOGViewModel, SimulatedDrive, IServo)> OpenPageAsync(int pn164Raw = 1000)
        {
            MakeTables();
            var drive = new SimulatedDrive("ED3S-PJOG");
            drive[1] = 2;
            drive[2] = 1;
            drive[3] = 1;
            foreach (var p in Profile) drive[Register(p.No)] = p.Raw;
            // This overrides the Profile value, so a test can pass Pn164 as a raw negative word.
            drive[Register(164)] = pn164Raw;
            drive[0x0F01] = 0x1800;
            drive[5890] = 1;
            drive[4193] = 0x40;
            var timings = new[] { 100, 200, 3000, 50, 0, 1500 };
            // Registers 4194 to 4199 hold t1, t2 and n for PJOG0 and then for PJOG1.
            for (var i = 0; i < timings.Length; i++) drive[4194u + (uint)i] = timings[i];

            var container = PageContainer.Make();
            // The drive is registered under the name the factory is then asked for.
            container.Instance.RegisterInstance<ICommunicateService>("USB", drive);
            var servo = container.Resolve<IServoFactory>().Create("USB", new CommunicateConfig());
            Assert.True(await servo.ExistAsync());
            var servos = ModelsContainer.Instance.Resolve<List<IServo>>();
            await ModelsContainer.Instance.Resolve<ServoProvider>().ConnectAsync(servo);
            // The published index is the servo's position in the shared list, so ConnectAsync must
            // have put it there.
            ModelsContainer.Instance.Resolve<IEventAggregator>().GetEvent<SelectedServoChangedEvent>().Publish(servos.IndexOf(servo));

            var page = new SinglePJOGViewModel(container);
            page.OnNavigatedTo(null);
            // PJOG1Top is the last of the six timings, so once it reads 1500, the page has read
            // the whole curve data.
            await PageContainer.Until(() => page.PJOG1Top == 1500);
            return (page, drive, servo);
        }

        [Fact]
        public async Task OpeningReadsTheProfileAndApplyWritesItBeforeTheMotionCommand()
        {
            var (page, drive, servo) = await OpenPageAsync();
            try
            {
                Assert.Same(servo, page.Servo);
                // Connect, servo on (the drive was ready), then the timing calculation.
                Assert.Equal(new (uint, int)[] { (4192, 1), (4192, 2), (4192, 7) }, drive.TakeWrites());
                Assert.True(page.ServoOnOff);
                Assert.Equal(1000, page.Pn164.Value);
                // 65036 read as a signed 16-bit word is 65036 - 65536 = -500.
                Assert.Equal(-500, page.Pn168.Value);
                Assert.Equal(new[] { 100, 200, 3000, 50, 0, 1500 },
                    new[] { page.PJOG0Acc, page.PJOG0Const, page.PJOG0Top, page.PJOG1Acc, page.PJOG1Const, page.PJOG1Top });
                // Each curve is a trapezoid to its top speed, below zero when its speed
                // parameter is negative.
                Assert.Equal(3000, ((LineSeries)page.ForwardPlotModel.Series[1]).Points[0].Y);
                // PJOG1's top of 1500 is drawn negative because Pn168 holds -500.
                Assert.Equal(-1500, ((LineSeries)page.BackwardPlotModel.Series[1]).Points[0].Y);

                page.Pn165.Value = 250;
                page.IsRecoprpcate = true;
                page.ApplyCommand.Execute(null);
                await PageContainer.Until(() => drive[4192] == 7);

                // Each profile parameter is written as two registers in Profile order, low word
                // first. Pn165 takes the edited 250. Pn168's high word is 0xFFFF, so 0xFFFF:65036
                // forms -500 as 32 bits, while the other high words are 0. The command register
                // then receives 10 followed by 7.
                var expected = Profile.SelectMany(p => new[] { (Register(p.No), p.No == 165 ? 250 : p.Raw), (Register(p.No) + 1, p.No == 168 ? 0xFFFF : 0) })
                    .Concat(new (uint, int)[] { (4192, 10), (4192, 7) });
                // The comparison is ordered, so writing a high word before its low word, or the
                // command before the profile, fails.
                Assert.Equal(expected, drive.TakeWrites());
            }
            finally
            {
                // The servo list is shared by the collection, so the servo is removed even when an
                // assertion fails.
                ModelsContainer.Instance.Resolve<List<IServo>>().Remove(servo);
            }
        }

        [Fact]
        public async Task ANegativeForwardSpeedIsReadAsSignedAndDrawnBelowZero()
        {
            // -1000 as a 16-bit word.
            var (page, drive, servo) = await OpenPageAsync(64536);
            try
            {
                // 64536 - 65536 = -1000.
                Assert.Equal(-1000, page.Pn164.Value);
                // PJOG0's top of 3000 is drawn below zero because Pn164 is negative.
                Assert.Equal(-3000, ((LineSeries)page.ForwardPlotModel.Series[1]).Points[0].Y);
            }
            finally
            {
                ModelsContainer.Instance.Resolve<List<IServo>>().Remove(servo);
            }
        }

        [Fact]
        public async Task AValueOutsideTheParametersLimitsIsRefusedAndNotWritten()
        {
            var (page, drive, servo) = await OpenPageAsync();
            try
            {
                // This discards the opening writes, so only the apply sequence is examined.
                drive.TakeWrites();
                // 10001 is one above Pn165's maximum, and -6001 is one below Pn164's minimum.
                Assert.Throws<ArgumentOutOfRangeException>(() => page.Pn165.Value = 10001);
                Assert.Throws<ArgumentOutOfRangeException>(() => page.Pn164.Value = -6001);
                page.ApplyCommand.Execute(null);
                await PageContainer.Until(() => drive[4192] == 7);

                var writes = drive.TakeWrites();
                // The refused values never reached the parameters, so Apply writes the values read
                // at opening.
                Assert.Contains((Register(165), 100), writes);
                Assert.Contains((Register(164), 1000), writes);
                // Without reciprocation the page cancels it.
                Assert.Contains((4192u, 11), writes);
            }
            finally
            {
                ModelsContainer.Instance.Resolve<List<IServo>>().Remove(servo);
            }
        }
    }
}
