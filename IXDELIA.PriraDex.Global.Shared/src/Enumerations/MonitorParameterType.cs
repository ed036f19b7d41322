/*
 * Monitor parameter categories; Io and IO are distinct members, valued 1 and 3.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    public enum MonitorParameterType
    {
        Data,
        Io,
        Command,
        IO
    }
}
