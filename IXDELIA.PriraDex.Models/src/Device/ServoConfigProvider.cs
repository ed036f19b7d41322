using System;
using IXDELIA.PriraDex.Models.Enums;
using NLog;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Gives the configuration of a servo number: Configurations\&lt;ServoSeries&gt;.xml beside
    /// this assembly, found by the series part of the number.
    /// </summary>
    public class ServoConfigProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A series without a file, or a file that cannot be read, gives the built-in
        /// configuration; the failure is logged.
        /// </summary>
        public ServoConfig GetServoConfiguration(string servoNumber)
        {
            try
            {
                var series = (ServoSeries)int.Parse(servoNumber.Split('_')[0]);
                var path = Methods.GetServoConfigurationPath(series);
                if (path != null)
                {
                    return Methods.DeserializeXmlFileToObject<ServoConfig>(path);
                }
                return new ServoConfig { ServoSeries = series };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot get servo configuration with servo number {0}.", servoNumber);
                return new ServoConfig();
            }
        }
    }
}
