/*
 * Sends each client event as a gtag-style POST: the measurement id plus the event's client and
 * session ids go into the query string, and the body holds the ToGTagContent lines. The send task
 * is handed to Forget, not awaited.
 */
using System;
using System.Net.Http;
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;
using Magnet.Utilities.Threading;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    internal class GoogleAnalytics4GTagTracker : IAnalyticsTracker
    {
        private readonly PlatformConfiguration _config;
        private readonly IHttpClientWrapper _httpClientWrapper;
        private readonly string G_URL = "https://www.google-analytics.com/g/collect?v=2&tid={0}&cid={1}&sid={2}&seg=1&_p={3}";

        internal GoogleAnalytics4GTagTracker(PlatformConfiguration config, IHttpClientWrapper wrapper)
        {
            _config = config;
            _httpClientWrapper = wrapper;
        }

        public void SendEvent(IAnalyticsClientEvent clientEvent)
        {
            // The _p value is the current UTC tick count, so it differs between calls.
            string url = string.Format(G_URL, _config.MeasurementId, clientEvent.ClientId, clientEvent.SessionId, DateTime.UtcNow.Ticks);
            string body = clientEvent.ToGTagContent();

            var httpMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body)
            };

            _httpClientWrapper.SendAsync(httpMessage).Forget();
        }
    }
}
