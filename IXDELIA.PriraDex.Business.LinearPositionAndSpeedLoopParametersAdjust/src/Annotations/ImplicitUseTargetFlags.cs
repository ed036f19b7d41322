using System;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Annotations
{
    /// <summary>
    ///   Specify what is expected to be implicitly used -
    ///   that is, type member or it's container.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default and Itself share the value 1, so Enum.ToString may show either name.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>
        /// Members of entity marked with attribute are considered used.
        /// </summary>
        Members = 2,

        /// <summary>
        /// WithMembers is 3 (1 | 2).
        /// </summary>
        WithMembers = Itself | Members
    }
}
