namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    /// <summary>
    /// Reads datagram decoder rows from "DatagramDecoder", or "DatagramDecoder_&lt;model&gt;" with fallback to parent
    /// models.
    /// </summary>
    public class DatagramDecoderDataService : DataServiceBase
    {
        protected override string TableIdentifier => "DatagramDecoder";
    }
}
