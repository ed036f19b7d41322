/*
 * Selectable oscilloscope signals, numbered implicitly in declaration order from SpeedFeedback = 0
 * to SettingPulseCounter = 16; reordering shifts every later value.
 */
namespace IXDELIA.PriraDex.Monitor.DataModels.Enumerations
{
    public enum OscilloscopeParametersEnum
    {
        SpeedFeedback,
        SpeedSetting,
        InternalTorqueRefrence,
        InputTorqueReference,
        Iu,
        Iv,
        Idr,
        Id,
        Iqr,
        Iq,
        Ud,
        Uq,
        SpeedFeedback0Dot1RPerMin,
        SpeedSetting0Dot1RPerMin,
        PresentLocation,
        ErrorPulseCounter,
        SettingPulseCounter
    }
}
