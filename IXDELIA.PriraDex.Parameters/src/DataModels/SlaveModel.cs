using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// Slave model.
    /// </summary>
    public class SlaveModel
    {
        /// <summary>
        /// 伺服类型
        /// </summary>
        /// <value>The type of the slave.</value>
        public ServoSeries SlaveType { get; set; }

        /// <summary>
        /// 索引
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; set; }
    }
}
