/*
 * Holds the oscilloscope parameter choices and the current selection for binding. Assigning
 * SelectedItem raises PropertyChanged with its name, while Items reports additions and removals
 * through its own collection events.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    public sealed class OscilloscopeParameters : INotifyPropertyChanged
    {
        private OscilloscopeParameter _selectedItem;

        public OscilloscopeParameters()
        {
            Items = new ObservableCollection<OscilloscopeParameter>();
            // Items is still empty here, so the selection starts as null.
            SelectedItem = Items.FirstOrDefault();
        }

        public OscilloscopeParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                // The event fires on every assignment, even when the same item is assigned again.
                _selectedItem = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<OscilloscopeParameter> Items { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
