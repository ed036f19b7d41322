using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// Base of a bindable model: the model declares its own PropertyChanged event and raises it in
    /// its own OnPropertyChanged.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public abstract event PropertyChangedEventHandler PropertyChanged;

        protected abstract void OnPropertyChanged([CallerMemberName] string propertyName = null);
    }
}
