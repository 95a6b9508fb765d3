/*
 * Turns reports into client events and either sends or buffers them. Every report goes through the
 * event factory with the current ProductMode, then HandleClientEvent, which sends while IsTracking
 * is true and otherwise queues. StartTracking sends a start activity, then drains the queue in
 * arrival order; StopTracking only clears the flag, so later reports queue until the next start.
 */
using System;
using System.Collections.Generic;
using Magnet.Analytics.Activities;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;
using Magnet.Analytics.Statistics;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    internal class GoogleAnalytics4Manager : IProductAwareAnalyticsManager
    {
        private readonly IAnalyticsTracker _tracker;
        private readonly IAnalyticsClientEventFactory _analyticsClientEventFactory;

        /// <summary>
        /// Each queued event keeps the ProductMode that was current when it was reported, because
        /// the factory reads the mode at creation.
        /// </summary>
        private readonly Queue<IAnalyticsClientEvent> _analyticsClientEvents;

        public GoogleAnalytics4Manager(
            IAnalyticsTracker tracker,
            IAnalyticsClientEventFactory analyticsClientEventFactory)
        {
            _tracker = tracker;
            _analyticsClientEventFactory = analyticsClientEventFactory;

            _analyticsClientEvents = new Queue<IAnalyticsClientEvent>();
        }

        public void FinishTracking()
        {
        }

        public void ReportActivity(IActivity activity, IStatistics statistics)
        {
            var clientEvent = _analyticsClientEventFactory.Create(activity, statistics, ProductMode);
            HandleClientEvent(clientEvent);
        }

        public void ReportException(Exception exception, bool fatal)
        {
            ReportException(exception, fatal, null);
        }

        public void ReportException(Exception exception, bool fatal, IStatistics statistics)
        {
            var clientEvent = _analyticsClientEventFactory.Create(exception, fatal, statistics, ProductMode);
            HandleClientEvent(clientEvent);
        }

        public void ReportScreenView(string screenName)
        {
            // The screen name itself becomes the event name; the empty dictionary leaves only the
            // factory's application params.
            var clientEvent = _analyticsClientEventFactory.Create(screenName, new Dictionary<string, string>(), ProductMode);
            HandleClientEvent(clientEvent);
        }

        private void HandleClientEvent(IAnalyticsClientEvent clientEvent)
        {
            if (IsTracking)
            {
                _tracker.SendEvent(clientEvent);
            }
            else
            {
                _analyticsClientEvents.Enqueue(clientEvent);
            }
        }

        public void StartTracking()
        {
            // The flag is set first, so reports made from now on bypass the queue, and the start
            // event goes out ahead of every buffered one.
            IsTracking = true;
            SendStartEvent();
            while (_analyticsClientEvents.Count > 0)
            {
                _tracker.SendEvent(_analyticsClientEvents.Dequeue());
            }
        }

        public void StopTracking()
        {
            IsTracking = false;
        }

        private void SendStartEvent()
        {
            var activity = new Activity("Start", "ApplicationLifecycle", "Release");
            var statistics = new Statistics.Statistics();

            var clientEvent = _analyticsClientEventFactory.Create(activity, statistics, ProductMode);
            _tracker.SendEvent(clientEvent);
        }

        public bool IsTracking { get; private set; }
        public string ProductMode { get; set; }
    }
}
