using System;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Annotations
{
  public enum AssertionConditionType
  {
    /// <summary>
    /// Marked parameter is assumed to be true
    /// </summary>
    IS_TRUE = 0, 
    /// <summary>
    /// Marked parameter is assumed to be false
    /// </summary>
    IS_FALSE = 1, 
    /// <summary>
    /// Marked parameter is assumed to be null
    /// </summary>
    IS_NULL = 2, 
    /// <summary>
    /// Marked parameter is assumed to be not null
    /// </summary>
    IS_NOT_NULL = 3 
  }

  /// <summary>
  /// Flags enum, so values combine bitwise; UpdatedContent includes ModifyExistingContent, so
  /// testing for ModifyExistingContent also matches UpdatedContent.
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>
    /// Method does not use or modify content of the collection
    /// </summary>
    None = 0, 
    /// <summary>
    /// Method only reads content of the collection but does not modify it
    /// </summary>
    Read = 1, 
    /// <summary>
    /// Method can change content of the collection but does not add new elements
    /// </summary>
    ModifyExistingContent = 2, 
    /// <summary>
    /// Method can add new elements to the collection
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4 
  }

  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature, which is 7; it
    /// excludes InstantiatedNoFixedConstructorSignature.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature, 
    Access = 1, 
    Assign = 2, 
    InstantiatedWithFixedConstructorSignature = 4, 
    InstantiatedNoFixedConstructorSignature = 8 
  }

  /// <summary>
  /// WithMembers is Itself | Members, which is 3, while Default equals Itself alone, which is 1.
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself, 
    Itself = 1, 
    Members = 2, 
    WithMembers = Itself | Members 
  }
}
