/*
 * Collects every event that EventsManager hands to it, in arrival order, and offers typed lookups
 * over them. It registers in the constructor, so events sent before it was made are not recorded.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Tests
{
    /// <summary>Records the events sent while it is registered (from its creation on).</summary>
    class EventLog : IEventResponder
    {
        public readonly List<BaseEvent> events = new List<BaseEvent>();

        public EventLog()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            events.Add(baseEvent);
        }

        public List<T> Of<T>() where T : BaseEvent
        {
            return events.FindAll(e => e is T).ConvertAll(e => (T)e);
        }

        public T Last<T>() where T : BaseEvent
        {
            // FindLast yields null when no event of type T exists, so callers that read fields
            // from the result will throw.
            return (T)events.FindLast(e => e is T);
        }

        public int Count<T>() where T : BaseEvent
        {
            return events.FindAll(e => e is T).Count;
        }

        public bool Has<T>() where T : BaseEvent
        {
            return events.Exists(e => e is T);
        }
    }
}
