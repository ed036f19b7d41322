/*
 * Five series letters, numbered 0 to 4 in declaration order.
 */
namespace IXDELIA.PriraDex.DataSource.Enums
{
    public enum Series
    {
        F,
        E,
        H,
        M,
        P
    }
}
