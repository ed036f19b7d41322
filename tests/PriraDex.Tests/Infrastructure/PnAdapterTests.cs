/*
 * Writes a small EtherCAT slave-information XML with two devices to a unique temp file. The tests
 * check which dictionary objects PnAdapter.LoadECObject keeps, how it reads their Pn numbers and
 * indexes, and what a broken or missing file does to what was loaded before.
 */
using System;
using System.IO;
using System.Linq;
using IXDELIA.PriraDex.Infrastructure.Models;
using Xunit;

namespace PriraDex.Tests.Infrastructure
{
    public class PnAdapterTests : IDisposable
    {
        /// <summary>
        /// A Guid in the name keeps tests from sharing a file; Dispose deletes it, and File.Delete
        /// does nothing if the file was never written.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "esi-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_file);
        }

        private void WriteEsi()
        {
            File.WriteAllText(_file, @"<?xml version=""1.0""?>
<EtherCATInfo>
  <Vendor><Id>#x1</Id></Vendor>
  <Descriptions>
    <Devices>
      <Device Physics=""YY"">
        <Type ProductCode=""#x10"">Drive ED3S</Type>
        <Name LcId=""1033"">ED3S drive</Name>
        <Profile><Dictionary><Objects>
          <Object><Index>#x2009</Index><Name>Pn009</Name><BitSize>16</BitSize></Object>
        </Objects></Dictionary></Profile>
      </Device>
      <Device Physics=""YY"">
        <Type ProductCode=""#x20"">Drive ED3L</Type>
        <Name LcId=""1033"">ED3L drive</Name>
        <Profile><Dictionary><Objects>
          <Object><Index>#x1000</Index><Name>Device type</Name><BitSize>32</BitSize></Object>
          <Object><Index>#x2003</Index><Name>Pn003 Stop mode</Name><BitSize>16</BitSize></Object>
          <Object><Index>#x2105</Index><Name>PN 105 Gain</Name><BitSize>32</BitSize></Object>
        </Objects></Dictionary></Profile>
      </Device>
    </Devices>
  </Descriptions>
</EtherCATInfo>");
        }

        [Fact]
        public void ReadsThePnObjectsOfTheServoTypeFromTheSlaveFile()
        {
            WriteEsi();
            var adapter = new PnAdapter { XmlConfigPath = _file };

            adapter.LoadECObject();

            // Only the ED3L device's objects whose names start with Pn, in either case, are
            // expected. Index 0x1000 is dropped, "PN 105 Gain" gives 105, and the ECObjects names
            // lose their spaces.
            Assert.Equal(new[] { 3, 105 }, adapter.PnECInfos.Select(i => i.PnNo));
            Assert.Equal(new[] { 0x2003, 0x2105 }, adapter.PnECInfos.Select(i => i.ECMainIndex));
            Assert.Equal(new[] { "Pn003Stopmode", "PN105Gain" }, adapter.ECObjects.Select(o => o.Name));
            Assert.Equal(0x2105, adapter.Adpate(105).ECMainIndex);
            // Pn009 exists only under the ED3S device, so looking it up gives null.
            Assert.Null(adapter.Adpate(9));
        }

        [Fact]
        public void AMissingOrBrokenFileFailsAndLeavesNothingLoaded()
        {
            WriteEsi();
            var adapter = new PnAdapter { XmlConfigPath = _file };
            adapter.LoadECObject();

            File.WriteAllText(_file, "<EtherCATInfo><Descriptions>");
            // A truncated document throws, and the list is empty afterwards even though the
            // earlier load had filled it.
            Assert.ThrowsAny<Exception>(() => adapter.LoadECObject());
            Assert.Empty(adapter.PnECInfos);

            adapter.XmlConfigPath = _file + ".none";
            Assert.Throws<FileNotFoundException>(() => adapter.LoadECObject());
        }
    }
}
