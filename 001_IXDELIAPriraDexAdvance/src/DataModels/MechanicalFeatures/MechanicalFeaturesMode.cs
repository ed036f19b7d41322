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
    }
}
