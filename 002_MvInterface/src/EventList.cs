/*
 * Maps event names to IEventHandler objects, with at most one handler per name, using
 * case-sensitive string keys.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.MvInterface
{
    // This is an event list used to register functions to events.

    public class EventList
    {
        private Dictionary<string, IEventHandler> eventList;

        public EventList()
        {
            eventList = new Dictionary<string, IEventHandler>();
        }

        /// <summary>
        /// A second registration under a name that already exists is ignored, so the first handler
        /// stays until Remove is called.
        /// </summary>
        public void AddEvent(string eventName, IEventHandler handler)
        {
            if (eventList.ContainsKey(eventName))
                return;
            
            eventList.Add(eventName, handler);
        }

        /// <summary>
        /// Returns null when no handler is registered for the name.
        /// </summary>
        public IEventHandler GetEventHandler(string eventName)
        {
            if (eventList.ContainsKey(eventName))
                return eventList[eventName];

            return null;
        }

        public bool IsEvent(string eventName)
        {
            return eventList.ContainsKey(eventName);
        }

        public void Remove(string eventName)
        {
            if (eventList.ContainsKey(eventName))
                eventList.Remove(eventName);
        }
    }
}
