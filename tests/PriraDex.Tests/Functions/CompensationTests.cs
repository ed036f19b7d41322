/*
 * Tests two compensation pages against a simulated USB drive. The position compensation page runs
 * on model 3_1_1, whose parameter rows MakeTables writes into the program's database before
 * connecting. The error correction page runs on model 10_4_1, using the shipped rows. Parameters
 * are 32-bit values spread over two drive registers, read and written with Pn and SetPn. Each test
 * sets registers, opens the page, waits with PageContainer.Until, then checks what the page shows
 * or writes back.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Functions.Models;
using IXDELIA.PriraDex.Functions.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;
using PriraDex.Tests.DataSqlite;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Xunit;
using static PriraDex.Tests.Functions.FunctionsDrive;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// The position compensation page on a USB drive of model 3_1_1, its parameter table made in
    /// the program's database: Pn009 (with its digit 1, the compensation switch), Pn215 (the unit),
    /// Pn1280-1282 (points, start, interval) and the compensation points from Pn1100. The error
    /// correction page on a drive of the shipped model 10_4_1, its ten position and error pairs
    /// Pn966-985 from the shipped rows.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class CompensationTests
    {
        /// <summary>
        /// These parameters of model 3_1_1 get 32-bit rows from MakeTables, besides Pn9 and its
        /// digit row. Their addresses come from Register.
        /// </summary>
        private static readonly int[] Numbers =
            new[] { 215, 1280, 1281, 1282, 1100, 1101, 1102 };

        private static void MakeTables()
        {
            using (var connection = new SQLiteConnection($"Data Source={TestDatabase.EnsureMade()}"))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                // CREATE IF NOT EXISTS followed by DELETE lets the table be made again on every
                // run without duplicating rows. The tables other than Parameters_3_1_1 are left
                // empty. Pn9 and Pn9.1 share address 514, which is Register(9) = 496 + 18.
                new SQLiteCommand(@"
CREATE TABLE IF NOT EXISTS Parameters_3_1_1 (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Name TEXT, Description TEXT,
    DataType TEXT, Authority TEXT, Address INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER);
DELETE FROM Parameters_3_1_1;
INSERT INTO Parameters_3_1_1 VALUES (9, 9, NULL, 'Pn9', NULL, 'Hex', 'Common', 514, 0, 0, 65535, NULL, 1);
INSERT INTO Parameters_3_1_1 VALUES (10, 9, 1, 'Pn9.1', NULL, 'Hex', 'Common', 514, 0, 0, 15, NULL, 1);
CREATE TABLE IF NOT EXISTS Alarm_3_1_1 (Id INTEGER, Name TEXT, Description TEXT, Correction_Measures TEXT, Remark TEXT);
CREATE TABLE IF NOT EXISTS IoConfig_3_1_1 (Id INTEGER, Name TEXT, Type TEXT);
CREATE TABLE IF NOT EXISTS Monitor_3_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, DataType TEXT,
    Unit TEXT, Type INTEGER, CalculateMethod INTEGER, AndBy INTEGER, IsInterfaceDisplay INTEGER);
CREATE TABLE IF NOT EXISTS Oscilloscope_3_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER,
    CalculateMethod INTEGER, DataType TEXT, Authority TEXT, Unit TEXT, Property INTEGER, AndBy INTEGER);
CREATE TABLE IF NOT EXISTS PinConfig_3_1_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Type TEXT, StatePrimaryNo INTEGER, StateSubNo INTEGER);",
                    connection).ExecuteNonQuery();
                foreach (var no in Numbers)
                {
                    // Each number gets a signed Int32 row ranging from -100000 to 100000 at
                    // Register(no). For example, Pn1280 sits at 496 + 2 * 1280 = 3056.
                    var insert = new SQLiteCommand("INSERT INTO Parameters_3_1_1 VALUES (@no, @no, NULL, @name, NULL, 'Int32', 'Common', @address, 0, -100000, 100000, NULL, 1)", connection);
                    insert.Parameters.AddWithValue("@no", no);
                    insert.Parameters.AddWithValue("@name", $"Pn{no}");
                    insert.Parameters.AddWithValue("@address", Register(no));
                    insert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The result is the high word shifted up plus the low word. For -4 the registers hold
        /// 0xFFFC and 0xFFFF; 0xFFFF &lt;&lt; 16 overflows to -65536, so the sum is -65536 + 65532
        /// = -4.
        /// </summary>
        private static int Pn(SimulatedDrive drive, int pn) => (drive[Register(pn) + 1] << 16) + drive[Register(pn)];

        private static void SetPn(SimulatedDrive drive, int pn, int value)
        {
            drive[Register(pn)] = value & 0xFFFF;
            // The unsigned shift gives the high register 65535 for -4 rather than -1, the same
            // word that Pn reassembles.
            drive[Register(pn) + 1] = (int)((uint)value >> 16);
        }

        [Fact]
        public async Task PositionCompensationScalesTheMeasuredRunsToItsTableAndDownloadsIt()
        {
            MakeTables();
            var (container, drive, servo) = await ConnectAsync("ED3L-COMP", 3, 1, 1);
            try
            {
                // 0x0012 has digit 1 set to 1, the compensation switch. The toggle at the end
                // clears it, leaving 0x0002.
                SetPn(drive, 9, 0x0012);
                SetPn(drive, 215, 2);
                SetPn(drive, 1280, 2);
                SetPn(drive, 1281, 100);
                SetPn(drive, 1282, 5);
                // The page's HomeState is expected to come from this register, and the test waits
                // until it reads 1.
                drive[5889] = 1;
                var page = new PositionCompensationViewModel(container);
                page.OnNavigatedTo(null);
                await PageContainer.Until(() => page.HomeState == 1);

                Assert.True(page.ConnectEnableBool);
                Assert.Equal((2, 100.0, 1), (page.NumberPoints, page.StartPosition, page.HomeState));
                Assert.Equal(new[] { "0.01um", "0.1um", "0.5um", "1um" }, page.CompensationResolutions.Select(r => r.ToString()));

                // Run values in um at 0.01 um resolution, snapped to steps of Pn215 = 2.
                page.RunDates = new List<double> { 12.3456, -40 };
                page.Resolution = page.CompensationResolutions[0];
                // Each point's position is Pn1281 plus Pn1282 per step, giving 100 and then 105.
                Assert.Equal(new[] { (1, 100.0, 1.234), (2, 105.0, -4.0) },
                    page.DataSource.Select(r => (r.Index, r.Position, r.Corrections)));
                Assert.Equal(new[] { 1.234, -4.0 }, ((OxyPlot.Series.LineSeries)page.PlotModel.Series[0]).Points.Select(p => p.Y));

                page.DownLoadCommand.Execute(null);
                // The test waits for the last point, -4 in Pn1101. It then checks the three
                // settings and the first point, which holds 1.
                await PageContainer.Until(() => Pn(drive, 1101) == -4);
                Assert.Equal((2, 100, 5, 1), (Pn(drive, 1280), Pn(drive, 1281), Pn(drive, 1282), Pn(drive, 1100)));

                page.ToggleCommand.Execute(false);
                await PageContainer.Until(() => Pn(drive, 9) == 0x0002);
            }
            finally
            {
                // Removes the servo from the shared servo list, so later tests in the collection
                // do not find it.
                Release(servo);
            }
        }

        [Fact]
        public async Task ErrorCorrectionPutsTheTableIntoItsTenPointsAndWritesThem()
        {
            TestDatabase.EnsureMade();
            var (container, drive, servo) = await ConnectAsync("ED3L-15APA", 10, 4, 1);
            try
            {
                // Pn966 is the first point's position, and the page shows this 7 once it has read
                // the drive.
                SetPn(drive, 966, 7);
                var page = new ErrorCorrectionViewModel(container);
                page.OnNavigatedTo(null);
                await PageContainer.Until(() => page.PnDataSource.Count == 10);
                Assert.Equal(7, page.PnDataSource[0].DPosParameter.Value);
                // The ten pairs are the position parameters Pn966 to 975 and the error parameters
                // Pn976 to 985.
                Assert.Equal((975, 985), (page.PnDataSource[9].DPosParameter.PrimaryNo, page.PnDataSource[9].FEParameter.PrimaryNo));

                // A laser file's targets from 2.5 mm every 5 mm, in 0.1 um.
                for (var i = 0; i < 10; i++)
                {
                    page.DataSource.Add(new ErrCorrectTableData { Index = i + 1, Position = 25000.7 + 50000 * i, Corrections = 0.25 * i });
                }
                page.DownLoadCommand.Execute(null);
                // Positions are cut to whole numbers, corrections scaled by 10000.
                Assert.Equal((25000L, 0L), (page.PnDataSource[0].DPosParameter.Value.Value, page.PnDataSource[0].FEParameter.Value.Value));
                // For row 10, 25000.7 + 450000 is cut to 475000, and 0.25 * 9 = 2.25 times 10000
                // gives 22500.
                Assert.Equal((475000L, 22500L), (page.PnDataSource[9].DPosParameter.Value.Value, page.PnDataSource[9].FEParameter.Value.Value));

                page.ApplyCommand.Execute(null);
                // The test waits for Pn985, the last error parameter. It then checks every pair
                // against (25000 + 50000 i, 2500 i).
                await PageContainer.Until(() => Pn(drive, 985) == 22500);
                Assert.Equal(Enumerable.Range(0, 10).Select(i => (25000 + 50000 * i, 2500 * i)),
                    Enumerable.Range(0, 10).Select(i => (Pn(drive, 966 + i), Pn(drive, 976 + i))));
            }
            finally
            {
                Release(servo);
            }
        }

        [Fact]
        public async Task ErrorCorrectionPutsATableOfFewerRowsIntoItsFirstPointsOnly()
        {
            TestDatabase.EnsureMade();
            var (container, drive, servo) = await ConnectAsync("ED3L-15APA", 10, 4, 1);
            try
            {
                SetPn(drive, 969, 7);
                var page = new ErrorCorrectionViewModel(container);
                page.OnNavigatedTo(null);
                await PageContainer.Until(() => page.PnDataSource.Count == 10);

                for (var i = 0; i < 3; i++)
                {
                    page.DataSource.Add(new ErrCorrectTableData { Index = i + 1, Position = 25000 + 50000 * i, Corrections = 0.25 * i });
                }
                page.DownLoadCommand.Execute(null);

                // Three rows fill only the first three points. Pn969, the fourth position, keeps
                // the 7 read from the drive.
                Assert.Equal(new long?[] { 25000, 75000, 125000, 7 }, page.PnDataSource.Take(4).Select(p => p.DPosParameter.Value));
                // This is row 3's correction, 0.5, times 10000.
                Assert.Equal(5000L, page.PnDataSource[2].FEParameter.Value);
            }
            finally
            {
                Release(servo);
            }
        }
    }
}
