/*
 * Builds the XML-serializable record of a parameters file. CreateSavedParameters keeps the
 * top-level parameters that have an edited value as address/value pairs, and stores them with the
 * servo number, motor, servo name and the current format version.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// A parameters data file (*.esv3pa): the drive, motor and edited value of each top-level
    /// parameter.
    /// </summary>
    [XmlRoot]
    public class SavedParameters
    {
        /// <summary>
        /// Stamped into VersionNumber of each record that CreateSavedParameters makes.
        /// </summary>
        private const int CurrentVersionNumber = 1;

        [XmlArray]
        public List<ParameterValue> ParameterValues { get; set; }

        [XmlElement]
        public ServoNumber ServoNumber { get; set; }

        [XmlElement]
        public int VersionNumber { get; set; }

        [XmlElement]
        public Motor Motor { get; set; }

        [XmlElement]
        public string ServoName { get; set; }

        /// <summary>
        /// Only top-level parameters with an edited value are saved.
        /// </summary>
        public static SavedParameters CreateSavedParameters(ServoNumber servoNumber, Motor motor, IEnumerable<Parameter> parameters, string servoName)
        {
            // Stays empty rather than null when no parameter qualifies, so ParameterValues is
            // always set.
            var list = new List<ParameterValue>();
            foreach (var p in parameters)
            {
                // A non-null SubNo marks a sub-parameter, and a null EditValue means the parameter
                // was not edited; either one skips it. For example, SubNo null with EditValue 300
                // at address 5 saves the pair (5, 300).
                if (p.SubNo == null && p.EditValue != null)
                {
                    list.Add(new ParameterValue { Address = p.Address, Value = p.EditValue.Value });
                }
            }

            return new SavedParameters
            {
                ServoName = servoName,
                ServoNumber = servoNumber,
                Motor = motor,
                VersionNumber = CurrentVersionNumber,
                ParameterValues = list
            };
        }
    }
}
