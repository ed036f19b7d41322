using System.Collections.Generic;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Localized strings of the program, by resource key, in the current language.
    /// </summary>
    public interface ILocalizationManager
    {
        /// <summary>
        /// Culture code of the current language, e.g. "zh-CN" or "en-US".
        /// </summary>
        string CurrentLanguage { get; }

        /// <summary>
        /// Culture codes of the languages that have a string table.
        /// </summary>
        IEnumerable<string> SupportedLanguages { get; }

        /// <summary>
        /// The text of the key in the current language; an unknown key gives "".
        /// </summary>
        string GetString(string key);

        /// <summary>
        /// Switches the language, saves it and publishes LocalizedEvent.
        /// </summary>
        void SelectLanguage(string culture);

        /// <summary>
        /// Adds the strings of one drive model, named by its servo number.
        /// </summary>
        void LoadResourceFromExcel(string servoNumber);
    }
}
