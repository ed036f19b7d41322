using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.OfflineServos
{
    /// <summary>
    /// A series and its sub-series (the model suffix, e.g. "AEA").
    /// </summary>
    public class OfflineServoConfig
    {
        public ServoSeries ServoSeries { get; set; }

        public List<OfflineSubSeriesConfig> SubSerieses { get; set; } = new List<OfflineSubSeriesConfig>();
    }

    /// <summary>
    /// A sub-series and the servo number of its tables; an STO variant may have its own number.
    /// </summary>
    public class OfflineSubSeriesConfig
    {
        public string SubSeries { get; set; }

        public ServoNumber ServoNumber { get; set; }

        public List<OfflineSTOConfig> STOs { get; set; } = new List<OfflineSTOConfig>();
    }

    public class OfflineSTOConfig
    {
        public string STOKey { get; set; }

        public ServoNumber ServoNumber { get; set; }
    }
}
