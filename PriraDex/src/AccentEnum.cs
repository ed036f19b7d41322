/*
 * Lists the selectable accent colors as integer enum members, numbered explicitly from 0 to 22,
 * with the last four members taking the values that follow.
 */
namespace PriraDex
{
    /// <summary>
    /// Enum representing the Accent.
    /// Add new Accent here.
    /// </summary>
    public enum AccentEnum
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        Purple = 3,
        Orange = 4,
        Lime = 5,
        Emerald = 6,
        Teal = 7,
        Cyan = 8,
        Cobalt = 9,
        Indigo = 10,
        Violet = 11,
        Pink = 12,
        Magenta = 13,
        Crimson = 14,
        Amber = 15,
        Yellow = 16,
        Brown = 17,
        Olive = 18,
        Steel = 19,
        Mauve = 20,
        Taupe = 21,
        Sienna = 22,
        /// <summary>
        /// Members without an initializer continue from Sienna = 22, so WordBlue is 23, IXDELIABlue
        /// 24, MATLABBlue 25 and LightLavender 26.
        /// </summary>
        WordBlue,
        IXDELIABlue,
        MATLABBlue,
        LightLavender,
    }
}
