/*
 * Prism event that delivers a single bool value to its subscribers.
 */
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Events
{
    public class FrictionAnalysisEvent:PubSubEvent<bool>
    {
    }

}
