using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// An alarm: its row in the Alarm table (Id, Name, Description) and, once raised, the axis,
    /// the alarm code read from the drive and the time it was seen.
    /// </summary>
    public class AlarmParameter : INotifyPropertyChanged
    {
        private int _alarmId;
        private string _description;
        private string _time;

        public event PropertyChangedEventHandler PropertyChanged;

        [DatabaseColumn]
        public int Id { get; set; }

        [LocalizableDatabaseColumn]
        public string Name { get; set; }

        [LocalizableDatabaseColumn]
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public uint Axis { get; set; }

        public int AlarmId
        {
            get => _alarmId;
            set
            {
                _alarmId = value;
                OnPropertyChanged();
            }
        }

        public string Time
        {
            get => _time;
            set
            {
                _time = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
