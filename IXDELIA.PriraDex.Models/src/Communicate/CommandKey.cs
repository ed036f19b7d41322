namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Names a configured command (ServoCommand.Key) in the servo configuration file.
    /// </summary>
    public enum CommandKey
    {
        Sampling_SectionLength,
        Sampling_BufferOffset,
        Sampling_ReturnDataCount,
        Sampling_ReadBuffer,
        CONTROLWORD,
        FLAG,
        RUNENABLE,
        CONTROLMODE,
        RUNMODE,
        UPLOAD,
        OnServo,
        OnJOGForward,
        OnJOGBackward,
        SpeedFeedback
    }
}
