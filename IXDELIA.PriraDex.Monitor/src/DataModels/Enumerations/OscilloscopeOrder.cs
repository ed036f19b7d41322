namespace IXDELIA.PriraDex.Monitor.DataModels.Enumerations
{
    /// <summary>
    /// The value written to the oscilloscope's start/stop register: 1 starts sampling, 0 stops it.
    /// </summary>
    public enum OscilloscopeOrder
    {
        No = 0,
        Yes = 1
    }
}
