namespace IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures
{
    /// <summary>
    /// The numbers 0 to 2 select the test loop configuration.
    /// </summary>
    public enum MechanicalFeaturesMode
    {
        VelocityClosedLoop = 0,  //速度环闭合
        HorizontalTorqueVelocity = 1, //水平力矩指令速度环
        VerticalTorqueVelocity = 2, //垂直力矩指令速度环

        /// <summary>
        /// The analysis library's name for mode 0 (its modes: 0 current, 1 speed, 2 position); in
        /// it the excitation offset is sent to the drive. Not offered as a choice of its own.
        /// </summary>
        Current = VelocityClosedLoop,
    }
}
