using System.ComponentModel.DataAnnotations;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// Row of a "PinParameter_&lt;servo number&gt;" table; Type is "Di" or "Do".
    /// </summary>
    public class PinParameter_E
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public long PrimaryNo { get; set; }
        public long SubNo { get; set; }
        public string Type { get; set; }
        public long StatePrimaryNo { get; set; }
        public long StateSubNo { get; set; }
    }
}
