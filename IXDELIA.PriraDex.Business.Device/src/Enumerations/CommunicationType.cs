namespace IXDELIA.PriraDex.Business.Device.Enumerations
{
    /// <summary>
    /// The ways the communication setting dialog can reach a drive; Connect serves Serial and
    /// Offline.
    /// </summary>
    public enum CommunicationType
    {
        Mock,
        Serial,
        Usb,
        EtherCat,
        Offline
    }
}
