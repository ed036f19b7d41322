namespace IXDELIA.PriraDex.Infrastructure.Attributes
{
    /// <summary>
    /// The group a guide parameter belongs to; each group is written by its own apply button.
    /// </summary>
    public enum ParameterType
    {
        Default,
        Motor,
        MotorType,
        EncoderInfo,
        EncoderType,
        MagneticCheck
    }
}
