using System.ComponentModel.DataAnnotations;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// Row of an "IOParameter_&lt;servo number&gt;" table; Type is "Di" or "Do".
    /// </summary>
    public class IOParameter_E
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
