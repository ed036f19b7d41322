// Stand-in for Prism 7 (not the real library): Prism.Events, the event aggregator and its events.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>Hands out one shared instance per event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Holds the subscribers of one event. Subscribers are kept alive by the event until they
    /// unsubscribe, and are called on the publishing thread in the order they subscribed.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> _subscriptions = new List<Delegate>();

        protected void InternalSubscribe(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscriptions) _subscriptions.Add(action);
        }

        /// <summary>Removes the first subscription made with an equal delegate (same target and method).</summary>
        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                var index = _subscriptions.FindIndex(s => Equals(s, action));
                if (index >= 0) _subscriptions.RemoveAt(index);
            }
        }

        protected IEnumerable<Delegate> Subscribers()
        {
            lock (_subscriptions) return _subscriptions.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => InternalSubscribe(action);

        public void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);

        public void Publish()
        {
            foreach (Action subscriber in Subscribers()) subscriber();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> subscriber in Subscribers()) subscriber(payload);
        }
    }
}
