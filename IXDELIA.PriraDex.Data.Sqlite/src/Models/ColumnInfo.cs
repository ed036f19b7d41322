namespace IXDELIA.PriraDex.Data.Sqlite.Models
{
    /// <summary>
    /// One row of "PRAGMA table_info": only the column name is read.
    /// </summary>
    public class ColumnInfo
    {
        public string Name { get; set; }
    }
}
