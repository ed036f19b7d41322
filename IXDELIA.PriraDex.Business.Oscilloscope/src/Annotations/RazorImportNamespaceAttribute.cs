/*
 * Assembly-level attribute, allowed several times per assembly, that only stores the namespace
 * name passed to its constructor.
 */
using System;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Annotations
{
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute
  {
    public RazorImportNamespaceAttribute([NotNull] string name)
    {
      Name = name;
    }

    [NotNull]
    public string Name { get; private set; }
  }
}
