using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// The axes a multi-axis panel offers; IsMultiAxis is set by the panel from the axis count.
    /// </summary>
    public class MultiAxisModel : INotifyPropertyChanged
    {
        private bool _isMultiAxis;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<MotorExtend> MotorExtends { get; } = new ObservableCollection<MotorExtend>();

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
