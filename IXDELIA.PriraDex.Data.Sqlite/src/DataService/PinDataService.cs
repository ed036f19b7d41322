/*
 * Reads rows from the PinConfig table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class PinDataService : DataServiceBase
    {
        protected override string TableIdentifier => "PinConfig";
    }
}
