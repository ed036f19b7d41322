/*
 * Pairs one parameter's primary number, name and limits with a second minimum and maximum passed
 * in separately, so ToString can print both pairs on one line when the two ranges disagree.
 */
using Ixdelia.EcMasterSharp;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 数值冲突
    /// </summary>
    public class ConflictRangeParameterDescription : Parameter
    {
        private readonly int _servoMinimum;

        private readonly int _servoMaximum;

        /// <summary>
        /// Copies only these four members; other inherited members stay as the base constructor
        /// leaves them.
        /// </summary>
        public ConflictRangeParameterDescription(Parameter parameter, int servoMinimum, int servoMaximum)
        {
            PrimaryNo = parameter.PrimaryNo;

            Name = parameter.Name;

            MinValue = parameter.MinValue;
            MaxValue = parameter.MaxValue;

            _servoMinimum = servoMinimum;

            _servoMaximum = servoMaximum;
        }
        public override string ToString()
        {
            return $"Pn{PrimaryNo} {Name}: 数据库最小值{MinValue}, 驱动器最小值{_servoMinimum}, 数据库最大值{MaxValue}, 驱动器最大值{_servoMaximum}";
        }
    }
}
