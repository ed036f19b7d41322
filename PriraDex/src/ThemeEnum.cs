namespace PriraDex
{
    /// <summary>
    /// Enum representing the Theme.
    /// </summary>
    public enum ThemeEnum
    {
        /// <summary>
        /// Light and dark are the only two base themes.
        /// </summary>
        BaseLight = 0,
        BaseDark = 1,
    }
}
