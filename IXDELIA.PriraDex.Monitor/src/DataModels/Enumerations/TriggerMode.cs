/*
 * Trigger choices: values run 0 to 3, then 5, 7 and 8, so no member has 4 or 6.
 */
namespace IXDELIA.PriraDex.Monitor.DataModels.Enumerations
{
    public enum TriggerMode
    {
        None,
        RisingEdge,
        FallingEdge,
        TriggerWhenUpdate,
        TriggerWhenError = 5,
        LargerThanThreshold = 7,
        LessThanThreshold
    }
}
