/*
 * Reads rows from the IoConfig table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class IODataService : DataServiceBase
    {
        protected override string TableIdentifier => "IoConfig";
    }
}
