using System.Linq;
using IXDELIA.PriraDex.Business.Oscilloscope.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// One data type offered for a specified address; Name is the type's localized name.
  /// </summary>
  public sealed class SpecifyDataTypeHelper
  {
    public SpecifyDataType SpecifyDataType { get; set; }

    public string Name => EnumItem.CreateEnumItems(typeof(SpecifyDataType))
                            .FirstOrDefault(i => i.Value == (int)SpecifyDataType)?.Name ?? SpecifyDataType.ToString();

    public override string ToString()
    {
      return Name;
    }
  }
}
