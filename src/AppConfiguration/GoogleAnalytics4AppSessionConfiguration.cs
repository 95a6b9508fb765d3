/*
 * Immutable holder of the client id, session id, product name and product version; the event
 * factory copies these into every event it builds, and the setup package validates them.
 */
namespace Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration
{
    public class GoogleAnalytics4AppSessionConfiguration
    {
        public GoogleAnalytics4AppSessionConfiguration(string clientId, string sessionId, string productName, string productVersion)
        {
            ClientId = clientId;
            SessionId = sessionId;
            ProductName = productName;
            ProductVersion = productVersion;
        }

        public string ClientId { get; }
        public string SessionId { get; }
        public string ProductName { get; }
        public string ProductVersion { get; }
    }
}
