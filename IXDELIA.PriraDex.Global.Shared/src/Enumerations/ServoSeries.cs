/*
 * Servo product series with explicit values 1 to 22, so reordering members keeps their numbers. No
 * member is 0, so default(ServoSeries) matches none of them.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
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
        FlexDrive = 9, //灵巧伺服(FlexDrive)
        Na = 10,
        Nb = 11,
        AbsolutePowerLineCommunication = 12,
        ACOnlineOffline = 13,
        G7 = 14,
        L2N = 15,
        ET_C = 16,
        DK7 = 17,
        DK8 = 18,
        ESMI = 19,
        Lvsj = 20,
        Lvlj = 21,
        EH = 22
    }
}
