using Prism.Commands;

namespace IXDELIA.PriraDex.Utility.Commands
{
    /// <summary>
    /// Runs before a drive is disconnected, with the servo as parameter, or with null when the
    /// application exits. Open pages register their stop or servo-off command here and unregister
    /// it when they close, so nothing still runs on the drive.
    /// </summary>
    public class OnDisconnectingCompositeCommand : CompositeCommand
    {
    }
}
