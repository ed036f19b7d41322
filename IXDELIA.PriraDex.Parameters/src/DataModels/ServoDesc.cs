using System;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// 伺服名称和描述的集合
    /// </summary>
    [Serializable]
    public class ServoDesc
    {
        /// <summary>
        /// Gets or sets the name of the servo.
        /// </summary>
        /// <value>The name of the servo.</value>
        public String ServoName { get; set; }

        /// <summary>
        /// Gets or sets the servo seris no.
        /// </summary>
        /// <value>The servo seris no.</value>
        public String ServoSerisNo { get; set; }
    }
}
