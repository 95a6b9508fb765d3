/*
 * Creates a product-aware manager from the secret, measurement and property ids.
 */
namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    public interface IGoogleAnalytics4ManagerFactory
    {
        IProductAwareAnalyticsManager Create(string apiSecret, string measurementId, string propertyId);
    }
}
