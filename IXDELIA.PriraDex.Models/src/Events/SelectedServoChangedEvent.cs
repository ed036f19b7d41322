/*
 * Prism event that hands one int to its subscribers whenever it is published.
 */
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Events
{
    public class SelectedServoChangedEvent : PubSubEvent<int>
    {
    }
}
