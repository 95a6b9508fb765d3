/*
 * Builds analytics managers that post through the gtag tracker. Each Create call makes a fresh
 * event factory, platform configuration and tracker, while all returned managers share the session
 * configuration and HTTP wrapper taken from the setup package. The gtag tracker reads only the
 * measurement id from the platform configuration.
 */
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    public class GoogleAnalytics4ManagerFactory : IGoogleAnalytics4ManagerFactory
    {
        private readonly GoogleAnalytics4AppSessionConfiguration _configuration;
        private readonly IHttpClientWrapper _httpClientWrapper;

        public GoogleAnalytics4ManagerFactory(
            GoogleAnalytics4SetupConfigurationPackage configurationPackage)
        {
            _configuration = configurationPackage.Configuration;
            _httpClientWrapper = configurationPackage.HttpClientWrapper;
        }

        public IProductAwareAnalyticsManager Create(string apiSecret, string measurementId, string propertyId)
        {
            var eventFactory = new AnalyticsClientEventFactory(_configuration);
            var config = new PlatformConfiguration(apiSecret, measurementId, propertyId);
            var tracker = new GoogleAnalytics4GTagTracker(config, _httpClientWrapper);

            return new GoogleAnalytics4Manager(tracker, eventFactory);
        }
    }
}
