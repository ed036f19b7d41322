/*
 * Selects the A or B area, numbered 1 and 2, not from 0.
 */
namespace IXDELIA.PriraDex.Advance.DataModels.Enumerations
{
    public enum BlackBoxAreaSelect
    {
        AArea = 1,
        BArea = 2
    }
}
