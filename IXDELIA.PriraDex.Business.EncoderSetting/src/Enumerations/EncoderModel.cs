/*
 * Maps each encoder-model setting to its number and attaches to each member a localized display
 * name taken from the project resources, which the encoder setting screen reads to build its list
 * of choices.
 */
using IXDELIA.PriraDex.Business.EncoderSetting.Properties;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.EncoderSetting.Enumerations
{
    public enum EncoderModel
    {
        [LocalizableEnumName(typeof(Resources), nameof(Resources.ZeroReservedForFactoryUsing))]
        ZeroReservedForFactoryUsing,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.OneReservedForFactoryUsing))]
        OneReservedForFactoryUsing,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.TwoReservedForFactoryUsing))]
        TwoReservedForFactoryUsing,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.SeventeenBitAbsoluteEncoder))]
        SeventeenBitAbsoluteEncoder,
        /// <summary>
        /// The numbering skips 4, so Resolver is 5 and the members after it continue as 6, 7 and 8.
        /// </summary>
        [LocalizableEnumName(typeof(Resources), nameof(Resources.Resolver))]
        Resolver = 5,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.WireSavingIncrementalEncoder))]
        WireSavingIncrementalEncoder,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.TwentyBitAbsoluteEncoder))]
        TwentyBitAbsoluteEncoder,
        [LocalizableEnumName(typeof(Resources), nameof(Resources.TwentyIncrementalEncoder))]
        TwentyIncrementalEncoder,
        /// <summary>
        /// Set explicitly to 14, so 9 through 13 match no member.
        /// </summary>
        [LocalizableEnumName(typeof(Resources), nameof(Resources.TwentyThreeBitEncoder))]
        TwentyThreeBitEncoder = 14
    }
}
