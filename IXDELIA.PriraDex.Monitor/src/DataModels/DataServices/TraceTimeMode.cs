/*
 * Trace durations with explicit, non-consecutive values; code that casts or stores them must use
 * these numbers, not positions.
 */
namespace IXDELIA.PriraDex.Monitor.DataModels.DataServices
{
    public enum TraceTimeMode
    {
        OneMinute = 1,

        TwoMinute = 2,

        FiveMinute = 3,

        TenMinute = 4,

        FiveHour = 300,

        TenHour = 600,

        Continuously = 5000
    }
}
