/*
 * Keeps the data type choices and the chosen one for a binding; setting SelectedItem raises
 * PropertyChanged so bound controls follow.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    public class SpecifyDataTypes : INotifyPropertyChanged
    {
        private SpecifyDataTypeHelper _selectedItem;

        public ObservableCollection<SpecifyDataTypeHelper> Items { get; }

        public SpecifyDataTypeHelper SelectedItem
        {
            get => _selectedItem;
            set
            {
                // There is no equality check, so setting the same item again still notifies.
                _selectedItem = value;
                OnPropertyChanged();
            }
        }

        public SpecifyDataTypes()
        {
            Items = new ObservableCollection<SpecifyDataTypeHelper>();
            // Items is still empty here, so SelectedItem becomes null, and no handler is
            // subscribed yet to hear it.
            SelectedItem = Items.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
