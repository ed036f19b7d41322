/*
 * USB command for a 32-bit register, using the base address-based calls unchanged.
 */
namespace IXDELIA.PriraDex.Models.Communicate
{
    public sealed class USBInt32Command : USBCommand<int>
    {
    }
}
