using Prism.Events;

namespace IXDELIA.PriraDex.Utility.Localization
{
    /// <summary>
    /// Published by LocalizationManager when the language changes, so pages re-read their texts.
    /// </summary>
    public class LocalizedEvent : PubSubEvent<LocalizedEventArgs>
    {
    }
}
