using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A row of the IoConfig table: one input or output signal a pin can be assigned to.
    /// </summary>
    public class IOParameter
    {
        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public IoConfigType Type { get; set; }
    }
}
