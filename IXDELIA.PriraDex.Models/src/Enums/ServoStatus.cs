namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Link state of a servo. The program sets four: None (0, not connected or released),
    /// Connected, Offline (the database-only drive) and PanelOp (the drive's panel in use, register
    /// 0xF07). The other members are the names the pages compare against, each one of the four.
    /// </summary>
    public enum ServoStatus
    {
        None,
        Connected,
        Offline,
        PanelOp,
        NONE = None,
        Broken = None,
        Disconnected = None,
        DisConnect = None,
        DISCONNECT = None,
        NotConnected = None,
        NoConnection = None,
        UnableToConnect = None,
        Connecting = None,
        Init = None,
        Idle = None,
        Monitoring = None,
        Online = Connected,
        Free = Connected,
        Ready = Connected,
        Searched = Connected,
        Busy = Connected,
        Run = Connected,
        RUNNING = Connected,
        OffLine = Offline,
        Wrong = Offline,
        CoreStop = Offline,
        On = Offline,
        Unsupported = Offline,
        走时 = Offline,
        PANELOP = PanelOp,
        Panel_Operation = PanelOp,
        PanelOpEditing = PanelOp,
        OpPanelOnline = PanelOp,
        Operator = PanelOp,
        Alarm = PanelOp,
        SearchPhaseOrigin = PanelOp
    }
}
