using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Parameters.DataModels;
using Xunit;

namespace PriraDex.Tests.Parameters
{
    /// <summary>
    /// The parameter files of the editor's Save and Import. The view model that picks the format by
    /// the file's extension is WPF (not loadable under Mono), so these go through what it calls:
    /// SavedParameters for the data, the XML calls it makes for *.esvpa, and the table that SaveBin
    /// writes for *.bin (SaveBin and SaveCheck themselves call the toolkit's WPF message box).
    /// </summary>
    public class ParameterFileTests
    {
        /// <summary>Pn012 (edited to 5), its sub-parameter Pn012.1, Pn013 (edited to 300), Pn014 (not edited).</summary>
        private static List<Parameter> EditedParameters()
        {
            var list = new List<Parameter>
            {
                new Parameter { PrimaryNo = 12, Address = 520, MaxValue = 100, EditString = "5" },
                new Parameter { PrimaryNo = 12, SubNo = 1, Address = 520, MaxValue = 100, EditString = "7" },
                new Parameter { PrimaryNo = 13, Address = 522, MaxValue = 1000, EditString = "300" },
                new Parameter { PrimaryNo = 14, Address = 524, MaxValue = 1000 },
            };
            return list;
        }

        [Fact]
        public void ParametersSavedAsXmlImportWithTheirServoNumberAndOnlyTheEditedMainValues()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".esvpa");
            try
            {
                SavedParameters.CreateSavedParameters(new ServoNumber(10, 2, 1), new Motor("M1", 0), EditedParameters(), "ED3L-04AMA")
                    .SerializeObjectToXml(path);

                var imported = path.DeserializeXmlFileToObject<SavedParameters>();

                Assert.Equal("10_2_1", imported.ServoNumber.ToString());
                Assert.Equal("ED3L-04AMA", imported.ServoName);
                Assert.Equal(1, imported.VersionNumber);
                Assert.Equal(new[] { (520, 5L), (522, 300L) }, imported.ParameterValues.Select(v => (v.Address, v.Value)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BinTableHoldsEachValueUnderItsPnIndexChecksummedAndEndsWithTheMarkerTheImportSeeks()
        {
            var saved = SavedParameters.CreateSavedParameters(new ServoNumber(10, 2, 1), null, EditedParameters(), "ED3L");
            var table = (byte[])typeof(SaveParametersEx).GetMethod("getRowData", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { saved });

            // Part1 CRC (32), Part2 type name (128), Part3 count and value CRC (6), 6 per value, Part5 end (6).
            Assert.Equal(172 + 6 * 2, table.Length);
            Assert.Equal("IXDELIA_PARA_TABLE_Vxxx_Bxx", Encoding.ASCII.GetString(table, 32, 27));
            Assert.Equal(2, BitConverter.ToInt16(table, 160));
            var values = BitConverter.GetBytes(5).Concat(BitConverter.GetBytes(300)).ToArray();
            Assert.Equal((int)Crc32.GetCrc32(values), BitConverter.ToInt32(table, 162));
            // Pn = (address - 496) / 2, stored as Pn + 12644.
            Assert.Equal(new[] { (12 + 12644, 5), (13 + 12644, 300) },
                new[] { 166, 172 }.Select(i => ((int)BitConverter.ToInt16(table, i), BitConverter.ToInt32(table, i + 2))));
            // The total CRC covers Part2 to Part5, the bytes after its own 32.
            Assert.Equal((int)Crc32.GetCrc32(table.Skip(32).ToArray()), BitConverter.ToInt32(table, 0));
            // The importer reads the JSON copy appended after 03 03 FF FF FF FF.
            Assert.Equal(new byte[] { 0x03, 0x03, 0xFF, 0xFF, 0xFF, 0xFF }, table.Skip(table.Length - 6));
        }

        [Fact]
        public void Crc32IsTheStandardReflectedCrc()
        {
            Assert.Equal(0xCBF43926u, Crc32.GetCrc32(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0u, Crc32.GetCrc32(new byte[0]));
        }

        [Fact]
        public void RangeConflictNamesTheDatabaseAndTheDriveLimits()
        {
            var parameter = new Parameter { PrimaryNo = 100, Name = "Pn100", MinValue = 0, MaxValue = 2 };

            var text = new ConflictRangeParameterDescription(parameter, -1, 3).ToString();

            Assert.Equal("Pn100 Pn100: 数据库最小值0, 驱动器最小值-1, 数据库最大值2, 驱动器最大值3", text);
        }
    }
}
