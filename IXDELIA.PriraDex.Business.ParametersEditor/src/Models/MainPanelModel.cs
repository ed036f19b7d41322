/*
 * Holds the bindable state of the parameters editor panel: the selected motor, the servo and motor
 * display names, the busy indicator with its progress, the two filter switches and the search
 * keyword. Each of these setters stores the value and raises PropertyChanged through the
 * overridden OnPropertyChanged. Parameters is the list the editor shows and edits. ParametersCache
 * is a list of single-key dictionaries, one per address, holding the last value known to be read,
 * written, imported or saved. The view model compares that cache against the edit values to find
 * unsaved changes. The device-dependent properties are computed from Instances on every read and
 * raise no notification of their own.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Business.ParametersEditor.Properties;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Annotations;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// Model class of MainPanelViewModel
    /// </summary>
    public class MainPanelModel : NotifyPropertyChangedBase
    {
        private Motor _motor;
        private string _servoName;
        private string _motorName;
        private string _busyIndicatorHeader;
        private bool _isBusy;
        private double _progressValue;
        private bool _showDifferenceOnly;
        private bool _showSecondaryParameters;
        private string _searchKeyword;

        public MainPanelModel()
        {
            // Both collections are created only here and have private setters, so other code can
            // change their contents but cannot replace them.
            Parameters = new ObservableCollection<Parameter>();
            ParametersCache = new List<Dictionary<int, int?>>();

            // These defaults are the same values that the view model's Reset restores.
            ShowDifferenceOnly = false;
            ShowSecondaryParameters = true;
        }

        public Motor Motor
        {
            // When no motor has been set, the getter returns a new Motor that is not stored.
            // Callers such as Motor.AxisNumber get a usable object, but each read before the first
            // set yields a different instance.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from the shared current device on every access.
        /// </summary>
        public int CurrentDeviceAxisCount => Instances.CurrentDevice.Motors.Count;

        /// <summary>
        /// Editing is enabled only when the servo is Offline and the current authority is anything
        /// other than Normal.
        /// </summary>
        public bool NeedEnableEditor => Instances.CurrentDevice.ServoStatus == ServoStatus.Offline
                                        && Instances.CurrentAuthority != Authority.Normal;

        public bool NeedEnableSearch => Instances.CurrentDevice.ServoStatus == ServoStatus.Offline;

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
                // Any status other than Online, including Disconnected, selects the offline
                // tooltip text.
                if (Instances.CurrentDevice.ServoStatus != ServoStatus.Online)
                    return Resources.ResetToDefaultToolTipOffline;

                return Resources.ResetToDefaultToolTipOnline;
            }
        }

        /// <summary>
        /// Gets the current parameters.
        /// </summary>
        public ObservableCollection<Parameter> Parameters { get; private set; }

        /// <summary>
        /// Gets the original parameters, which only has effective edit parameters.
        /// </summary>
        public List<Dictionary<int, int?>> ParametersCache { get; private set; }

        /// <summary>
        /// PropertyChanged event to be triggered.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Provide a method to invoke PropertyChanged event implicitly.
        /// </summary>
        /// <param name="propertyName">Wherever this argument passed or not doesn't lead to any compile errors, 
        /// . If it's omitted, the name of calling property from which this method is invoked inside will be prefilled implicitly.</param>
        [NotifyPropertyChangedInvocator]
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Because the event is overridden here, the delegate passed to Helper is this class's
            // own PropertyChanged field.
            Helper.OnPropertyChanged(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
