namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Drive series, the first part of a servo number ("10_1_1" is ED3L). The drive reports the
    /// number, so ED3S, ED5E, ED3L and ED3LM keep the values it sends; the other series carry
    /// values of their own.
    /// </summary>
    public enum ServoSeries
    {
        ED3S = 2,
        ED5E = 5,
        ED3L = 10,
        ED3LM = 11,
        FD536S_F = 101,
        FD544S_F,
        FD632P,
        MD500,
        MD580,
        VDN500,
        S3P3R,
        S3P3N,
        S3,
        S4,
        ED1,
        D1,
        X7NA,
        ES210N,
        Servo_New_Linear,
        LSMGA,
        LSDGT,
        ASDA_LQA
    }
}
