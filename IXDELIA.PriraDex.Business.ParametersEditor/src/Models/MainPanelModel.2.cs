using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Business.ParametersEditor.Annotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.ParametersEditor.Properties;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        #region constructor

        public MainPanelModel()
        {
            Parameters = new ObservableCollection<Parameter>();
            ParametersCache = new List<Dictionary<int, int?>>();

            // By default no filter hides entries: all differences and secondary parameters are
            // listed.
            ShowDifferenceOnly = false;
            ShowSecondaryParameters = true;
        }

        #endregion

        #region property
        private Motor _motor;
        private string _busyIndicatorHeader;
        private bool _isBusy;
        private double _progressValue;
        private bool _showDifferenceOnly;
        private bool _showSecondaryParameters;
        private string _searchKeyword;
        private string _servoName;
        private string _motorName;

        /// <summary>
        /// Read live from the current device on each get, with no change notice.
        /// </summary>
        public int CurrentDeviceAxisCount => Instances.CurrentDevice.Motors.Count;
        public bool NeedEnableEditor => Instances.CurrentDevice.ServoStatus == ServoStatus.Offline
                                        && Instances.CurrentAuthority != Authority.Normal;
        public bool NeedEnableSearch => Instances.CurrentDevice.ServoStatus == ServoStatus.Offline;
        // Notifying, as in MainPanelModel.cs: the names are set after the page has bound them.
        public string ServoName
        {
            get { return _servoName; }
            set
            {
                _servoName = value;
                OnPropertyChanged();
            }
        }
        public string MotorName
        {
            get { return _motorName; }
            set
            {
                _motorName = value;
                OnPropertyChanged();
            }
        }
        public string BusyIndicatorHeader
        {
            get { return _busyIndicatorHeader; }
            set
            {
                _busyIndicatorHeader = value;
                OnPropertyChanged();
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The instance is fixed after construction, so bindings stay attached. Refill it with
        /// Clear and Add rather than replacing it.
        /// </summary>
        public ObservableCollection<Parameter> Parameters { get; }
        public List<Dictionary<int, int?>> ParametersCache { get; private set; }
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }
        public bool ShowDifferenceOnly
        {
            get { return _showDifferenceOnly; }
            set
            {
                _showDifferenceOnly = value;
                OnPropertyChanged();
            }
        }
        public bool ShowSecondaryParameters
        {
            get { return _showSecondaryParameters; }
            set
            {
                _showSecondaryParameters = value;
                OnPropertyChanged();
            }
        }
        public Motor Motor
        {
            // Never returns null. While unset, each read returns a different new Motor, so nothing
            // set on that object is kept.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }
        public string SearchKeyword
        {
            get { return _searchKeyword; }
            set
            {
                _searchKeyword = value;
                OnPropertyChanged();
            }
        }
        public string ResetToDefaultToolTip
        {
            get
            {
                // Recomputed on every read, and no change notice is raised for it. Any status
                // other than Online, not just Offline, selects the offline text.
                if (Instances.CurrentDevice.ServoStatus != ServoStatus.Online)
                    return Resources.ResetToDefaultToolTipOffline;

                return Resources.ResetToDefaultToolTipOnline;
            }
        }
        #endregion
        
        #region event

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName]string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
