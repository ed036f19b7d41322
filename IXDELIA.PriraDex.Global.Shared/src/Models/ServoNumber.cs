using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// Identifies a drive model as series, sub-series and parameters version, written
    /// "series_subSeries_version" (for example "1_1001_3"). A number made from the series alone
    /// is written "1" until its sub-series or version is set. Parent drops the last part, so
    /// lookups can fall back from a model to its family: "1_1001_3", "1_1001", "1", then null.
    /// </summary>
    public class ServoNumber
    {
        private int? _subSeries;
        private int? _parametersVersion;

        /// <summary>
        /// For reading a saved number back from XML (saved parameter files).
        /// </summary>
        public ServoNumber()
        {
        }

        public ServoNumber(int series)
        {
            Series = (ServoSeries) series;
        }

        public ServoNumber(int series, int subSeries, int parametersVersion)
            : this(series)
        {
            _subSeries = subSeries;
            _parametersVersion = parametersVersion;
        }

        public ServoSeries Series { get; set; }

        public int SubSeries
        {
            get => _subSeries ?? 0;
            set => _subSeries = value;
        }

        public int ParametersVersion
        {
            get => _parametersVersion ?? 0;
            set => _parametersVersion = value;
        }

        public ServoNumber Parent
        {
            get
            {
                if (_parametersVersion.HasValue)
                {
                    return new ServoNumber((int) Series) { _subSeries = _subSeries ?? 0 };
                }

                return _subSeries.HasValue ? new ServoNumber((int) Series) : null;
            }
        }

        /// <summary>
        /// The sample period of the oscilloscope, in microseconds.
        /// </summary>
        public double GetSamplePeriod()
        {
            return 62.5;
        }

        public override string ToString()
        {
            var text = ((int) Series).ToString();
            if (_subSeries.HasValue || _parametersVersion.HasValue)
            {
                text += $"_{SubSeries}";
            }

            return _parametersVersion.HasValue ? $"{text}_{ParametersVersion}" : text;
        }
    }
}
