/*
 * Declares code-analysis marker attributes and supporting enums for this assembly. The attributes
 * have no runtime logic. Only RazorInjectionAttribute and RazorDirectiveAttribute keep data, as
 * strings set in their constructors. The enums give fixed numeric values, and three of them are
 * flag sets whose combined members are built with bitwise OR.
 */
using System;

namespace IXDELIA.PriraDex.Business.ControlMode.Annotations
{
    /// <summary>
    /// AllowMultiple lets one assembly carry several of these, one per type and field-name pair.
    /// Both strings are set once in the constructor, and the private setters keep them fixed
    /// afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [UsedImplicitly]
    public sealed class RazorInjectionAttribute : Attribute
    {
        [NotNull]
        public string Type { get; private set; }

        [NotNull]
        public string FieldName { get; private set; }

        public RazorInjectionAttribute([NotNull]string type, [NotNull]string fieldName)
        {
            Type = type;
            FieldName = fieldName;
        }
    }

    /// <summary>
    /// Also repeatable at assembly level. The directive text is fixed once construction is done.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [UsedImplicitly]
    public sealed class RazorDirectiveAttribute : Attribute
    {
        [NotNull]
        public string Directive { get; private set; }

        public RazorDirectiveAttribute([NotNull]string directive)
        {
            Directive = directive;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    [UsedImplicitly]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly]
    public sealed class RazorLayoutAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    [UsedImplicitly]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    [UsedImplicitly]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    [UsedImplicitly]
    public sealed class RazorWriteMethodParameterAttribute : Attribute {
    }

    /// <summary>
    /// Named without the Attribute suffix, so it is applied by its full name, as [NoReorder].
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [UsedImplicitly]
    public sealed class NoReorder : Attribute {
    }

    /// <summary>
    /// The explicit values make each condition's number independent of declaration order.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 2 | 4 = 6, so a value carrying it also tests true for
        /// ModifyExistingContent.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1 | 2 | 4 = 7, so InstantiatedNoFixedConstructorSignature (8) is not
        /// included. Default may name members declared below it because enum constants are resolved
        /// regardless of order.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 1 | 2 = 3, covering the symbol and its members, while Default is just
        /// Itself (1).
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Indicates that the method raises the PropertyChanged event of its INotifyPropertyChanged
    /// type. A code-analysis annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the value of the marked element can never be null. A code-analysis
    /// annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked symbol is used implicitly (e.g. via reflection), so it is not
    /// reported as unused. A code-analysis annotation only.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
