using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// A parameter whose drive value differs from the saved one; ToString is its line in the
    /// saved comparison.
    /// </summary>
    public class ConflictValueParameterDescription
    {
        public ConflictValueParameterDescription(Parameter parameter, int? localValue)
        {
            Parameter = parameter;
            LocalValue = localValue;
        }

        public Parameter Parameter { get; }

        public int? LocalValue { get; }

        public override string ToString()
        {
            return $"Pn{Parameter.PrimaryNo} {Parameter.Name}: {Parameter.Value?.ToString() ?? "-"} / {LocalValue?.ToString() ?? "-"}";
        }
    }
}
