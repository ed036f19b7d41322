using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// An input or output pin of the PinConfig table, a column of the signal allocation grid:
    /// PrimaryNo.SubNo is the digit that assigns its signal, StatePrimaryNo.StateSubNo the bit of
    /// its active state.
    /// </summary>
    public class PinParameter
    {
        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int SubNo { get; set; }

        [DatabaseColumn]
        public IoConfigType Type { get; set; }

        public int AxisNumber { get; set; }

        [DatabaseColumn]
        public int StatePrimaryNo { get; set; }

        [DatabaseColumn]
        public int StateSubNo { get; set; }
    }
}
