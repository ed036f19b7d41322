namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// Link state of a servo. None (0) means not connected or released; the other members are the
    /// names the pages compare against.
    /// </summary>
    public enum ServoStatus
    {
        None,
        Connected,
        Disconnected,
        Offline,
        PanelOp,
        Online,
        DisConnect,
        DISCONNECT,
        NotConnected,
        NoConnection,
        UnableToConnect,
        Connecting,
        Busy,
        Idle,
        Free,
        Ready,
        Run,
        RUNNING,
        On,
        Init,
        Monitoring,
        CoreStop,
        Searched,
        Wrong,
        Broken,
        Alarm,
        OffLine,
        SearchPhaseOrigin,
        Panel_Operation,
        PANELOP,
        PanelOpEditing,
        OpPanelOnline,
        Operator,
        Unsupported,
        NONE,
        走时
    }
}
