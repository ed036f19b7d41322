using System;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Annotations
{
    /// <summary>
    /// Specify how symbol (class, method or property) is used in the code (read, written or instantiated),
    /// so it can be marked as used even if farther usage peeking is not succeeded
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// By default:
        /// Class / Interface / Enum / Method /Property is implicitly instantiated / read / assigned 
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Member or type is read from the code
        /// </summary>
        Access = 1,

        /// <summary>
        /// Property value is assigned in the code or field is implicitly assigned in the constructor
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Class type is instantiated with a constructor with a known signature (() or (System.Collections.Generic.IEnumerable))
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Class / Interface type is instantiated and no fixed constructor signature (like default constructors) is known
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
