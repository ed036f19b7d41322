namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Di and Do keep the numbering of the earlier version and are the text stored in the pin
    /// tables; Input and Output are the names the signal pages use for them.
    /// </summary>
    public enum IoConfigType
    {
        Di,
        Do,
        Ai,
        SeriesConfig,
        Input = Di,
        Output = Do
    }
}
