using IXDELIA.PriraDex.Global.Shared.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// A channel's sample parameters and the one picked (OscilloscopeParametersEditor binds Items and
  /// SelectedItem).
  /// </summary>
  public sealed class OscilloscopeParameters : INotifyPropertyChanged
  {
    private OscilloscopeParameter _selectedItem;

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<OscilloscopeParameter> Items { get; } = new ObservableCollection<OscilloscopeParameter>();

    public OscilloscopeParameter SelectedItem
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
