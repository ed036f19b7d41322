using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// The features of the drive in use, which decide the tool bar buttons available.
    /// </summary>
    public class ToolBarModel : INotifyPropertyChanged
    {
        private ServoFeatures _servoFeatures;

        public event PropertyChangedEventHandler PropertyChanged;

        public ServoFeatures ServoFeatures
        {
            get { return _servoFeatures; }
            set
            {
                _servoFeatures = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
