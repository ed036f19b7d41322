/*
 * Plain settings object: an unsigned address offset and a count that defaults to one.
 */
namespace IXDELIA.PriraDex.Models.Device
{
    public class MotorConfig
    {
        public uint AddressOffset { get; set; }
        public uint Count { get; set; } = 1;
    }
}
