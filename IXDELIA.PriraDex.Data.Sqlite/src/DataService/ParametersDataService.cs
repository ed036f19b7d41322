/*
 * Reads rows from the Parameters table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class ParametersDataService : DataServiceBase
    {
        protected override string TableIdentifier => "Parameters";
    }
}
