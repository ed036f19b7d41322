/*
 * Prism event without a payload, acting as a plain publish/subscribe signal.
 */
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Events
{
    public class RequestLoadInertiaEvent : PubSubEvent
    {
    }
}
