namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Di and Do keep the numbering of the earlier version and are the text stored in the pin
    /// tables; the others are the names the pages use.
    /// </summary>
    public enum IoConfigType
    {
        Di,
        Do,
        Input,
        Output,
        Ai,
        SeriesConfig
    }
}
