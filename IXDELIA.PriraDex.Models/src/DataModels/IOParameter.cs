using IXDELIA.PriraDex.Models.Attributes;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// An IO signal of the IoConfig table, a row of the signal allocation grid.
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
