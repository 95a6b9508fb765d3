/*
 * Bundles the session configuration with the HTTP wrapper that the manager factory consumes.
 */
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Contracts;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    public class GoogleAnalytics4SetupConfigurationPackage
    {
        /// <summary>
        /// assemblyName becomes the configuration's ProductName, and each package built this way
        /// gets its own new HttpClientWrapper and thus its own HttpClient.
        /// </summary>
        public GoogleAnalytics4SetupConfigurationPackage(
            string clientId,
            string sessionId,
            string assemblyName,
            string productVersion)
            : this(
                new GoogleAnalytics4AppSessionConfiguration(clientId, sessionId, assemblyName, productVersion),
                new HttpClientWrapper())
        {
        }

        public GoogleAnalytics4SetupConfigurationPackage(
            GoogleAnalytics4AppSessionConfiguration configuration,
            IHttpClientWrapper httpClientWrapper)
        {
            // The configuration and wrapper must be non-null, product name and version non-null
            // and non-empty, and the client id non-null, though an empty client id passes; the
            // session id is not checked.
            Contract.RequireNotNull(configuration, nameof(configuration));
            Contract.RequireNotNullOrEmpty(configuration.ProductName, "configuration.ProductName");
            Contract.RequireNotNullOrEmpty(configuration.ProductVersion, "configuration.ProductVersion");
            Contract.RequireNotNull(configuration.ClientId, "configuration.ClientId");
            Contract.RequireNotNull(httpClientWrapper, nameof(httpClientWrapper));

            this.Configuration = configuration;
            this.HttpClientWrapper = httpClientWrapper;
        }

        public GoogleAnalytics4AppSessionConfiguration Configuration { get; }
        public IHttpClientWrapper HttpClientWrapper { get; }
    }
}
