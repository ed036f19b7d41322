/*
 * Direction of a datagram: Receive (0) or Send (1).
 */
namespace IXDELIA.PriraDex.Models.Enums
{
    public enum DatagramType
    {
        Receive,
        Send
    }
}
