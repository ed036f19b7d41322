using Prism.Events;

namespace IXDELIA.PriraDex.Utility.Events
{
    /// <summary>
    /// Published when the application exits.
    /// </summary>
    public class AppExitEvent : PubSubEvent
    {
    }
}
