/*
 * Describes one pin entry by id, primary and sub number, name and IO configuration type, with
 * every property marked DatabaseColumn.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    public class PinParameter
    {
        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public int PrimaryNo { get; set; }

        [DatabaseColumn]
        public int SubNo { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public IoConfigType Type { get; set; }
    }
}
