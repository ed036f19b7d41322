namespace IXDELIA.PriraDex.Data.Sqlite.TraceModels
{
    /// <summary>
    /// The name and unit of each recorded channel. The text "NULL" marks a channel that was not
    /// recorded, and is what a channel left unset holds.
    /// </summary>
    public class TraceSampleTypeTable
    {
        public string Channel1Name { get; set; } = "NULL";

        public string Channel2Name { get; set; } = "NULL";

        public string Channel3Name { get; set; } = "NULL";

        public string Channel4Name { get; set; } = "NULL";

        public string Channel1Unit { get; set; } = "NULL";

        public string Channel2Unit { get; set; } = "NULL";

        public string Channel3Unit { get; set; } = "NULL";

        public string Channel4Unit { get; set; } = "NULL";
    }
}
