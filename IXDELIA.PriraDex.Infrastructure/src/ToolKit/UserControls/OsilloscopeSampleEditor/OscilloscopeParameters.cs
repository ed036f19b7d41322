/*
 * Keeps an observable list of oscilloscope parameters plus the currently selected one, raising
 * PropertyChanged when the selection is assigned so that bound controls update. The list instance
 * never changes after construction.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    public sealed class OscilloscopeParameters : INotifyPropertyChanged
    {

        public ObservableCollection<OscilloscopeParameter> Items { get; }

        public OscilloscopeParameters()
        {
            Items = new ObservableCollection<OscilloscopeParameter>();
            // The collection is still empty here, so the selection starts as null, and the
            // notification has no subscribers yet.
            SelectedItem = Items.FirstOrDefault();
        }

        private OscilloscopeParameter _selectedItem;

        public OscilloscopeParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning the same item again still raises the event.
                _selectedItem = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
