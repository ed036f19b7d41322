namespace IXDELIA.PriraDex.Tune.Enumerations
{
    /// <summary>
    /// Members take implicit values 0 to 3 with None as default, so reordering or inserting members
    /// changes the integer each signal maps to.
    /// </summary>
    public enum SampleType : int
    {
        /// <summary>
        /// 不采样
        /// </summary>
        None,
        /// <summary>
        /// 速度反馈
        /// </summary>
        Velocity,
        /// <summary>
        /// 位置指令 
        /// </summary>
        Position,
        /// <summary>
        /// 偏差脉冲
        /// </summary>
        Offset
    }
    //测试命令波类型
    public enum TestCommandWave : int
    {
        /// <summary>
        /// 斜坡输入
        /// </summary>
        PositionSlope = 1,
        /// <summary>
        /// 正弦输入
        /// </summary>
        PositionSine = 2,
        /// <summary>
        /// 阶梯输入
        /// </summary>
        PositionStepwise = 10,
        /// <summary>
        /// 运行曲线
        /// </summary>
        SpeedTrapezoid = 11
    }
}
