/*
 * Reads rows from the Alarm table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class AlarmDataService : DataServiceBase
    {
        protected override string TableIdentifier => "Alarm";
    }
}
