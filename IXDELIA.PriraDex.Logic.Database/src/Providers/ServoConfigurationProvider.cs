/*
 * Reads a servo configuration through ServoConfigurationDataService by servo number. It also
 * reports whether the configuration file exists.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System;
    using Data.Sqlite.DataService;
    using Global.Shared.Models;
    using NLog;

    public static class ServoConfigurationProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static bool CheckIfDataExist(ServoNumber driverName)
        {
            return ServoConfigurationDataService.CheckIfFileExists(driverName);
        }

        public static ServoConfiguration GetServoConfiguration(ServoNumber servoNumber)
        {
            // Any exception is logged with the servo number and replaced by a new default
            // ServoConfiguration, so callers receive an object even when reading failed.
            try
            {
                return ServoConfigurationDataService.GetServoConfiguration(servoNumber);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot get servo configuration with servo number {0}.", servoNumber);
                return new ServoConfiguration();
            }
        }
    }
}
