/*
 * Each group value is a distinct single bit, from 0x01 to 0x20.
 */
namespace IXDELIA.PriraDex.Functions.ViewModels
{
  public enum Group { G111 = 0x01, G1 = 0x02, G3 = 0x04, G102 = 0x08, G105 = 0x10, G750 = 0x20, }
}
