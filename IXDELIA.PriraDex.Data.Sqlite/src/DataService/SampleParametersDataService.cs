/*
 * Reads rows from the Oscilloscope table, or a servo-suffixed variant, through DataServiceBase.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    public class SampleParametersDataService : DataServiceBase
    {
        protected override string TableIdentifier => "Oscilloscope";
    }
}
