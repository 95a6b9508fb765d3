/*
 * Immutable holder of the API secret, measurement id and property id; trackers put the measurement
 * id, and the JSON tracker also the secret, into request URLs.
 */
namespace Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration
{
    public class PlatformConfiguration
    {
        public PlatformConfiguration (string apiSecret, string measurementId, string propertyId)
        {
            ApiSecret = apiSecret;
            MeasurementId = measurementId;
            PropertyId = propertyId;
        }

        public string ApiSecret { get; }
        public string MeasurementId { get; }
        public string PropertyId { get; }
    }
}
