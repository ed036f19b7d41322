using System;

namespace IXDELIA.PriraDex.Business.Homing.Properties
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,

        IS_FALSE,

        IS_NULL,

        IS_NOT_NULL,
    }

    [Flags]
    // ReSharper disable once InconsistentNaming
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines bits 1, 2 and 4 into 7; InstantiatedNoFixedConstructorSignature (8) is left
        /// out.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        Access = 1,

        Assign = 2,

        InstantiatedWithFixedConstructorSignature = 4,

        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    // ReSharper disable once InconsistentNaming
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,

        Itself = 1,

        Members = 2,

        WithMembers = Itself | Members,
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,

        Read = 1,

        ModifyExistingContent = 2,

        /// <summary>
        /// Includes the ModifyExistingContent bit, so UpdatedContent is 2 | 4 = 6.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }

    /// <summary>
    /// Indicates that the method raises the PropertyChanged event of its INotifyPropertyChanged
    /// type. A code-analysis annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
