/*
 * Sends each client event as a JSON POST, with the measurement id and API secret from
 * PlatformConfiguration in the query string and ToJsonString as the body. The client and session
 * ids travel only inside the JSON, and the send task is handed to Forget, not awaited.
 */
using System.Net.Http;
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;
using Magnet.Utilities.Threading;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    internal class GoogleAnalytics4MPTracker : IAnalyticsTracker
    {
        private readonly PlatformConfiguration _config;
        private readonly IHttpClientWrapper _httpClientWrapper;
        private readonly string MP_URL = "https://www.google-analytics.com/mp/collect?measurement_id={0}&api_secret={1}";

        internal GoogleAnalytics4MPTracker(PlatformConfiguration config, IHttpClientWrapper wrapper)
        {
            _config = config;
            _httpClientWrapper = wrapper;
        }

        public void SendEvent(IAnalyticsClientEvent clientEvent)
        {
            string json = clientEvent.ToJsonString();

            var httpMessage = new HttpRequestMessage(HttpMethod.Post, string.Format(MP_URL, _config.MeasurementId, _config.ApiSecret))
            {
                Content = new StringContent(json)
            };

            _httpClientWrapper.SendAsync(httpMessage).Forget();
        }
    }
}
