/*
 * Runs LocalizationManager on the program's string tables with a stub ISettingsService whose
 * CultureName the manager reads when built and writes on SelectLanguage. Because the manager
 * changes both the thread's and the process default UI culture, the tests share a non-parallel
 * collection and Dispose puts both back. The last test writes a throwaway workbook into the
 * Resources folder beside the test assembly and deletes it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using NPOI.XSSF.UserModel;
using Prism.Events;
using Xunit;

namespace PriraDex.Tests.Utility
{
    /// <summary>
    /// LocalizationManager sets the process's default UI culture, so these run alone.
    /// </summary>
    [CollectionDefinition(nameof(UICultureCollection), DisableParallelization = true)]
    public class UICultureCollection
    {
    }

    /// <summary>
    /// Joins the collection defined above, whose DisableParallelization keeps these tests from
    /// running alongside other tests.
    /// </summary>
    [Collection(nameof(UICultureCollection))]
    public class LocalizationManagerTests : IDisposable
    {
        /// <summary>
        /// Only CultureName is read or written here; the other members just satisfy the interface.
        /// </summary>
        private class Settings : ISettingsService
        {
            public int BaudRate { get; set; }
            public byte COM { get; set; }
            public byte StartSlaveAddress { get; set; }
            public byte EndSlaveAddress { get; set; }
            public string Protocol { get; set; }
            public string CultureName { get; set; }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so both cultures are captured before each test and
        /// restored by Dispose.
        /// </summary>
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly CultureInfo _defaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;
        private readonly Settings _settings = new Settings { CultureName = "en-US" };
        private readonly EventAggregator _eventAggregator = new EventAggregator();

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _defaultUICulture;
        }

        [Fact]
        public void ReadsTheShippedTableOfTheSavedLanguage()
        {
            var manager = new LocalizationManager(_settings, _eventAggregator);

            Assert.Equal("en-US", manager.CurrentLanguage);
            Assert.Contains("zh-CN", manager.SupportedLanguages);
            Assert.Contains("en-US", manager.SupportedLanguages);
            Assert.Equal("Warning", manager.GetString("Warning"));
            Assert.Equal("Are you sure to disconnect from Servo1?", string.Format(manager.GetString("AreYouSureToDisconnectFromServo"), "Servo1"));
            // Keys built at run time may be missing: callers get "" and fall back.
            Assert.Equal("", manager.GetString("SpeedNameDescription"));
            // A null key is answered like a missing one, with an empty string.
            Assert.Equal("", manager.GetString(null));
        }

        [Fact]
        public void UnsetLanguageFallsBackToASupportedOne()
        {
            // An empty saved name leaves the manager to choose; the test only requires a supported
            // language that has strings.
            _settings.CultureName = "";

            var manager = new LocalizationManager(_settings, _eventAggregator);

            Assert.Contains(manager.CurrentLanguage, manager.SupportedLanguages);
            Assert.NotEqual("", manager.GetString("Warning"));
        }

        [Fact]
        public void SelectLanguageSavesSwitchesAndPublishesLocalizedEvent()
        {
            var manager = new LocalizationManager(_settings, _eventAggregator);
            string published = null;
            // Subscribed before SelectLanguage so the published LocalizedEvent is caught.
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(args => published = args.CultureName);

            manager.SelectLanguage("zh-CN");

            Assert.Equal("zh-CN", published);
            Assert.Equal("zh-CN", _settings.CultureName);
            Assert.Equal("zh-CN", manager.CurrentLanguage);
            Assert.Equal("zh-CN", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal("警告", manager.GetString("Warning"));
        }

        [Fact]
        public void LoadResourceFromExcelAddsTheDriveStringsOfTheParameterList()
        {
            // A GUID-based servo number keeps the workbook's name from matching any shipped file.
            var servoNumber = "T" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", servoNumber + "_Pn.xlsx");
            var workbook = new XSSFWorkbook();
            // Only row index 1 is filled: columns 4 and 5 hold the Chinese and English name, 10
            // and 11 the Chinese and English description, 13 and 14 the keys they are stored
            // under, as the asserts below bear out.
            var row = workbook.CreateSheet("Pn").CreateRow(1);
            row.CreateCell(4).SetCellValue("速度环增益");
            row.CreateCell(5).SetCellValue("Speed loop gain");
            row.CreateCell(10).SetCellValue("");
            row.CreateCell(11).SetCellValue("Gain of the speed loop");
            row.CreateCell(13).SetCellValue("TPN100_NAME");
            row.CreateCell(14).SetCellValue("TPN100_DESCRIPTION");
            using (var stream = File.Create(path))
            {
                workbook.Write(stream);
            }
            try
            {
                var manager = new LocalizationManager(_settings, _eventAggregator);

                manager.LoadResourceFromExcel(servoNumber);
                // A drive without its own list leaves the tables as they are.
                manager.LoadResourceFromExcel("NoSuchServo");

                Assert.Equal("Speed loop gain", manager.GetString("TPN100_NAME"));
                Assert.Equal("Gain of the speed loop", manager.GetString("TPN100_DESCRIPTION"));
                manager.SelectLanguage("zh-CN");
                Assert.Equal("速度环增益", manager.GetString("TPN100_NAME"));
                // The Chinese description cell was empty, and that empty text is returned instead
                // of the English one.
                Assert.Equal("", manager.GetString("TPN100_DESCRIPTION"));
            }
            finally
            {
                // Deleted even when an assert fails, so the Resources folder is left as it was.
                File.Delete(path);
            }
        }
    }
}
