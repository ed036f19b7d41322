/*
 * Reverse-direction states with implicit values from Normal 0 to Reversed 5.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    public enum ReverseState
    {
        Normal,
        Reverse,
        None,
        Yes,
        No,
        Reversed
    }
}
