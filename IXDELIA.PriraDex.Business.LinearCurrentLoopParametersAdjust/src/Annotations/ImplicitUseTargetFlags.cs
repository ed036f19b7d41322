using System;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Annotations
{
    /// <summary>
    /// Specify what is considered used implicitly when marked with an implicit-use attribute.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Only the entity marked with attribute is considered used</summary>
        Default = Itself,

        /// <summary>Entity marked with attribute is considered used</summary>
        Itself = 1,

        /// <summary>Entity's members are considered used</summary>
        Members = 2,

        /// <summary>Entity and its members will be considered as used from marked code blocks.</summary>
        WithMembers = Itself | Members
    }
}
