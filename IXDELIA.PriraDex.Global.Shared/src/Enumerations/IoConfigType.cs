/*
 * Three I/O configuration kinds, Di, Do and DOCommandAssign, valued 0 to 2.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    public enum IoConfigType
    {
        Di,
        Do,
        DOCommandAssign
    }
}
