/*
 * Defines an XML-serializable set of motor parameters: a root object holding a motor type, a
 * version string and a list of parameter entries, where each entry has a number, name, value,
 * unit, visibility flag and rate. Both classes raise PropertyChanged from most setters so bound
 * views refresh on edits. Unit, Rate and the Parameters collection are plain auto-properties and
 * raise no change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Advance.DataModels.MotorParameter
{
    [XmlRoot]
    public class MotorParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The collection starts empty, so a freshly constructed object serializes an empty array
        /// rather than a missing one, and callers can add entries without a null check.
        /// </summary>
        public MotorParameters()
        {
            Parameters = new ObservableCollection<MotorParameter>
            {

            };
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so the element is written even when the
        /// value was never set.
        /// </summary>
        private string _motorType = "";

        [XmlElement]
        public string MotorType
        {
            get => _motorType;
            set
            {
                _motorType = value;
                OnPropertyChanged();
            }
        }

        private string _version = "";

        [XmlElement]
        public string Version
        {
            get => _version;
            set { _version = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the whole collection raises no PropertyChanged. Only adds and removes inside
        /// the current collection notify, through ObservableCollection's own CollectionChanged.
        /// </summary>
        [XmlArray]
        public ObservableCollection<MotorParameter> Parameters { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter can call this
        /// without arguments. The null-conditional call makes it a no-op when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [XmlRoot]
    public class MotorParameter : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored as a plain int; the serializer writes 0 when it is unset.
        /// </summary>
        private int _primaryNo;
        [XmlElement]
        public int PrimaryNo
        {
            get => _primaryNo;
            set
            {
                _primaryNo = value;
                OnPropertyChanged();
            }
        }

        private string _name;

        [XmlElement]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        private float _value;

        [XmlElement]
        public float Value
        {
            get => _value;
            set
            {
                _value = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike Name and Value, changes here are not announced, so a bound view only sees a new
        /// unit after re-reading the object.
        /// </summary>
        [XmlElement]
        public string Unit { get; set; }

        private bool _visible;

        [XmlElement]
        public bool Visible
        {
            get => _visible;
            set { _visible = value;
                OnPropertyChanged();
            }
        }

        [XmlElement]
        public int Rate { get; set; }

        private string _description;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
