namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no series.
    /// </summary>
    public enum ServoSeries
    {
        ProNet = 1, //伺服(oProNet)
        Robot = 2, //机器人伺服(Robot)
        EHD = 3, //EHD(伺服)
        EHMA = 4,
        EHMC = 5,
        EHMD = 6,
        EDS = 7,
        ETS = 8, //伺服(ETS)
        FlexDrive = 9 //灵巧伺服(FlexDrive)
    }
}
