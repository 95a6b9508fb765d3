/*
 * Declares the public shape of a payload: a client event carries ids and an event array and
 * renders itself as JSON or gtag lines, and each event is a name with string parameters.
 */
using System.Collections.Generic;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker.Events
{
    /// <summary>
    /// Values match the private constants in AnalyticsClientEventFactory, which uses its own
    /// copies, so editing these does not change the keys it emits.
    /// </summary>
    public static class AnalyticsClientEventConstants
    {
        public const string EVENT_CATEGORY = "event_category";
        public const string EVENT_LABEL = "event_label";
        public const string APPLICATION_NAME = "application_name";
        public const string APPLICATION_VERSION = "application_version";
        public const string CLIENT_ID = "client_id";
        public const string CREATED_AT = "created_at";
        public const string EXCEPTION_EVENT_NAME = "exception";
        public const string EXCEPTION_DESCRIPTION = "description";
        public const string EXCEPTION_FATAL = "fatal";
        public const string MAGNET_ERROR = "magnet_error";
        public const string LANGUAGE = "Language";
        public const string PRODUCT_MODE = "product_mode";
    }

    public interface IAnalyticsClientEvent
    {
        string ClientId { get; }
        string SessionId { get; }
        IAnalyticsEvent[] Events { get; }
        string ToJsonString();

        string ToGTagContent();
    }

    public interface IAnalyticsEvent
    {
        string Name { get; }
        IReadOnlyDictionary<string, string> Params { get; }
    }
}
