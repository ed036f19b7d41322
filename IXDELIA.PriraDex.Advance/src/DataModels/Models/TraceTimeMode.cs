/*
 * Trace length choices whose values are codes, e.g. FiveMinute is 3.
 */
namespace IXDELIA.PriraDex.Advance.DataModels.Models
{
    public enum TraceTimeMode
    {
        OneMinute=1,
        TwoMinute=2,
        FiveMinute=3,
        TenMinute=4,
        FiveHour=300,
        TenHour=600,
        Continuously=5000
    }
}
