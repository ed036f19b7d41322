namespace IXDELIA.PriraDex.Data.Sqlite.Models
{
    using Global.Shared.Attributes;

    /// <summary>
    /// An alarm row in its stored form: the alarm code (hexadecimal digits) and the resource keys
    /// of its texts.
    /// </summary>
    public class AlarmParameter
    {
        [DatabaseColumn]
        public int AId { get; set; }

        [DatabaseColumn]
        public string NameKey { get; set; }

        [DatabaseColumn]
        public string DescriptionKey { get; set; }

        [DatabaseColumn]
        public string MeasureKey { get; set; }

        [DatabaseColumn]
        public string RemarkKey { get; set; }
    }
}
