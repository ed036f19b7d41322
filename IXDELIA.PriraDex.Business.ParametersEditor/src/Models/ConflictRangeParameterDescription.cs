using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// A parameter whose range in the database differs from the drive's; ToString is its line in
    /// the check's message.
    /// </summary>
    public class ConflictRangeParameterDescription
    {
        private readonly Parameter _parameter;
        private readonly int _servoMinimum;
        private readonly int _servoMaximum;

        public ConflictRangeParameterDescription(Parameter parameter, int servoMinimum, int servoMaximum)
        {
            _parameter = parameter;
            _servoMinimum = servoMinimum;
            _servoMaximum = servoMaximum;
        }

        public override string ToString()
        {
            return $"Pn{_parameter.PrimaryNo} {_parameter.Name}: database {_parameter.MinValue}..{_parameter.MaxValue}, drive {_servoMinimum}..{_servoMaximum}";
        }
    }
}
