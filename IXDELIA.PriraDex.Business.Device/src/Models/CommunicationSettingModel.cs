/*
 * Holds the communication setting dialog's bindable state, along with the drives a search found
 * and a private map from each found drive to the serial port it answered on. AddDevice fills both
 * the list and the map, and ClearDevices empties both. Choosing a drive through SelectedDevice
 * copies its port into Configuration, so a connection built from Configuration then uses that
 * port. Every setter raises PropertyChanged with its own name, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.Device.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Device.Models
{
    /// <summary>
    /// State of the communication setting dialog: the line settings, the drives a search found and
    /// the one chosen, or the series chosen for offline work.
    /// </summary>
    public class CommunicationSettingModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept in step with Devices: AddDevice adds each entry together with its port, and
        /// ClearDevices clears both collections together.
        /// </summary>
        private readonly Dictionary<Global.Shared.Models.Device, string> _portNames = new Dictionary<Global.Shared.Models.Device, string>();
        /// <summary>
        /// Serial is the default, and it is the only type for which Search runs.
        /// </summary>
        private CommunicationType _communicationType = CommunicationType.Serial;
        private Global.Shared.Models.Device _selectedDevice;
        private ServoSeries? _selectedServoSeries;
        private bool _isConnecting;
        private bool _isSearching;
        private bool _isStoppingSearch;
        private string _searchTip;

        public event PropertyChangedEventHandler PropertyChanged;

        public CommunicationType CommunicationType
        {
            get { return _communicationType; }
            set
            {
                _communicationType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created once and never replaced; selecting a device changes its PortName in place.
        /// </summary>
        public Configuration Configuration { get; } = new Configuration();

        public ObservableCollection<Global.Shared.Models.Device> Devices { get; } = new ObservableCollection<Global.Shared.Models.Device>();

        /// <summary>
        /// Choosing a found drive points the configuration at the port it answered on.
        /// </summary>
        public Global.Shared.Models.Device SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                // When the value is null (as ClearDevices sets it), or is a device with no entry
                // in the map, PortName keeps its previous value.
                if (value != null && _portNames.TryGetValue(value, out var portName))
                {
                    Configuration.PortName = portName;
                }

                OnPropertyChanged();
            }
        }

        public ServoSeries? SelectedServoSeries
        {
            get { return _selectedServoSeries; }
            set
            {
                _selectedServoSeries = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                _isConnecting = value;
                OnPropertyChanged();
            }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                _isSearching = value;
                OnPropertyChanged();
            }
        }

        public bool IsStoppingSearch
        {
            get { return _isStoppingSearch; }
            set
            {
                _isStoppingSearch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The outcome of the last search, shown under the list.
        /// </summary>
        public string SearchTip
        {
            get { return _searchTip; }
            set
            {
                _searchTip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adding the same device twice overwrites its port in the map but lists the device twice
        /// in Devices.
        /// </summary>
        public void AddDevice(Global.Shared.Models.Device device, string portName)
        {
            _portNames[device] = portName;
            Devices.Add(device);
        }

        public void ClearDevices()
        {
            // The selection is cleared first so that it never points at a drive that is no longer
            // listed; for null the setter leaves PortName as it is.
            SelectedDevice = null;
            _portNames.Clear();
            Devices.Clear();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
