/*
 * CN1 pins selectable as a homing input, plus None and NOT_DEFINED_PORT; CN1_14 is 0.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    /// <summary>
    /// 回零模式
    /// </summary>
    public enum HomeInputPort
    {
        CN1_14,

        CN1_15,
        CN1_16,
        CN1_17,
        CN1_39,
        CN1_40,
        CN1_41,
        CN1_42,
        None,
        NOT_DEFINED_PORT
    }
}
