// Stand-in for Microsoft.AppCenter.Analytics.Analytics: each event is written to the console and
// kept in Events (oldest first) instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>The events tracked so far: name and properties.</summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (events)
                events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            Console.WriteLine($"Analytics: {name}" + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"))));
        }
    }
}
