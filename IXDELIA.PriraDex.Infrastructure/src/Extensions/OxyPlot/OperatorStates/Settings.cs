using System.Configuration;
using System.Windows;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    /// <summary>
    /// User settings of the cursor modes, kept in the user's settings file between runs.
    /// WindowDounds holds the bounds of the double-cursor info window; it is empty until the
    /// window has been closed once.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("Empty")]
        public Rect WindowDounds
        {
            get { return (Rect)this[nameof(WindowDounds)]; }
            set { this[nameof(WindowDounds)] = value; }
        }
    }
}
