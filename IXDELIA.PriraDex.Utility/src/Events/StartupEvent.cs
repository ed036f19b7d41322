using Prism.Events;

namespace IXDELIA.PriraDex.Utility.Events
{
    /// <summary>
    /// Published once when the main window has started.
    /// </summary>
    public class StartupEvent : PubSubEvent
    {
    }
}
