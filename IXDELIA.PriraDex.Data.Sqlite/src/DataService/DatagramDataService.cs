namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    /// <summary>
    /// Reads datagram rows from "Datagram", or "Datagram_&lt;model&gt;" with fallback to parent
    /// models.
    /// </summary>
    public class DatagramDataService : DataServiceBase
    {
        protected override string TableIdentifier => "Datagram";
    }
}
