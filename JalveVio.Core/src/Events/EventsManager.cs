/*
 * Delivers event objects synchronously to registered responders and keeps the latest event of each
 * type. SendEvent copies the responder list into an EventDispatch and delivers the event to each
 * responder in turn. It then raises OnEventFinishedSending and stores the event. While a dispatch
 * is in progress, RegisterResponder also adds responders to it or removes them. On its first
 * LateUpdate it sends two startup events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace JalveVio.Core.Events
{
    public class EventsManager : MonoBehaviour
    {
        
        private static EventsManager _instance;
        List<IEventResponder> eventResponders = new List<IEventResponder>();
        List<EventDispatch> eventDispatches = new List<EventDispatch>();
        List<BaseEvent> sentEvents = new List<BaseEvent>();
        public static EventsManager Instance { get {
                if(_instance == null)
                {
                    // A lazy lookup; it stays null while no EventsManager exists in the loaded
                    // scenes and is retried on each access until one does.
                    _instance = FindObjectOfType<EventsManager>();
                }
                return _instance;
            } }
        public Action<BaseEvent> OnEventFinishedSending;
        public void RegisterResponder(IEventResponder eventResponder, bool register = true)
        {
            if(register && !eventResponders.Contains(eventResponder))
            {
                eventResponders.Add(eventResponder);
            }
            else if(!register && eventResponders.Contains(eventResponder))
            {
                eventResponders.Remove(eventResponder);
            }
            // Keeps in-flight dispatches in step, so a responder registered by a handler still
            // receives the event being sent, and one unregistered before its turn is skipped.
            if(eventDispatches.Count > 0)
            {
                foreach(var eventDispatch in eventDispatches)
                {
                    if (register)
                    {
                        eventDispatch.AddResponder(eventResponder);
                    }
                    else
                    {
                        eventDispatch.RemoveResponder(eventResponder);
                    }
                }
            }
        }
        public void SendEvent(BaseEvent baseEvent)
        {
            // ToList copies, so each dispatch uses up its own list; a handler that calls SendEvent
            // starts a nested dispatch that runs to the end before the outer one continues.
            EventDispatch eventDispatch = new EventDispatch(eventResponders.ToList(), baseEvent);
            eventDispatches.Add(eventDispatch);
            eventDispatch.Send();
            eventDispatches.Remove(eventDispatch);
            if(OnEventFinishedSending != null)
            {
                OnEventFinishedSending(baseEvent);
            }
            //Store Event
            BaseEvent lastBaseEvent = null;
            // At most one event per exact runtime type is stored: the older one is removed and the
            // new one appended, so the list stays ordered by when each type was last sent.
            foreach(var storedEvent in sentEvents)
            {
                if(storedEvent.GetType() == baseEvent.GetType())
                {
                    lastBaseEvent = storedEvent;
                    break;
                }
            }
            if(lastBaseEvent != null)
            {
                sentEvents.Remove(lastBaseEvent);
            }
            sentEvents.Add(baseEvent);
        }
        public T GetLastSentEvent<T>() where T : BaseEvent
        {
            foreach(var baseEvent in sentEvents)
            {
                // `is T` matches subclasses too, so when several derived types are stored, the one
                // whose type was sent least recently is returned.
                if(baseEvent is T)
                {
                    return baseEvent as T;
                }
            }
            return null;
        }
        bool startSent = false;
        private void LateUpdate()
        {
            // Deferred to LateUpdate so objects present at startup have run Awake and Start, and
            // the responders they registered receive both events.
            if (!startSent)
            {
                SendEvent(new UI.UIEvent_AppStart());
                SendEvent(new UI.UIEvent_AppInitialConfig());
                startSent = true;
            }
        }
        private class EventDispatch
        {
            public List<IEventResponder> respondersOutstanding;
            public BaseEvent baseEvent;
            public EventDispatch(List<IEventResponder> respondersOutstanding, BaseEvent baseEvent)
            {
                this.respondersOutstanding = respondersOutstanding;
                this.baseEvent = baseEvent;
            }
            public void Send()
            {
                while (respondersOutstanding.Count > 0)
                {
                    IEventResponder eventResponder = respondersOutstanding[0];
                    eventResponder.HandleEvent(baseEvent);
                    // The handler may have unregistered itself, which already removed it from this
                    // list.
                    if (respondersOutstanding.Contains(eventResponder))
                    {
                        respondersOutstanding.Remove(eventResponder);
                    }
                }
            }
            public void AddResponder(IEventResponder responder)
            {
                if (!respondersOutstanding.Contains(responder))
                {
                    respondersOutstanding.Add(responder);
                }
            }
            public void RemoveResponder(IEventResponder responder)
            {
                if (respondersOutstanding.Contains(responder))
                {
                    respondersOutstanding.Remove(responder);
                }
            }
        }
    }
}
