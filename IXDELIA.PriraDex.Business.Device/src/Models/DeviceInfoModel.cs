/*
 * Holds what the device information panel shows of the connected drive: the connection and alarm
 * flags, the drive's name, number and DSP version, and its servo status. Each property wraps a
 * plain field, and its setter raises PropertyChanged with the property's own name even when the
 * value is unchanged, so bound controls refresh on every assignment. No property checks or derives
 * another, so callers must keep them consistent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Device.Models
{
    /// <summary>
    /// What the device information panel shows of the drive in use.
    /// </summary>
    public class DeviceInfoModel : INotifyPropertyChanged
    {
        private bool _isConnected;
        private bool _hasAlarm;
        private string _servoName;
        private ServoNumber _servoNumber;
        private string _dspVersion;
        /// <summary>
        /// The status starts as Detached, while the two flags start false and the two texts null.
        /// </summary>
        private ServoStatus _servoStatus = ServoStatus.Detached;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                OnPropertyChanged();
            }
        }

        public bool HasAlarm
        {
            get { return _hasAlarm; }
            set
            {
                _hasAlarm = value;
                OnPropertyChanged();
            }
        }

        public string ServoName
        {
            get { return _servoName; }
            set
            {
                _servoName = value;
                OnPropertyChanged();
            }
        }

        public ServoNumber ServoNumber
        {
            get { return _servoNumber; }
            set
            {
                _servoNumber = value;
                OnPropertyChanged();
            }
        }

        public string DspVersion
        {
            get { return _dspVersion; }
            set
            {
                _dspVersion = value;
                OnPropertyChanged();
            }
        }

        public ServoStatus ServoStatus
        {
            get { return _servoStatus; }
            set
            {
                _servoStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called with the calling property's name, e.g. "HasAlarm"; with no subscribers nothing is
        /// raised.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
