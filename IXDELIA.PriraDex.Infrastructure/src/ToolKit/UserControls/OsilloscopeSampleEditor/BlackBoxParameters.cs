/*
 * Holds a live list of black-box parameters and the one currently selected, and notifies bound
 * views when the selection is assigned. Items is created once in the constructor and never
 * replaced.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    public sealed class BlackBoxParameters : INotifyPropertyChanged
    {

        public ObservableCollection<BlackBoxParameter> Items { get; }

        public BlackBoxParameters()
        {
            Items = new ObservableCollection<BlackBoxParameter>();
            // The new collection is empty, so this always sets the selection to null; nothing is
            // subscribed yet to receive the notification.
            SelectedItem = Items.FirstOrDefault();
        }

        private BlackBoxParameter _selectedItem;

        public BlackBoxParameter SelectedItem
        {
            get => _selectedItem;
            set
            {
                // PropertyChanged is raised on every assignment, including when the value is
                // unchanged.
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
