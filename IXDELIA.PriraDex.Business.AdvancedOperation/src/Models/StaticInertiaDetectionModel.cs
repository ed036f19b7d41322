/*
 * Holds the bindable state of the static inertia detection dialog in four plain properties, each
 * setter storing its value and then raising PropertyChanged with that property's own name so bound
 * controls refresh. A setter raises the event even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Business.AdvancedOperation.Models
{
    /// <summary>
    /// State of the static inertia detection dialog: busy flag, start button, linear-drive texts and
    /// the result tip.
    /// </summary>
    public class StaticInertiaDetectionModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        private bool _isLinearDevice;
        /// <summary>
        /// The start button begins enabled and stays so until a caller sets it false.
        /// </summary>
        private bool _startEnabled = true;
        private string _tip;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool IsLinearDevice
        {
            get { return _isLinearDevice; }
            set
            {
                _isLinearDevice = value;
                OnPropertyChanged();
            }
        }

        public bool StartEnabled
        {
            get { return _startEnabled; }
            set
            {
                _startEnabled = value;
                OnPropertyChanged();
            }
        }

        public string Tip
        {
            get { return _tip; }
            set
            {
                _tip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, e.g. "Tip" from the Tip setter;
        /// with no subscribers the null-conditional call raises nothing.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
