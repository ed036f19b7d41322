/*
 * Payload-less Prism event that ModelModule subscribes to in OnInitialized.
 */
namespace IXDELIA.PriraDex.Models.Events
{
    using Prism.Events;

    public class DisposeEvent : PubSubEvent
    { }
}
