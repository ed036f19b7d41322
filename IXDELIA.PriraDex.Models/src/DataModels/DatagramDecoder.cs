using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Models.Attributes;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// A row of the DatagramDecoder table: one shown field of the telegram word at Address in
    /// telegram Group. Value is filled while the word is polled.
    /// </summary>
    public class DatagramDecoder : INotifyPropertyChanged
    {
        private int _value;

        public event PropertyChangedEventHandler PropertyChanged;

        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public int Address { get; set; }

        [DatabaseColumn]
        public int Group { get; set; }

        public int Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
