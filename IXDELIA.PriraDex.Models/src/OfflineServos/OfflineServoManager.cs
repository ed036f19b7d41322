/*
 * Builds a fixed list of offline drive models for each instance. Each Series call turns tuples of
 * a model suffix and the three parts of a servo number into one series entry, and leaves its STO
 * list empty.
 */
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.OfflineServos
{
    /// <summary>
    /// The models OfflineServo knows by name: series and model suffix to servo number.
    /// </summary>
    public class OfflineServoManager : IOfflineServoManager
    {
        /// <summary>
        /// For example, ("AMA", 10, 2, 1) under ED3L becomes the sub-series AMA, whose ServoNumber
        /// prints as "10_2_1".
        /// </summary>
        public List<OfflineServoConfig> Configs { get; } = new List<OfflineServoConfig>
        {
            Series(ServoSeries.ED3S, ("AEA", 2, 1, 1), ("AMA", 2, 4, 1)),
            Series(ServoSeries.ED3L, ("AEA", 10, 1, 1), ("AMA", 10, 2, 1), ("AEC", 10, 3, 1), ("APA", 10, 4, 1), ("AMC", 10, 5, 1)),
            Series(ServoSeries.ED3LM, ("AEA", 11, 1, 1), ("AMA", 11, 2, 1), ("AEC", 11, 3, 1), ("AMC", 11, 4, 1)),
            Series(ServoSeries.ED5E, ("AEA", 5, 1, 256))
        };

        /// <summary>
        /// Each ServoNumber takes its series from the tuple's series field; servoSeries only labels
        /// the entry.
        /// </summary>
        private static OfflineServoConfig Series(ServoSeries servoSeries, params (string subSeries, int series, int sub, int version)[] subSerieses)
        {
            return new OfflineServoConfig
            {
                ServoSeries = servoSeries,
                SubSerieses = subSerieses.Select(s => new OfflineSubSeriesConfig
                {
                    SubSeries = s.subSeries,
                    ServoNumber = new ServoNumber(s.series, s.sub, s.version)
                }).ToList()
            };
        }
    }
}
