using System;
using Prism.Events;

namespace IXDELIA.PriraDex.Utility.Events
{
    /// <summary>
    /// Published with an exception nothing handled; null when the thrown object is no Exception.
    /// </summary>
    public class ExceptionEvent : PubSubEvent<Exception>
    {
    }
}
