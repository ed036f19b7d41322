namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    /// <summary>
    /// Reads black box oscilloscope channel rows from "BlackBoxOscilloscope", or "BlackBoxOscilloscope_&lt;model&gt;" with fallback to parent
    /// models.
    /// </summary>
    public class BlackBoxOscilloscopeDataService : DataServiceBase
    {
        protected override string TableIdentifier => "BlackBoxOscilloscope";
    }
}
