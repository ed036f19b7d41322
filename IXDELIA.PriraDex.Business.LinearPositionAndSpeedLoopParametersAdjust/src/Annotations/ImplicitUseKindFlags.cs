using System;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Annotations
{
    /// <summary>
    ///   Specify what is expected to be implicitly used -
    ///   that is, type member or its container.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature, giving 7
        /// (1 | 2 | 4). It names members declared below it, which C# allows for enum constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        ///   Indicates implicit instantiation of a type with fixed constructor signature.
        ///   That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
