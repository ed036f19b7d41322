using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Alarm.ViewModels
{
    /// <summary>
    /// The alarm panel's view model: the tabs' data context, handed to the clear commands, which
    /// mark it busy while the drive clears.
    /// </summary>
    public class MainPanelViewModel : IViewModel, INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public void OnLoaded(Motor motor = null)
        {
        }

        public void Dispose()
        {
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
