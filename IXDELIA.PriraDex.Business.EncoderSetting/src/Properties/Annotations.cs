/*
 * Declares marker attributes and flag enums for code analysis tools. They have no behavior of
 * their own. MainPanelModel uses NotifyPropertyChangedInvocator on its OnPropertyChanged method.
 */
using System;
namespace IXDELIA.PriraDex.Business.EncoderSetting.Properties {
  #pragma warning disable 1591

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property
    | AttributeTargets.Delegate | AttributeTargets.Field)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
    public NotifyPropertyChangedInvocatorAttribute() { }
    /// <summary>
    /// Use this overload to name the parameter that carries the property name.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute(string parameterName) {
      ParameterName = parameterName;
    }

    public string ParameterName { get; private set; }
  }

  public enum AssertionConditionType {
    IS_TRUE = 0,

    IS_FALSE = 1,

    IS_NULL = 2,

    IS_NOT_NULL = 3
  }

  [Flags]
  public enum CollectionAccessType {
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// UpdatedContent is 2 | 4 = 6, so it includes the ModifyExistingContent bit.
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4
  }

  [Flags]
  public enum ImplicitUseKindFlags {
    /// <summary>
    /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature = 1 | 2 | 4 = 7.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,

    InstantiatedWithFixedConstructorSignature = 4,

    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  public enum ImplicitUseTargetFlags {
    Default = Itself,

    Itself = 1,

    Members = 2,

    /// <summary>
    /// WithMembers is 1 | 2 = 3.
    /// </summary>
    WithMembers = Itself | Members
  }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute {
  }
}
