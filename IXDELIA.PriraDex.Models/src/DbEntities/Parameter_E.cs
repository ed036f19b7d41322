using System.ComponentModel.DataAnnotations;

namespace IXDELIA.PriraDex.Models.DbEntities
{
    /// <summary>
    /// Row of a "Parameter_&lt;servo number&gt;" table as the Ixdelia.Db.Orm client reads it: every
    /// property is a column, integers are SQLite INTEGER (long), enumerations are stored as names.
    /// </summary>
    public class Parameter_E
    {
        [Key]
        public long Id { get; set; }
        public long PrimaryNo { get; set; }
        public long? SubNo { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string Authority { get; set; }
        public long Address { get; set; }
        public long DefaultValue { get; set; }
        public long MinValue { get; set; }
        public long MaxValue { get; set; }
        public string Unit { get; set; }
        public long Property { get; set; }
        public string Name_zh_CN { get; set; }
        public string Description_zh_CN { get; set; }
    }
}
