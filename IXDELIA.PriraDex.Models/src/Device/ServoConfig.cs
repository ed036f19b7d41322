using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Configuration of a drive series, read from Configurations\&lt;ServoSeries&gt;.xml. Anything
    /// the file leaves out keeps the value set here: the built-in address map, one motor and no
    /// commands.
    /// </summary>
    public class ServoConfig
    {
        public ServoSeries? ServoSeries { get; set; }

        public OldServoCommands OldServoCommands { get; set; } = new OldServoCommands();

        public MotorConfig MotorConfiguration { get; set; } = new MotorConfig();

        /// <summary>
        /// Commands of every link type; a servo keeps those of its own link after connecting.
        /// </summary>
        public List<ServoCommand> Commands { get; set; } = new List<ServoCommand>();
    }
}
