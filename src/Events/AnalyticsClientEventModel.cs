/*
 * Holds the outgoing payload and renders it in two wire forms. ToJsonString serializes through
 * Newtonsoft.Json under the JsonProperty names, giving client_id, session_id and an events array
 * of name and params objects.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker.Events
{
    internal class GoogleAnalyticsClientEvent : IAnalyticsClientEvent
    {
        internal GoogleAnalyticsClientEvent(
            string clientId,
            string sessionId,
            GoogleAnalyticsEvent[] events)
        {
            ClientId = clientId;
            SessionId = sessionId;
            Events = events;
        }

        [JsonProperty("client_id")]
        public string ClientId { get; }

        [JsonProperty("session_id")]
        public string SessionId { get; }


        [JsonProperty("events")]
        public IAnalyticsEvent[] Events { get; }
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Each event becomes one line: en= plus the name, then &amp;ep.key=value per param, then a
        /// newline. Only values are URL-encoded, so event Start with event_label a b gives
        /// en=Start&amp;ep.event_label=a+b.
        /// </summary>
        public string ToGTagContent()
        {
            var builder = new StringBuilder();
            foreach (var ev in Events)
            {
                builder.Append("en=" + ev.Name);
                foreach (KeyValuePair<string, string> entry in ev.Params)
                {
                    var encodedVal = HttpUtility.UrlEncode(entry.Value);
                    builder.Append("&ep." + entry.Key + "=" + encodedVal);
                }
                builder.Append("\n");
            }
            return builder.ToString();
        }
    }

    internal class GoogleAnalyticsEvent : IAnalyticsEvent
    {
        internal GoogleAnalyticsEvent(
            string eventName,
            IReadOnlyDictionary<string, string> eventParams)
        {
            Name = eventName;
            Params = eventParams;
        }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("params")]
        public IReadOnlyDictionary<string, string> Params { get; }
    }
}
