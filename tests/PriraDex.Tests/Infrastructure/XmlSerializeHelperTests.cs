/*
 * Serializes an AxisInfomation with XmlSerializeHelper into a unique temp file and reads it back
 * unchanged. An empty file makes Deserialize throw InvalidOperationException instead of returning
 * an object.
 */
using System;
using System.IO;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.XmlHelper;
using Xunit;

namespace PriraDex.Tests.Infrastructure
{
    public class XmlSerializeHelperTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "xml-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void WrittenObjectReadsBackAndAnEmptyFileDoesNot()
        {
            XmlSerializeHelper.Serialize(new AxisInfomation { Number = 3, AddressOffset = 512 }, _file);
            var read = XmlSerializeHelper.Deserialize<AxisInfomation>(_file);

            // Both properties are unsigned, hence the u suffixes.
            Assert.Equal(3u, read.Number);
            Assert.Equal(512u, read.AddressOffset);

            File.WriteAllText(_file, string.Empty);
            Assert.Throws<InvalidOperationException>(() => XmlSerializeHelper.Deserialize<AxisInfomation>(_file));
        }
    }
}
