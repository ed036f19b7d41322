/*
 * Locates and deserializes a servo's XML configuration from the Configurations folder under the
 * current directory. It uses Configuration_{servo}.xml, or else the nearest ancestor's file
 * reached through Parent. GetServoConfiguration first confirms that some level has a file,
 * throwing FileNotFoundException otherwise. It then walks the chain again to obtain the path it
 * reads.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    using System.IO;
    using Global.Shared;
    using Global.Shared.Models;

    public static class ServoConfigurationDataService
    {
        private static string TableIdentifier => "Configuration";

        /// <summary>
        /// A null servoNumber returns false at once, so Configuration.xml alone is never checked
        /// here.
        /// </summary>
        public static bool CheckIfFileExists(ServoNumber servoNumber)
        {
            while (servoNumber != null)
            {
                if (CheckIfFileExistsExactly(servoNumber))
                {
                    return true;
                }

                servoNumber = servoNumber.Parent;
            }

            return false;
        }

        private static bool CheckIfFileExistsExactly(ServoNumber servoNumber)
        {
            return File.Exists(ServoNameToFilePathExactly(servoNumber));
        }

        private static string ServoNameToFilePathExactly(ServoNumber servoNumber)
        {
            // A null ServoNumber, or one whose text is empty, maps to Configuration.xml.
            var tableName = string.IsNullOrEmpty(servoNumber?.ToString())
                ? TableIdentifier
                : $"{TableIdentifier}_{servoNumber}";

            tableName += ".xml";

            // A null current directory makes Path.Combine throw ArgumentNullException.
            return Path.Combine(Methods.GetCurrentDirectory(), "Configurations", tableName);
        }

        public static ServoConfiguration GetServoConfiguration(ServoNumber servoNumber)
        {
            if (!CheckIfFileExists(servoNumber))
            {
                throw new FileNotFoundException();
            }

            return Methods.DeserializeXmlFileToObject<ServoConfiguration>(ServoNameToFilePath(servoNumber));
        }

        private static string ServoNameToFilePath(ServoNumber servoNumber)
        {
            while (servoNumber != null)
            {
                if (CheckIfFileExistsExactly(servoNumber))
                {
                    return ServoNameToFilePathExactly(servoNumber);
                }

                servoNumber = servoNumber.Parent;
            }

            return string.Empty;
        }
    }
}
