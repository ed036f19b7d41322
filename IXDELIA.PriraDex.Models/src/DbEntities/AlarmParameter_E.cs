using System.ComponentModel.DataAnnotations;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// Row of an "AlarmParameter_&lt;servo number&gt;" table; the texts are resource keys.
    /// </summary>
    public class AlarmParameter_E
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Correction_Measures { get; set; }
    }
}
