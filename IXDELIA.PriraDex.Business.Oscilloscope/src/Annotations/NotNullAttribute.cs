using System;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Annotations
{
  /// <summary>
  /// Indicates that the value of the marked element can never be <c>null</c>. A code-analysis
  /// annotation only.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                  AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
  public sealed class NotNullAttribute : Attribute
  {
  }
}
