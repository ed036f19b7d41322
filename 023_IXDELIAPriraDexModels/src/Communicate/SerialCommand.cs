namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Serial command addressed by a 16-bit register address.
    /// </summary>
    public abstract class SerialCommand<T> : ServoCommand<T>
    {
        public ushort Address { get; set; }
    }
}
