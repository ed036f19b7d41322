namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// The user's saved settings: connection and language.
    /// </summary>
    public interface ISettingsService
    {
        int BaudRate { get; set; }

        byte COM { get; set; }

        byte StartSlaveAddress { get; set; }

        byte EndSlaveAddress { get; set; }

        string Protocol { get; set; }

        /// <summary>
        /// Culture code of the language; "" until one is chosen.
        /// </summary>
        string CultureName { get; set; }
    }
}
