/*
 * User authority levels with implicit values, Common 0 through Factory 7.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    public enum Authority
    {
        Common,
        Advanced,
        Developer,
        Guest,
        Adjuster,
        Normal,
        Primary,
        Factory
    }
}
