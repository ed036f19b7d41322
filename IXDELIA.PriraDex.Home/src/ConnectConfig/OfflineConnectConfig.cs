using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.OfflineServos;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    /// <summary>
    /// The drive model an offline servo is made of: series, sub-series, power and STO variant.
    /// The series and sub-series come from the offline servo manager; choosing a series offers
    /// its sub-series, choosing a sub-series its STO variants, and each list starts at its first
    /// entry (no STO variant when it has none).
    /// </summary>
    public class OfflineConnectConfig : BindableBase
    {
        private readonly IOfflineServoManager _offlineServoManager;
        private ServoSeries _selectedServoSeries;
        private List<string> _subSerieses = new List<string>();
        private string _selectedSubSeries;
        private KeyValuePair<string, string> _selectedPower;
        private List<string> _stos = new List<string>();
        private string _selectedSTO;

        public OfflineConnectConfig(IOfflineServoManager offlineServoManager)
        {
            _offlineServoManager = offlineServoManager;
            SelectedServoSeries = ServoSerieses.First();
            SelectedPower = Powers.First();
        }

        public ISettingsService SettingsService { get; set; }

        public List<ServoSeries> ServoSerieses => _offlineServoManager.Configs.Select(c => c.ServoSeries).ToList();

        public ServoSeries SelectedServoSeries
        {
            get { return _selectedServoSeries; }
            set
            {
                SetProperty(ref _selectedServoSeries, value);
                SubSerieses = _offlineServoManager.Configs.First(c => c.ServoSeries == value).SubSerieses.Select(s => s.SubSeries).ToList();
                SelectedSubSeries = SubSerieses.FirstOrDefault();
            }
        }

        public List<string> SubSerieses
        {
            get { return _subSerieses; }
            private set { SetProperty(ref _subSerieses, value); }
        }

        public string SelectedSubSeries
        {
            get { return _selectedSubSeries; }
            set
            {
                SetProperty(ref _selectedSubSeries, value);
                var subSeries = _offlineServoManager.Configs.First(c => c.ServoSeries == SelectedServoSeries).SubSerieses.FirstOrDefault(s => s.SubSeries == value);
                STOs = subSeries?.STOs.Select(s => s.STOKey).ToList() ?? new List<string>();
                SelectedSTO = STOs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Rated power shown, and its code in the model name ("04" in "ED3L-04AEA").
        /// </summary>
        public Dictionary<string, string> Powers { get; } = new Dictionary<string, string>
        {
            { "100W", "01" },
            { "200W", "02" },
            { "400W", "04" },
            { "750W", "08" },
            { "1kW", "10" }
        };

        public KeyValuePair<string, string> SelectedPower
        {
            get { return _selectedPower; }
            set { SetProperty(ref _selectedPower, value); }
        }

        public List<string> STOs
        {
            get { return _stos; }
            private set { SetProperty(ref _stos, value); }
        }

        public string SelectedSTO
        {
            get { return _selectedSTO; }
            set { SetProperty(ref _selectedSTO, value); }
        }
    }
}
