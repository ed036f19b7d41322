/*
 * Models one servo axis as a bindable object holding its main-power connection, servo status,
 * state machine, overrun signal and current alarm. Setters raise property-change notifications,
 * some through BindableBase.SetProperty and some through the OnPropertyChanged override below.
 * CanServoOn works out from the alarm, power and state-machine values whether the servo may be
 * switched on.
 */
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Enums;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IXDELIA.PriraDex.Models.Device
{
    public class Motor : BindableBase, IMotor, IAxis, INotifyPropertyChanged
    {
        private bool _connectedMainPower = false;
        private ServoStatus _status;
        private ServoStatusMachine _statusMachine;
        private OverrunSignal _overrunSignal;
        private int _currentAlarmID;

        /// <summary>
        /// Excluded from XML serialization; only the two-argument constructor or a caller sets it.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        public bool ConnectedMainPower
        {
            get { return _connectedMainPower; }
            set
            {
                SetProperty(ref _connectedMainPower, value);
            }
        }
        public bool Selected { get; set; }
        public uint AxisNumber { get; set; }
        public int AddressOffset { get; }
        public ServoStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged();
            }
        }
        public ServoStatusMachine StatusMachine
        {
            get { return _statusMachine; }
            set
            {
                _statusMachine = value;
                OnPropertyChanged();
            }
        }
        public OverrunSignal OverrunSignal
        {
            get { return _overrunSignal; }
            set
            {
                SetProperty(ref _overrunSignal, value);
            }
        }
        public bool CanServoOn
        {
            get
            {
                // True only with alarm ID 0, main power connected and the state machine at
                // Ready_And_Switch_On or Switch_On_Disable. For example, alarm 0, power on and
                // Switch_On_Disable gives true, while any nonzero alarm gives false whatever the
                // state.
                return CurrentAlarmID == 0 && ConnectedMainPower
                && StatusMachine != ServoStatusMachine.STO_Active_Deal
                && (StatusMachine == ServoStatusMachine.Ready_And_Switch_On
                || StatusMachine == ServoStatusMachine.Switch_On_Disable);
            }
        }
        public int CurrentAlarmID
        {
            get
            {
                return _currentAlarmID;
            }
            set
            {
                _currentAlarmID = value;
                this.RaisePropertyChanged();
                // The local-time stamp is taken on every assignment, including a reset to 0 or a
                // repeat of the same ID, and only after the notification has been raised.
                AlarmDateTime = DateTime.Now;
            }
        }
        public DateTime AlarmDateTime { get; set; }
        public bool IsSampling { get; set; }
        public bool IsDetectingLoadInertia { get; set; }

        /// <summary>
        /// Returns the object itself, so it is kept out of JSON to stop Json.NET from serializing
        /// the motor a second time through its own reference.
        /// </summary>
        [JsonIgnore]
        public IAxis AxisInfo
        {
            get { return this; }
        }

        /// <summary>
        /// Leaves Name null and AxisNumber and AddressOffset at 0. AddressOffset has no setter, so
        /// only the other constructor gives it a value, equal to the axis number.
        /// </summary>
        public Motor() { }
        public Motor(string name, uint axisNumber)
        {
            Name = name;
            Selected = false;
            AxisNumber = axisNumber;
            AddressOffset = (int)axisNumber;
        }

        /// <summary>
        /// Hides the event inherited from BindableBase; the override below raises this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
