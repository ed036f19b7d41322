namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Overrun signal, bits 0 and 1 of the status register 0xF01, so values 0 to 3.
    /// </summary>
    public enum OverrunSignal
    {
        None = 0
    }
}
