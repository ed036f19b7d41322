/*
 * Reads rows from the Monitor table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class MonitorParameterDataService : DataServiceBase
    {
        protected override string TableIdentifier => "Monitor";
    }
}
