namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Uses the base serial read and write unchanged.
    /// </summary>
    public sealed class SerialInt32Command : SerialCommand<int>
    {
    }
}
