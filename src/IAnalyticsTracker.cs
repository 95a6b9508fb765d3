/*
 * Abstracts delivery of one built client event to the analytics endpoint.
 */
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    public interface IAnalyticsTracker
    {
        void SendEvent(IAnalyticsClientEvent clientEvent);
    }
}
