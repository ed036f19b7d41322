namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// A page that needs the servo switched on, and says whether it may toggle it now.
    /// </summary>
    public interface INeedServoON
    {
        bool CanToggleServoONStatus();
    }
}
