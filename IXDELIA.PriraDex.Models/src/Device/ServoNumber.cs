using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Number of a drive model as the drive reports it: series, sub-series and parameter-table
    /// version. Its text "series_sub_version" (e.g. "10_1_1") keys every configuration, table and
    /// file of the model.
    /// </summary>
    public class ServoNumber
    {
        public ServoNumber()
        {
        }

        public ServoNumber(int series, int subSeries, int parametersVersion)
        {
            Series = (ServoSeries)series;
            SubSeries = subSeries;
            ParametersVersion = parametersVersion;
        }

        public ServoSeries? Series { get; set; }

        public int SubSeries { get; set; }

        public int ParametersVersion { get; set; }

        public override string ToString()
        {
            return $"{(int)(Series ?? 0)}_{SubSeries}_{ParametersVersion}";
        }
    }
}
