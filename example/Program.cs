using System;
using System.Threading;
using Magnet.Analytics.Activities;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker.Example
{
    /// <summary>
    /// Reports a session's events the way a program does; GA4_COLLECT_HOST points the sends at a
    /// local collector.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var sessionId = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var package = new GoogleAnalytics4SetupConfigurationPackage(Guid.NewGuid().ToString(), sessionId, "Example", "1.0.0");
            var manager = new GoogleAnalytics4ManagerFactory(package).Create("example-secret", "G-EXAMPLE", "example-property");
            manager.ProductMode = "Viewer";

            // Queued until tracking starts.
            manager.ReportScreenView("Home");
            manager.StartTracking();

            var statistics = new Statistics.Statistics { { "files", 3 }, { "format", "pdf" }, { "folder", null } };
            manager.ReportActivity(new Activity("Open File", "Files", "Recent"), statistics);

            try
            {
                throw new InvalidOperationException("The example failed on purpose.");
            }
            catch (Exception exception)
            {
                manager.ReportException(exception, true);
            }

            manager.StopTracking();
            manager.FinishTracking();

            // Nobody awaits the sends; give them time to complete before the process ends.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            Console.WriteLine("Reported a screen view, an activity and an exception.");
        }
    }
}
