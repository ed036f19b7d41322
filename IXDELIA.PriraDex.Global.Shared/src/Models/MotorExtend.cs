using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A motor that can be selected in a multi-axis list. Selecting or deselecting any instance
    /// raises the static MotorSelectedChangedEvent with that instance as sender.
    /// </summary>
    public class MotorExtend : INotifyPropertyChanged
    {
        private bool _isSelected;

        public static event EventHandler MotorSelectedChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public uint AxisNumber { get; set; }

        public bool IsConnected { get; set; }

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged();
                MotorSelectedChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            return AxisNumber.ToString();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
