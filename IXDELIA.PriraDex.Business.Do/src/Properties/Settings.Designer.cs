namespace IXDELIA.PriraDex.Business.Do.Properties
{
    /// <summary>
    /// The part's settings: DONamePrefix is put before each function's name in the allocation grid.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DO ")]
        public string DONamePrefix
        {
            get
            {
                return ((string)(this["DONamePrefix"]));
            }
        }
    }
}
