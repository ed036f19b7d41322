/*
 * Holds what the program knows about one drive: its identity, configuration, axes and per-axis
 * alarm flags, plus four status values that bound views follow. Only ServoStatus, IsServoOn,
 * IsSampling and IsConnectedMainPower raise PropertyChanged. The other properties change without
 * notice. The two series checks are worked out again from ServoNumber on each read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// The drive the program works with (Instances.CurrentDevice). A new device is detached and
    /// carries the default configuration.
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        private bool _isConnectedMainPower;
        private bool _isSampling;
        private bool _isServoOn;
        private ServoStatus _servoStatus = ServoStatus.Detached;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ServoName { get; set; }

        public ServoNumber ServoNumber { get; set; }

        public ServoConfiguration ServoConfiguration { get; set; } = new ServoConfiguration();

        public List<Motor> Motors { get; set; } = new List<Motor>();

        public string DeviceSoftwareVersion { get; set; }

        /// <summary>
        /// Defaults to address 1 until a caller sets another.
        /// </summary>
        public byte SlaveAddress { get; set; } = 1;

        /// <summary>
        /// Alarm state per axis number.
        /// </summary>
        public Dictionary<uint, bool> AxisesAlarmStatus { get; } = new Dictionary<uint, bool>();

        public ServoStatus ServoStatus
        {
            get => _servoStatus;
            // Raises PropertyChanged on every set, even when the value is the same; the three
            // flags below do the same.
            set
            {
                _servoStatus = value;
                OnPropertyChanged();
            }
        }

        public bool IsServoOn
        {
            get => _isServoOn;
            set
            {
                _isServoOn = value;
                OnPropertyChanged();
            }
        }

        public bool IsSampling
        {
            get => _isSampling;
            set
            {
                _isSampling = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnectedMainPower
        {
            get => _isConnectedMainPower;
            set
            {
                _isConnectedMainPower = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With ServoNumber null, both null-conditional comparisons give false, so a device with no
        /// servo number counts as neither series. This property and the next raise no change event
        /// when ServoNumber is replaced.
        /// </summary>
        public bool IsETSorEDS => ServoNumber?.Series == ServoSeries.ETS || ServoNumber?.Series == ServoSeries.EDS;

        public bool IsSupport8ChannelsSampling => ServoNumber?.Series == ServoSeries.ET_C;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter calls this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
