namespace IXDELIA.PriraDex.Business.Alarm.Properties
{
    /// <summary>
    /// The part's settings: AlarmCheckInterval is the alarm poll interval in seconds.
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
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double AlarmCheckInterval
        {
            get
            {
                return ((double)(this["AlarmCheckInterval"]));
            }
        }
    }
}
