/*
 * Gives each PJOG profile parameter number a constant named after it, whose value equals the
 * digits of its name, so Pn146 holds 146.
 */
namespace IXDELIA.PriraDex.Operation
{
    /// <summary>
    /// Numbers (Parameter.PrimaryNo) of the parameters of a PJOG motion profile.
    /// </summary>
    public static class ParamAddress
    {
        /// <summary>
        /// The numbers fall in three runs: 146 to 148, 164 to 171 and 223 to 224.
        /// </summary>
        public const int Pn146 = 146;
        public const int Pn147 = 147;
        public const int Pn148 = 148;
        public const int Pn164 = 164;
        public const int Pn165 = 165;
        public const int Pn166 = 166;
        public const int Pn167 = 167;
        public const int Pn168 = 168;
        public const int Pn169 = 169;
        public const int Pn170 = 170;
        public const int Pn171 = 171;
        public const int Pn223 = 223;
        public const int Pn224 = 224;
    }
}
