using System.Collections.Generic;

namespace IXDELIA.PriraDex.DataSource.Model
{
    /// <summary>
    /// A change of one parameter (by PrimaryNo and SubNo) for the drives of a supply voltage,
    /// power ratings and series; a condition left empty holds for every drive.
    /// </summary>
    public class ParameterUpdate : Parameter
    {
        public Enums.ParameterUpdateType? ParameterUpdateType { get; set; }
        public Enums.Voltage? Voltage { get; set; }
        public List<Enums.Power> Power { get; set; } = new List<Enums.Power>();
        public Enums.Series? Series { get; set; }
    }
}
