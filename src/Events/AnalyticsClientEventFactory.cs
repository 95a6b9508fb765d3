/*
 * Builds the single-event payloads for screen views, activities and exceptions. Each Create
 * overload gathers its own string parameters, copying non-null statistics values through ToString.
 * It then calls AddApplicationParams, which sanitizes every incoming key and appends the product,
 * client, timestamp, language and optional mode fields. The result is wrapped in one
 * GoogleAnalyticsEvent inside a GoogleAnalyticsClientEvent carrying the session's client and
 * session ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magnet.Analytics.Activities;
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Analytics.Statistics;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker.Events
{
    internal class AnalyticsClientEventFactory : IAnalyticsClientEventFactory
    {
        private const string EVENT_CATEGORY = "event_category";
        private const string EVENT_LABEL = "event_label";
        private const string APPLICATION_NAME = "application_name";
        private const string APPLICATION_VERSION = "application_version";
        private const string CLIENT_ID = "client_id";
        private const string CREATED_AT = "created_at";
        private const string EXCEPTION_EVENT_NAME = "exception";
        private const string EXCEPTION_DESCRIPTION = "description";
        private const string EXCEPTION_FATAL = "fatal";
        private const string MAGNET_ERROR = "magnet_error";
        private const string LANGUAGE = "Language";
        private const string PRODUCT_MODE = "product_mode";

        private readonly string _clientId;
        private readonly string _sessionId;
        private readonly string _productName;
        private readonly string _productVersion;

        private readonly ITelemetryExceptionFormatter _exceptionFormatter;

        public AnalyticsClientEventFactory(GoogleAnalytics4AppSessionConfiguration configuration)
        {
            _clientId = configuration.ClientId;
            _sessionId = configuration.SessionId;
            _productName = configuration.ProductName;
            _productVersion = configuration.ProductVersion;

            _exceptionFormatter = new TelemetryExceptionFormatter(100);
        }

        //Create used for Screen View events
        public IAnalyticsClientEvent Create(string eventName, IReadOnlyDictionary<string, string> eventParams, string productMode)
        {
            // The manager passes an empty dictionary here, so screen views carry only the
            // application params; eventName is used as given, without the key sanitizing applied
            // to params.
            var eventParamsWithApplicationParams = AddApplicationParams(eventParams, productMode);
            var analyticsEvent = new GoogleAnalyticsEvent(eventName, eventParamsWithApplicationParams);

            return new GoogleAnalyticsClientEvent(_clientId, _sessionId, new[] { analyticsEvent });
        }

        public IAnalyticsClientEvent Create(Exception exception, bool isFatal, IStatistics statistics, string productMode)
        {
            statistics = statistics ?? new Statistics.Statistics();
            var exceptionCategory = _exceptionFormatter.GetExceptionType(exception);
            var exceptionMessage = _exceptionFormatter.GetMessage(exception);
            var exceptionStackTrace = _exceptionFormatter.GetStackTrace(exception);
            var magnetError = _exceptionFormatter.GetFirstMagnetError(exception);

            // isFatal.ToString() yields the capitalized text True or False.
            var eventParams = new Dictionary<string, string>
            {
                {EVENT_CATEGORY, exceptionCategory},
                {EVENT_LABEL, exceptionMessage},
                {EXCEPTION_DESCRIPTION, exceptionStackTrace},
                {EXCEPTION_FATAL, isFatal.ToString()},
                {MAGNET_ERROR, magnetError}
            };

            // Statistics keys are added raw and sanitized later. A null value is skipped, and a
            // key equal to one already present makes Dictionary.Add throw ArgumentException.
            foreach (var key in statistics.Keys)
            {
                if (statistics[key] == null)
                {
                    continue;
                }

                eventParams.Add(key, statistics[key].ToString());
            }

            var eventParamsWithApplicationParams = AddApplicationParams(eventParams, productMode);
            var analyticsEvent = new GoogleAnalyticsEvent(EXCEPTION_EVENT_NAME, eventParamsWithApplicationParams);

            return new GoogleAnalyticsClientEvent(_clientId, _sessionId, new[] { analyticsEvent });
        }

        public IAnalyticsClientEvent Create(IActivity activity, IStatistics statistics, string productMode)
        {
            statistics = statistics ?? new Statistics.Statistics();
            var eventParams = new Dictionary<string, string>
            {
                {EVENT_CATEGORY, activity.Category},
                {EVENT_LABEL, activity.Label}
            };

            foreach (var key in statistics.Keys)
            {
                if (statistics[key] == null)
                {
                    continue;
                }

                eventParams.Add(key, statistics[key].ToString());
            }

            // This must run after the statistics loop: an Exception stored under the key Exception
            // has already been copied as its ToString() text, and the helper swaps that entry for
            // the formatted stack trace and magnet error.
            UpdateEventParamsWithExceptionStatistics(statistics, eventParams);

            var eventParamsWithApplicationParams = AddApplicationParams(eventParams, productMode);
            // Spaces in Action become underscores, so Open File is sent as Open_File; other
            // characters pass through unchanged.
            var analyticsEvent = new GoogleAnalyticsEvent(activity.Action.Replace(' ', '_'), eventParamsWithApplicationParams);

            return new GoogleAnalyticsClientEvent(_clientId, _sessionId, new[] { analyticsEvent });
        }

        /// <summary>
        /// Builds a new dictionary, so the caller's one is left untouched. Incoming keys are
        /// sanitized, then the application keys are appended as they are; an incoming key equal to
        /// one of them, or two keys that sanitize alike, makes Add throw ArgumentException.
        /// </summary>
        private IReadOnlyDictionary<string, string> AddApplicationParams(
            IReadOnlyDictionary<string, string> existingParams,
            string productMode)
        {
            var addedParams = new Dictionary<string, string>();
            var createdAt = DateTime.UtcNow;

            foreach (var key in existingParams.Keys)
            {
                addedParams.Add(SanitizeEventParamKey(key), existingParams[key]);
            }

            addedParams.Add(APPLICATION_NAME, _productName);
            addedParams.Add(APPLICATION_VERSION, _productVersion);
            addedParams.Add(CLIENT_ID, _clientId);
            // The o round-trip format gives an ISO 8601 UTC timestamp ending in Z.
            addedParams.Add(CREATED_AT, createdAt.ToString("o"));
            // The UI culture name is lowercased, so en-US is sent as en-us; under the invariant
            // culture the name, and so the value, is empty.
            addedParams.Add(LANGUAGE, System.Globalization.CultureInfo.CurrentUICulture.Name.ToLowerInvariant());
            if (!string.IsNullOrEmpty(productMode))
            {
                addedParams.Add(PRODUCT_MODE, productMode);
            }

            return addedParams;
        }

        /// <summary>
        /// A key not starting with a letter gets a key_ prefix, then every character other than a
        /// letter, digit or underscore is dropped. 1st Run becomes key_1st Run, then key_1stRun; -x
        /// becomes key_-x, then key_x.
        /// </summary>
        private string SanitizeEventParamKey(string eventParamKey)
        {
            if (!char.IsLetter(eventParamKey[0]))
            {
                //This key didn't start with a letter, so we're going to prepend it, "sanitize" it
                eventParamKey = "key_" + eventParamKey;
            }

            //Sanitize the whole thing now
            eventParamKey = new string(eventParamKey.Where(x => char.IsLetterOrDigit(x) || x == '_').ToArray());

            //We're not going to worry about GA event param key length (< 40), because we won't have hit
            //that issue (~16 keys in "process evidence" and a 49 char max length) until 2.19, which is
            //far in the future for this method.

            return eventParamKey;
        }

        /// <summary>
        /// Acts only when statistics holds an Exception under typeof(Exception).Name, which is
        /// Exception; otherwise eventParams stays as the loop built it.
        /// </summary>
        private void UpdateEventParamsWithExceptionStatistics(
            IStatistics statistics,
            IDictionary<string, string> eventParams)
        {
            var statisticsExceptionKeyName = typeof(Exception).Name;

            if (!statistics.Keys.Contains(statisticsExceptionKeyName))
            {
                return;
            }

            var exception = statistics[statisticsExceptionKeyName] as Exception;
            if (exception == null)
            {
                return;
            }

            // If statistics already supplied description or magnet_error, the Add calls below
            // throw ArgumentException.
            eventParams.Remove(statisticsExceptionKeyName);

            var exceptionStackTrace = _exceptionFormatter.GetStackTrace(exception);
            var magnetError = _exceptionFormatter.GetFirstMagnetError(exception);

            eventParams.Add(EXCEPTION_DESCRIPTION, exceptionStackTrace);
            eventParams.Add(MAGNET_ERROR, magnetError);
        }
    }
}
