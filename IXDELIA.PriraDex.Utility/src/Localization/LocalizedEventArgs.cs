using System;

namespace IXDELIA.PriraDex.Utility.Localization
{
    /// <summary>
    /// Carries the culture code of the language just selected.
    /// </summary>
    public class LocalizedEventArgs : EventArgs
    {
        public LocalizedEventArgs(string cultureName)
        {
            CultureName = cultureName;
        }

        public string CultureName { get; }
    }
}
