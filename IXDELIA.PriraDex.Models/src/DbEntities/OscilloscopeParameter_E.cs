using System.ComponentModel.DataAnnotations;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// Row of an "OscilloscopeParameter_&lt;servo number&gt;" table, with the columns the upgrade
    /// renames.
    /// </summary>
    public class OscilloscopeParameter_E
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
