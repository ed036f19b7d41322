namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Drive state machine, bits 11 to 14 of the status register 0xF01, so values 0 to 15.
    /// </summary>
    public enum ServoStatusMachine
    {
        Idle = 0,
        STO_Active_Deal = 1,
        Switch_On_Disable = 2,
        Ready_And_Switch_On = 3
    }
}
