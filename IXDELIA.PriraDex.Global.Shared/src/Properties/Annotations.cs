using System;

// ReSharper disable InheritdocConsiderUsage
#pragma warning disable 1591

namespace IXDELIA.PriraDex.Global.Shared.Properties
{
    /// <summary>
    /// Indicates a condition type for the parameter, variable or field.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that value is tested to be <c>true</c>.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that value is tested to be <c>false</c>.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that value is tested to be <c>null</c>.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that value is tested to be not <c>null</c>.
        /// </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Specifies how the return value is used.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Default access type is 'none'.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specified the method doesn't modify existed collection content.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Specified the method modifies existed collection content.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Specified the method updates the collection content.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }

    /// <summary>
    /// Specifies the kind of value.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default value of implicit use.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Indicates to access the value.</summary>
        Access = 1,

        /// <summary>
        /// Indicates to assign the value.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates to instantiate with fixed constructor signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates to instantiate with no constructor signature.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Represents the target.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Represents a default target.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Selects the target itself.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Selects the target members.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Selects the target itself and members.
        /// </summary>
        WithMembers = Itself | Members,
    }
}

#pragma warning restore 1591
