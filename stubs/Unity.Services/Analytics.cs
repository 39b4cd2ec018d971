// Stand-in for Unity Analytics: there is no analytics server here, so the service keeps and logs
// each event it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Services.Analytics
{
    /// <summary>
    /// A named event with its parameters, filled with a collection initializer.
    /// </summary>
    public class CustomEvent : Dictionary<string, object>
    {
        public string Name { get; }

        public CustomEvent(string name)
        {
            Name = name;
        }
    }

    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        private readonly List<CustomEvent> recordedEvents = new List<CustomEvent>();

        /// <summary>
        /// The events recorded so far, oldest first.
        /// </summary>
        public CustomEvent[] RecordedEvents
        {
            get
            {
                lock (recordedEvents)
                {
                    return recordedEvents.ToArray();
                }
            }
        }

        public void StartDataCollection()
        {
            Debug.Log("[Analytics] Data collection started");
        }

        public void RecordEvent(CustomEvent customEvent)
        {
            lock (recordedEvents)
            {
                recordedEvents.Add(customEvent);
            }
            Debug.Log($"[Analytics] {customEvent.Name} {string.Join(", ", customEvent.Select(p => p.Key + "=" + p.Value))}");
        }
    }
}
