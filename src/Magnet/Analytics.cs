using System;
using Magnet.Analytics.Activities;
using Magnet.Analytics.Statistics;

namespace Magnet.Analytics
{
    /// <summary>
    /// Reports screen views, activities and exceptions, each tagged with the current product mode.
    /// </summary>
    public interface IProductAwareAnalyticsManager
    {
        bool IsTracking { get; }
        string ProductMode { get; set; }
        void StartTracking();
        void StopTracking();
        void FinishTracking();
        void ReportActivity(IActivity activity, IStatistics statistics);
        void ReportException(Exception exception, bool fatal);
        void ReportException(Exception exception, bool fatal, IStatistics statistics);
        void ReportScreenView(string screenName);
    }

    internal interface ITelemetryExceptionFormatter
    {
        string GetExceptionType(Exception exception);
        string GetMessage(Exception exception);
        string GetStackTrace(Exception exception);
        string GetFirstMagnetError(Exception exception);
    }

    /// <summary>
    /// Turns an exception into event parameter values, each cut to the given length.
    /// </summary>
    internal class TelemetryExceptionFormatter : ITelemetryExceptionFormatter
    {
        private readonly int _maxLength;

        public TelemetryExceptionFormatter(int maxLength)
        {
            _maxLength = maxLength;
        }

        public string GetExceptionType(Exception exception)
        {
            return Cut(exception.GetType().FullName);
        }

        public string GetMessage(Exception exception)
        {
            return Cut(exception.Message);
        }

        public string GetStackTrace(Exception exception)
        {
            // An exception that was never thrown has no stack trace.
            return Cut(exception.StackTrace ?? "");
        }

        /// <summary>
        /// The first exception in the inner exception chain whose type lies in a Magnet namespace,
        /// or empty text when there is none.
        /// </summary>
        public string GetFirstMagnetError(Exception exception)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                var type = current.GetType();
                if (type.Namespace != null && type.Namespace.StartsWith("Magnet", StringComparison.Ordinal))
                {
                    return Cut(type.FullName + ": " + current.Message);
                }
            }

            return "";
        }

        private string Cut(string text)
        {
            return text.Length > _maxLength ? text.Substring(0, _maxLength) : text;
        }
    }
}
