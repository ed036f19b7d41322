using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXDELIA.PriraDex.Utility.Interfaces;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Prism.Events;

namespace IXDELIA.PriraDex.Utility.Localization
{
    /// <summary>
    /// Holds one string table per language, read from Resources\Resource.&lt;culture&gt;.xaml beside
    /// the program: ResourceDictionary files of strings keyed by x:Key, the same files the
    /// parameter tools read. Every file found there is a supported language.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        /// <summary>
        /// Used when the saved language has no table and neither has the system's.
        /// </summary>
        private const string DefaultLanguage = "en-US";

        private static readonly XName KeyAttribute = XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml");

        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly string _resourceDirectory;
        private readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

        public LocalizationManager(ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _resourceDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

            if (Directory.Exists(_resourceDirectory))
            {
                foreach (var file in Directory.GetFiles(_resourceDirectory, "Resource.*.xaml"))
                {
                    // "Resource.zh-CN.xaml" gives "zh-CN".
                    var culture = Path.GetFileNameWithoutExtension(file).Substring("Resource.".Length);
                    _tables[culture] = XDocument.Load(file).Root.Elements()
                        .Where(e => e.Attribute(KeyAttribute) != null)
                        .ToDictionary(e => e.Attribute(KeyAttribute).Value, e => e.Value);
                }
            }

            // The saved language is "" until the user picks one.
            var language = _settingsService.CultureName;
            if (string.IsNullOrEmpty(language) || !_tables.ContainsKey(language))
            {
                language = _tables.ContainsKey(CultureInfo.CurrentUICulture.Name) ? CultureInfo.CurrentUICulture.Name : DefaultLanguage;
            }
            CurrentLanguage = language;
            ApplyUICulture(language);
        }

        public string CurrentLanguage { get; private set; }

        public IEnumerable<string> SupportedLanguages
        {
            get { return _tables.Keys; }
        }

        /// <summary>
        /// A key missing from the current language's table, or null, gives "".
        /// </summary>
        public string GetString(string key)
        {
            if (key != null && _tables.TryGetValue(CurrentLanguage, out var table) && table.TryGetValue(key, out var value))
            {
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// The setting checks the culture name first, so an unknown name throws before anything
        /// changes. Then the UI culture follows (part resources and the localized database columns
        /// read it) and LocalizedEvent tells the pages.
        /// </summary>
        public void SelectLanguage(string culture)
        {
            _settingsService.CultureName = culture;
            CurrentLanguage = culture;
            ApplyUICulture(culture);
            _eventAggregator.GetEvent<LocalizedEvent>().Publish(new LocalizedEventArgs(culture));
        }

        /// <summary>
        /// Adds the parameter names and descriptions of one drive model from
        /// Resources\&lt;servoNumber&gt;_Pn.xlsx, the parameter list laid out as the parameter editor
        /// exports it: row 0 is the header; the name key is in column 13 with its Chinese and
        /// English text in columns 4 and 5, the description key in column 14 with its texts in
        /// columns 10 and 11. Without the file the tables stay as they are.
        /// </summary>
        public void LoadResourceFromExcel(string servoNumber)
        {
            var path = Path.Combine(_resourceDirectory, $"{servoNumber}_Pn.xlsx");
            if (!File.Exists(path))
            {
                return;
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    AddStrings(row, 13, 4, 5);
                    AddStrings(row, 14, 10, 11);
                }
            }
        }

        /// <summary>
        /// Empty cells leave the tables' own text.
        /// </summary>
        private void AddStrings(IRow row, int keyColumn, int chineseColumn, int englishColumn)
        {
            var key = row.GetCell(keyColumn)?.ToString().Trim();
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            SetString("zh-CN", key, row.GetCell(chineseColumn)?.ToString());
            SetString("en-US", key, row.GetCell(englishColumn)?.ToString());
        }

        private void SetString(string culture, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && _tables.TryGetValue(culture, out var table))
            {
                table[key] = value;
            }
        }

        /// <summary>
        /// For this thread and every thread started later.
        /// </summary>
        private static void ApplyUICulture(string culture)
        {
            var cultureInfo = new CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }
    }
}
