/*
 * Sets up a SQLite file with a Parameter_10_2 table mapped to Parameter_E, then checks that
 * SqlUpgadeHelper rewrites the 10_2 part of each row's keys to 10_4, all or nothing.
 * PnParameterProcesser's private rules are invoked one at a time through reflection, on an
 * instance whose table prefix is 10_2. Two NPOI sheets check how a sub row takes its main number,
 * type and default from its main row.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixdelia.Db.Orm;
using IXDELIA.PriraDex.Infrastructure.Upgrade;
using IXDELIA.PriraDex.Models.DbEntities;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace PriraDex.Tests.Infrastructure
{
    /// <summary>
    /// The upgrade tools: keys of a base model's rows rewritten for a new model in SQLite, and the
    /// rules by which PnParameterProcesser reads parameter rows of an Excel sheet. The processer's
    /// own loop also writes the texts into WPF resource dictionaries (XamlHelper), which do not
    /// load under Mono, so its rules are called one by one here.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own database file, named by a Guid.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public void Dispose()
        {
            // Pooled connections can keep the file open, so they are cleared before the delete.
            SQLiteConnection.ClearAllPools();
            File.Delete(_file);
        }

        private SqliteSql OpenParameters(params string[] names)
        {
            var sql = new SqliteSql(new SQLiteConnection("Data Source=" + _file));
            // Maps Parameter_E to the 10_2 table, so Insert and FindAll use it.
            TableMapper.AddOrUpdate(typeof(Parameter_E), "Parameter_10_2");
            sql.ExecuteSql("create table Parameter_10_2 (Id integer primary key, PrimaryNo integer, SubNo integer, Name text, Description text, " +
                           "DataType text, Authority text, Address integer, DefaultValue integer, MinValue integer, MaxValue integer, Unit text, " +
                           "Property integer, Name_zh_CN text, Description_zh_CN text)");
            for (var i = 0; i < names.Length; i++)
            {
                // Each key is the given text plus "Name" or "Description", and Ids start at 1.
                sql.Insert(new Parameter_E { Id = i + 1, PrimaryNo = i, Name = names[i] + "Name", Description = names[i] + "Description" });
            }

            return sql;
        }

        private static object Rule(string name, params object[] args)
        {
            // The rules are private instance methods, found by name with non-public binding flags.
            var method = typeof(PnParameterProcesser).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                return method.Invoke(new PnParameterProcesser { TablePrefix = "10_2" }, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets the tests assert on the rule's own exception
                // type instead of TargetInvocationException.
                throw e.InnerException;
            }
        }

        [Fact]
        public void TheKeysOfEveryRowMoveFromTheBaseModelToTheNewOne()
        {
            using (var sql = OpenParameters("10_2PnA05__", "10_2Pn003_1_"))
            {
                // Update takes one selector per key column to rewrite; here Name and Description
                // both change.
                new SqlUpgadeHelper { SqlClient = sql, OldPart = "10_2", ReplacePart = "10_4" }
                    .Update<Parameter_E, string, string>(s => s.Name, s => s.Description);

                var rows = sql.FindAll<Parameter_E>();
                Assert.Equal(new[] { "10_4PnA05__Name", "10_4Pn003_1_Name" }, rows.Select(r => r.Name));
                Assert.Equal(new[] { "10_4PnA05__Description", "10_4Pn003_1_Description" }, rows.Select(r => r.Description));
            }
        }

        [Fact]
        public void ARowWithoutTheBaseKeyStopsTheRewriteBeforeAnyRowIsSaved()
        {
            using (var sql = OpenParameters("10_2Pn001__", "Pn002__", "10_2Pn003__"))
            {
                var helper = new SqlUpgadeHelper { SqlClient = sql, OldPart = "10_2", ReplacePart = "10_4" };

                // Pn002__ has no 10_2 part, so both overloads throw, and the reads below show that
                // the rows before and after it are unchanged.
                Assert.ThrowsAny<Exception>(() => helper.Update<Parameter_E, string>(s => s.Name));
                Assert.ThrowsAny<Exception>(() => helper.Update<Parameter_E, string, string>(s => s.Name, s => s.Description));

                Assert.Equal(new[] { "10_2Pn001__Name", "Pn002__Name", "10_2Pn003__Name" }, sql.FindAll<Parameter_E>().Select(r => r.Name));
                Assert.Equal(new[] { "10_2Pn001__Description", "Pn002__Description", "10_2Pn003__Description" }, sql.FindAll<Parameter_E>().Select(r => r.Description));
            }
        }

        [Fact]
        public void SheetTextsBecomeNumbersRangesDataTypesAndKeys()
        {
            // PnA05 gives 1005: the letter A counts as 10 hundreds above the digits 05.
            Assert.Equal(1005, Rule("CalPnNo", "PnA05"));
            Assert.Equal(3, Rule("CalSubNo", "PnA05.3"));
            // The sub number is the digit after the point, and an empty text gives null.
            Assert.Null(Rule("CalSubNo", ""));

            // Ranges split on ~ with spaces allowed. Hex bounds read in either case (ffff =
            // 65535), and the single binary value 0101 = 5 serves as both bounds.
            Assert.Equal(Tuple.Create(-100, 100), Rule("CalMaxAndMin", "INT_TYPE", "-100 ~ 100"));
            Assert.Equal(Tuple.Create(0, 65535), Rule("CalMaxAndMin", "HEX_TYPE", "0000~ffff"));
            Assert.Equal(Tuple.Create(5, 5), Rule("CalMaxAndMin", "BIT_TYPE", "0101"));
            // Spaces and the trailing * are skipped, so 00 1F reads as 0x1F.
            Assert.Equal(0x1F, Rule("CalMainDefault", "HEX_TYPE", "00 1F*"));
            // The sub default is the digit at the given place, counted from the right and starting
            // at 0: place 1 of 1234 is 3.
            Assert.Equal(3, Rule("CalSubDefault", 1, "INT_TYPE", "1234"));
            // An unknown type throws a plain Exception; Assert.Throws needs that exact type, which
            // the unwrap in Rule preserves.
            Assert.Throws<Exception>(() => Rule("CalMainDefault", "FLOAT_TYPE", "1"));

            var signed = new Parameter_E { SubNo = 1, MinValue = -1 };
            var unsigned = new Parameter_E { SubNo = null, MinValue = 0 };
            // Type names match in any case. Whether INT_TYPE becomes Int or UnsignedInt follows
            // the Parameter_E passed: one here has a sub number and a negative minimum, the other
            // neither.
            Assert.Equal("Int", Rule("GetDataType", new ExcelParameterEntity { DataType = "int_type" }, signed));
            Assert.Equal("UnsignedInt", Rule("GetDataType", new ExcelParameterEntity { DataType = "INT_TYPE" }, unsigned));
            Assert.Equal("Hex", Rule("GetDataType", new ExcelParameterEntity { DataType = "HEX_TYPE" }, signed));
            Assert.Equal("Binary", Rule("GetDataType", new ExcelParameterEntity { DataType = "BIT_TYPE" }, signed));

            // Keys join the prefix, the main number, the sub number and the field with
            // underscores; with no sub number that slot stays empty, giving two underscores.
            Assert.Equal(Tuple.Create("10_2PnA05_1_Name", "10_2PnA05_1_Description"),
                Rule("ParseNameAndDescKey", new ExcelParameterEntity { PrimaryNo = "PnA05" }, signed));
            Assert.Equal(Tuple.Create("10_2PnA05__Name", "10_2PnA05__Description"),
                Rule("ParseNameAndDescKey", new ExcelParameterEntity { PrimaryNo = "PnA05" }, unsigned));
        }

        [Fact]
        public void ASubRowTakesItsCodeTypeAndDefaultDigitFromTheMainRowAbove()
        {
            var sheet = new XSSFWorkbook().CreateSheet("en");
            // Columns as laid out here: main number, sub number, an empty column, name, type,
            // range, default; the sub row leaves type and default blank.
            var cells = new[]
            {
                new[] { "Pn001", "", "", "Function", "HEX_TYPE", "0000~FFFF", "0A21" },
                new[] { "", "Pn001.2", "", "Digit 2", "", "", "" }
            };
            for (var r = 0; r < cells.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (var c = 0; c < cells[r].Length; c++)
                {
                    row.CreateCell(c).SetCellValue(cells[r][c]);
                }
            }

            var entity = new ExcelParameterEntity { RowNo = 1, SubNo = "Pn001.2", DefaultValue = "" };
            // FindMainPn fills PrimaryNo, DataType and DefaultValue of the sub row at RowNo 1 from
            // the main row above it.
            Rule("FindMainPn", entity, sheet);

            Assert.Equal("Pn001", entity.PrimaryNo);
            Assert.Equal("HEX_TYPE", entity.DataType);
            // The default now resolves to place 2 of 0A21, counted from the right (1, 2, A, 0),
            // which reads as 0xA.
            Assert.Equal(0xA, Rule("CalMainDefault", entity.DataType, entity.DefaultValue));
        }

        [Fact]
        public void ASubRowWithNoFirstCellStillFindsItsMainRow()
        {
            var sheet = new XSSFWorkbook().CreateSheet("en");
            var main = sheet.CreateRow(0);
            var cells = new[] { "Pn002", "", "", "Function", "HEX_TYPE", "0000~FFFF", "0B30" };
            for (var c = 0; c < cells.Length; c++)
            {
                main.CreateCell(c).SetCellValue(cells[c]);
            }
            // A sub row as a sheet stores it when its first column was never written.
            sheet.CreateRow(1).CreateCell(1).SetCellValue("Pn002.1");

            var entity = new ExcelParameterEntity { RowNo = 1, SubNo = "Pn002.1", DefaultValue = "" };
            Rule("FindMainPn", entity, sheet);

            Assert.Equal("Pn002", entity.PrimaryNo);
            // Place 1 of 0B30, counted from the right (0, 3, B, 0), is 3.
            Assert.Equal(3, Rule("CalMainDefault", entity.DataType, entity.DefaultValue));
        }
    }
}
