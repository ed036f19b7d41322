/*
 * Keeps one static Authority value, readable and writable from anywhere in the process.
 */
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models
{
    public class GlobalVariables
    {
        public static Authority CurrentPageAuthority { get; set; }
    }
}
