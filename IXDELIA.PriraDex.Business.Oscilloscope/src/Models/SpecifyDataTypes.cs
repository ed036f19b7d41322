using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// The data types a channel's specified address may be read as, and the one picked
  /// (OsilloscopeDataTypesEditor binds Items and SelectedItem).
  /// </summary>
  public sealed class SpecifyDataTypes : INotifyPropertyChanged
  {
    private SpecifyDataTypeHelper _selectedItem;

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<SpecifyDataTypeHelper> Items { get; } = new ObservableCollection<SpecifyDataTypeHelper>();

    public SpecifyDataTypeHelper SelectedItem
    {
      get => _selectedItem;
      set
      {
        _selectedItem = value;
        OnPropertyChanged();
      }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
