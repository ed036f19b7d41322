/*
 * Lists seventeen selectable parameters, numbered implicitly from 0. Each one is tagged through
 * LocalizableEnumName with a Properties.Resources key spelled exactly like its own member name.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Enumerations
{
    /// <summary>
    /// Only SpeedFeedback has an explicit value, and each later member counts up by one, so Iu is
    /// 4, SpeedFeedback0Dot1RPerMin is 12 and SettingPulseCounter is 16.
    /// </summary>
    public enum OscilloscopeParametersEnum
    {
        [LocalizableEnumName(typeof(Properties.Resources), "SpeedFeedback")]
        SpeedFeedback = 0,
        [LocalizableEnumName(typeof(Properties.Resources), "SpeedSetting")]
        SpeedSetting,
        [LocalizableEnumName(typeof(Properties.Resources), "InternalTorqueRefrence")]
        InternalTorqueRefrence,
        [LocalizableEnumName(typeof(Properties.Resources), "InputTorqueReference")]
        InputTorqueReference,
        [LocalizableEnumName(typeof(Properties.Resources), "Iu")]
        Iu,
        [LocalizableEnumName(typeof(Properties.Resources), "Iv")]
        Iv,
        [LocalizableEnumName(typeof(Properties.Resources), "Idr")]
        Idr,
        [LocalizableEnumName(typeof(Properties.Resources), "Id")]
        Id,
        [LocalizableEnumName(typeof(Properties.Resources), "Iqr")]
        Iqr,
        [LocalizableEnumName(typeof(Properties.Resources), "Iq")]
        Iq,
        [LocalizableEnumName(typeof(Properties.Resources), "Ud")]
        Ud,
        [LocalizableEnumName(typeof(Properties.Resources), "Uq")]
        Uq,
        /// <summary>
        /// Inserting or reordering a member shifts the numeric value of every member after it,
        /// which matters wherever these values are kept or compared as integers.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "SpeedFeedback0Dot1RPerMin")]
        SpeedFeedback0Dot1RPerMin,
        [LocalizableEnumName(typeof(Properties.Resources), "SpeedSetting0Dot1RPerMin")]
        SpeedSetting0Dot1RPerMin,
        [LocalizableEnumName(typeof(Properties.Resources), "PresentLocation")]
        PresentLocation,
        [LocalizableEnumName(typeof(Properties.Resources), "ErrorPulseCounter")]
        ErrorPulseCounter,
        [LocalizableEnumName(typeof(Properties.Resources), "SettingPulseCounter")]
        SettingPulseCounter
    }
}
