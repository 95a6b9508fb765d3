/*
 * Declares the three ways reports become client events: a named event with given parameters, an
 * activity with statistics, and an exception with a fatal flag and statistics, each tagged with a
 * product mode.
 */
using System;
using System.Collections.Generic;
using Magnet.Analytics.Activities;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;
using Magnet.Analytics.Statistics;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    internal interface IAnalyticsClientEventFactory
    {
        IAnalyticsClientEvent Create(string eventName, IReadOnlyDictionary<string, string> eventParams, string productMode);
        IAnalyticsClientEvent Create(IActivity activity, IStatistics statistics, string productMode);
        IAnalyticsClientEvent Create(Exception exception, bool isFatal, IStatistics statistics, string productMode);
    }
}
