using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Device.Models
{
    /// <summary>
    /// The features of the drive in use. Each change of the drive sets ServoFeatures anew, so the
    /// tree also reads the drive's motors again then.
    /// </summary>
    public class FeaturesTreeModel : INotifyPropertyChanged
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
                OnPropertyChanged(nameof(Motors));
            }
        }

        public List<Motor> Motors => CurrentDevice.Motors;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
