namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Moves a register address of axis 0 to the same register of the given axis.
    /// </summary>
    public interface IAxisOffsetProvider
    {
        uint OffsetAddress(IServo servo, uint rowAddress, IAxis axis);
    }
}
