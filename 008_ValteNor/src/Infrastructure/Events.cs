/*
 * A small publish and subscribe hub. EventAggregator hands out one event object per event type,
 * created on first request. Each PresentationEvent keeps its own subscriber list, which Publish
 * calls synchronously on the caller's thread. The payload classes carry a target with either a
 * page name or a phone number.
 */
using System;
using System.Collections.Generic;

namespace ValteNor.Infrastructure.Events
{
    public abstract class EventBase
    {
    }

    /// <summary>An event with a payload; subscribers run on the publisher's thread.</summary>
    public class PresentationEvent<T> : EventBase
    {
        private readonly List<Action<T>> _subscribers = new List<Action<T>>();

        public void Subscribe(Action<T> action)
        {
            // Subscribing the same action twice adds it twice, so Publish calls it twice.
            lock (_subscribers) _subscribers.Add(action);
        }

        public void Unsubscribe(Action<T> action)
        {
            // Removes only the first matching delegate; an action that was never subscribed is a
            // no-op.
            lock (_subscribers) _subscribers.Remove(action);
        }

        public void Publish(T payload)
        {
            Action<T>[] subscribers;
            // A snapshot lets subscribers subscribe or unsubscribe during Publish and keeps the
            // lock free while they run. An exception from one subscriber skips the rest and
            // reaches the publisher.
            lock (_subscribers) subscribers = _subscribers.ToArray();
            foreach (Action<T> subscriber in subscribers)
                subscriber(payload);
        }
    }

    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>One event object per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                EventBase e;
                // Holding the lock means two threads asking for the same type get the same
                // instance.
                if (!_events.TryGetValue(typeof(TEvent), out e))
                    _events[typeof(TEvent)] = e = new TEvent();
                // The cast cannot fail, because the entry is stored under typeof(TEvent) only.
                return (TEvent)e;
            }
        }
    }

    public class ActivatePhoneFeatureEventArgs : EventArgs
    {
        public ActivatePhoneFeatureEventArgs(string target, string feature)
        {
            Target = target;
            Feature = feature;
        }

        public string Target { get; private set; }
        public string Feature { get; private set; }
    }

    /// <summary>Asks a phone window to show one of its pages.</summary>
    public class ActivatePhoneFeatureEvent : PresentationEvent<ActivatePhoneFeatureEventArgs>
    {
    }

    public class DialPhoneEventArgs : EventArgs
    {
        public DialPhoneEventArgs(string target, string phoneNumber)
        {
            Target = target;
            PhoneNumber = phoneNumber;
        }

        public string Target { get; private set; }
        public string PhoneNumber { get; private set; }
    }

    /// <summary>Asks the dial page to call a number.</summary>
    public class DialPhoneEvent : PresentationEvent<DialPhoneEventArgs>
    {
    }
}
