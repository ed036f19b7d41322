using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Alarm.Models
{
    /// <summary>
    /// The current alarm of each axis (shared by the alarm module and the panel).
    /// </summary>
    public class CurrentAlarmsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The alarm id an axis reports when it has no alarm.
        /// </summary>
        public const int NormalAlarmId = 0;

        private Visibility _axisVisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One row per axis, bound to the current alarms grid.
        /// </summary>
        public static ObservableCollection<AlarmParameter> Items { get; } = new ObservableCollection<AlarmParameter>();

        /// <summary>
        /// The last alarm id seen per axis number, to tell a new alarm from one already shown.
        /// </summary>
        public static Dictionary<uint, int> CurrentAlarmRecord { get; } = new Dictionary<uint, int>();

        /// <summary>
        /// Per motor, the time its alarm state was last started (the connection time at first).
        /// </summary>
        public static Dictionary<Motor, DateTime> AlarmDateTimes { get; set; }

        /// <summary>
        /// The axis column is shown only with several motors.
        /// </summary>
        public Visibility AxisVisibility
        {
            get => _axisVisibility;
            set
            {
                _axisVisibility = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
