/*
 * Connection and operating states of a servo with implicit values, so Connected is 0 and also
 * default(ServoStatus); ServoStatusToIsEnabledConverter compares against these.
 */
namespace IXDELIA.PriraDex.Global.Shared.Enumerations
{
    public enum ServoStatus
    {
        Connected, //Connected to PriraDex.
        Disconnected, //Disconnected from PriraDex.
        Offline, //Unknown.
        Normal,
        Detached,
        Off,
        Realtime,
        Ready,
        Free,
        Online,
        OffLineStudy,
        Server,
        DisconnectedToServerWhenOffline,
        Disconnect,
        NotInitialize
    }
}
