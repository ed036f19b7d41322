using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Alarm.Models
{
    /// <summary>
    /// The drive's alarm history of each axis.
    /// </summary>
    public class HistoryAlarmsModel : INotifyPropertyChanged
    {
        private bool _isMultiAxis;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The history entries of every axis, newest first as the drive keeps them.
        /// </summary>
        public static ObservableCollection<AlarmParameter> Items { get; } = new ObservableCollection<AlarmParameter>();

        /// <summary>
        /// The history grid's view, grouped by axis with several motors.
        /// </summary>
        public CollectionViewSource HistoryAlarmCollectionViewSource { get; set; }

        public bool IsMultiAxis
        {
            get => _isMultiAxis;
            set
            {
                _isMultiAxis = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
