using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.MainWindow.Properties;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// State of the main menu: the language, the dock panels shown, whether a connection can be
    /// set up, and the features of the drive in use.
    /// </summary>
    public class MenuModel : INotifyPropertyChanged
    {
        private string _cultureName = CultureInfo.CurrentUICulture.Name;
        private bool _isDeviceDockPanelVisible = true;
        private bool _isMonitorDockPanelVisible;
        private bool _openConnnectionSettingsEnabled = true;
        private ServoFeatures _servoFeatures;

        public event PropertyChangedEventHandler PropertyChanged;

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
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsZhCnSelected));
                OnPropertyChanged(nameof(IsEnUsSelected));
            }
        }

        public bool IsZhCnSelected => CultureName == Settings.Default.ZhCn;

        public bool IsEnUsSelected => CultureName == Settings.Default.EnUs;

        public bool IsDeviceDockPanelVisible
        {
            get { return _isDeviceDockPanelVisible; }
            set
            {
                _isDeviceDockPanelVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The monitor panel starts hidden (Panels hides it when it is made).
        /// </summary>
        public bool IsMonitorDockPanelVisible
        {
            get { return _isMonitorDockPanelVisible; }
            set
            {
                _isMonitorDockPanelVisible = value;
                OnPropertyChanged();
            }
        }

        public bool OpenConnnectionSettingsEnabled
        {
            get { return _openConnnectionSettingsEnabled; }
            set
            {
                _openConnnectionSettingsEnabled = value;
                OnPropertyChanged();
            }
        }

        public ServoFeatures ServoFeatures
        {
            get { return _servoFeatures; }
            set
            {
                _servoFeatures = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
