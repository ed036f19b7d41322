/*
 * Holds a live list of black-box oscilloscope parameters together with one selected entry, and
 * raises PropertyChanged when that selection is assigned so bound views can follow it. Items is
 * the same collection instance for the object's whole lifetime.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    public sealed class BlackBoxOscilloscopeParameters : INotifyPropertyChanged
    {

        public ObservableCollection<BlackBoxOscilloscopeParameter> Items { get; }

        public BlackBoxOscilloscopeParameters()
        {
            Items = new ObservableCollection<BlackBoxOscilloscopeParameter>();
            // The collection was just created and is empty, so FirstOrDefault yields null and the
            // selection starts as null. No handler can be attached yet, so the event raised here
            // reaches no one.
            SelectedItem = Items.FirstOrDefault();
        }

        private BlackBoxOscilloscopeParameter _selectedItem;

        public BlackBoxOscilloscopeParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                // The event is raised on every assignment, even when the same item is assigned
                // again.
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
