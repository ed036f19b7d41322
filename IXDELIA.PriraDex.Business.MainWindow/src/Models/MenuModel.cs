using System.Globalization;
using IXDELIA.PriraDex.Business.MainWindow.Properties;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// State of the main menu: the language, the dock panels shown, whether a connection can be
    /// set up, and the features of the drive in use.
    /// </summary>
    public class MenuModel
    {
        private string _cultureName = CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// The language chosen; it is stored in the user settings for the program's next start.
        /// </summary>
        public string CultureName
        {
            get { return _cultureName; }
            set
            {
                _cultureName = value;
                Settings.Default.CultureName = value;
                Settings.Default.Save();
            }
        }

        public bool IsZhCnSelected => CultureName == Settings.Default.ZhCn;

        public bool IsEnUsSelected => CultureName == Settings.Default.EnUs;

        public bool IsDeviceDockPanelVisible { get; set; } = true;

        /// <summary>
        /// The monitor panel starts hidden (Panels hides it when it is made).
        /// </summary>
        public bool IsMonitorDockPanelVisible { get; set; }

        public bool OpenConnnectionSettingsEnabled { get; set; } = true;

        public ServoFeatures ServoFeatures { get; set; }
    }
}
