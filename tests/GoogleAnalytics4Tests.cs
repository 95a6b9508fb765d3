/*
 * Exercises the GA4 tracker through its public manager, and the Measurement Protocol tracker
 * directly, with a recording HTTP wrapper in place of the network so each test inspects the
 * requests the tracker built. CreateManager wires the shared session configuration and a fresh
 * wrapper into the factory. Most tests call StartTracking before reporting, because reports made
 * earlier are held back rather than posted. Gtag requests are read back by parsing the body as a
 * query string, with event parameters under the "ep." prefix, while the Measurement Protocol test
 * parses the JSON body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Magnet.Analytics.Activities;
using Magnet.Analytics.GoogleAnalytics4.Tracker.AppConfiguration;
using Magnet.Analytics.GoogleAnalytics4.Tracker.Events;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker.Tests
{
    public class GoogleAnalytics4Tests
    {
        /// <summary>
        /// Stores each request in send order and completes at once with 204 No Content; since the
        /// request is recorded during the call itself, tests check Requests right after a report
        /// without waiting.
        /// </summary>
        private class RecordingHttpClientWrapper : IHttpClientWrapper
        {
            public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

            public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
            {
                Requests.Add(request);
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent));
            }
        }

        /// <summary>
        /// Its namespace starts with "Magnet", so the formatter names it as the magnet error.
        /// </summary>
        private class DiskFullException : Exception
        {
            public DiskFullException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Shared by every test; client-1, session-1, Product and 2.0 are the values the assertions
        /// look for in the query and the event parameters.
        /// </summary>
        private static readonly GoogleAnalytics4AppSessionConfiguration Configuration =
            new GoogleAnalytics4AppSessionConfiguration("client-1", "session-1", "Product", "2.0");

        private static IProductAwareAnalyticsManager CreateManager(RecordingHttpClientWrapper wrapper)
        {
            var package = new GoogleAnalytics4SetupConfigurationPackage(Configuration, wrapper);
            return new GoogleAnalytics4ManagerFactory(package).Create("secret", "G-TEST", "property");
        }

        private static string Body(HttpRequestMessage request)
        {
            // Blocks on the read with Result so the tests can stay synchronous Facts.
            return request.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The gtag body of a request that carries one event.
        /// </summary>
        private static NameValueCollection Event(HttpRequestMessage request)
        {
            // A gtag line ends in a newline; trimming it leaves one line whose keys, en and the
            // ep.* parameters, parse as query parameters.
            return HttpUtility.ParseQueryString(Body(request).TrimEnd('\n'));
        }

        [Fact]
        public void SetupRefusesMissingProductClientOrWrapper()
        {
            // ParamName shows that the package checks the nested configuration object and reports
            // the failing property with a "configuration." prefix; an empty product name or
            // version gives ArgumentException, while a null client id gives ArgumentNullException.
            Assert.Equal("configuration.ProductName", Assert.Throws<ArgumentException>(
                () => new GoogleAnalytics4SetupConfigurationPackage("client-1", "session-1", "", "2.0")).ParamName);
            Assert.Equal("configuration.ProductVersion", Assert.Throws<ArgumentException>(
                () => new GoogleAnalytics4SetupConfigurationPackage("client-1", "session-1", "Product", "")).ParamName);
            Assert.Equal("configuration.ClientId", Assert.Throws<ArgumentNullException>(
                () => new GoogleAnalytics4SetupConfigurationPackage(null, "session-1", "Product", "2.0")).ParamName);
            // The second constructor takes a prebuilt configuration plus the HTTP wrapper, and a
            // null wrapper is refused by its parameter name.
            Assert.Equal("httpClientWrapper", Assert.Throws<ArgumentNullException>(
                () => new GoogleAnalytics4SetupConfigurationPackage(Configuration, null)).ParamName);
        }

        [Fact]
        public void StartTrackingSendsStartEventThenQueuedEventsAndStopQueuesAgain()
        {
            var wrapper = new RecordingHttpClientWrapper();
            var manager = CreateManager(wrapper);

            manager.ReportScreenView("Home");
            // Before StartTracking nothing is posted; the screen view is held back.
            Assert.Empty(wrapper.Requests);

            manager.StartTracking();
            Assert.True(manager.IsTracking);
            // Starting posts two requests: the lifecycle Start event first, then the held-back
            // Home view after it.
            Assert.Equal(2, wrapper.Requests.Count);
            var start = Event(wrapper.Requests[0]);
            Assert.Equal("Start", start["en"]);
            Assert.Equal("ApplicationLifecycle", start["ep.event_category"]);
            Assert.Equal("Release", start["ep.event_label"]);
            Assert.Equal("Home", Event(wrapper.Requests[1])["en"]);

            manager.StopTracking();
            manager.ReportScreenView("Settings");
            Assert.False(manager.IsTracking);
            // After StopTracking, reports are queued again rather than sent, so the count stays at
            // 2 until the next start.
            Assert.Equal(2, wrapper.Requests.Count);

            // The queue was emptied by the first start: only the new screen view follows.
            manager.StartTracking();
            Assert.Equal(new[] { "Start", "Settings" }, wrapper.Requests.Skip(2).Select(r => Event(r)["en"]));
        }

        [Fact]
        public void ScreenViewIsPostedToGTagCollectWithApplicationParams()
        {
            var wrapper = new RecordingHttpClientWrapper();
            var manager = CreateManager(wrapper);
            manager.StartTracking();

            manager.ReportScreenView("Home");

            var request = wrapper.Requests.Last();
            Assert.Equal(HttpMethod.Post, request.Method);
            // GetLeftPart(Path) drops the query, so the endpoint is compared apart from the tid,
            // cid and sid identifiers checked next.
            Assert.Equal("https://www.google-analytics.com/g/collect", request.RequestUri.GetLeftPart(UriPartial.Path));
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            Assert.Equal("G-TEST", query["tid"]);
            Assert.Equal("client-1", query["cid"]);
            Assert.Equal("session-1", query["sid"]);

            var ev = Event(request);
            Assert.Equal("Home", ev["en"]);
            Assert.Equal("Product", ev["ep.application_name"]);
            Assert.Equal("2.0", ev["ep.application_version"]);
            Assert.Equal("client-1", ev["ep.client_id"]);
            // created_at depends on the clock, so it is only checked to parse as a date; Language
            // is only checked for presence.
            Assert.True(DateTime.TryParse(ev["ep.created_at"], out _));
            Assert.Contains("ep.Language", ev.AllKeys);
        }

        [Fact]
        public void ActivityIsNamedAfterActionWithSanitizedStatisticsAndExceptionStatistic()
        {
            var wrapper = new RecordingHttpClientWrapper();
            var manager = CreateManager(wrapper);
            manager.StartTracking();
            // Each entry meets a different rule: a key with a space and a leading digit, a null
            // value, and an Exception value.
            var statistics = new Statistics.Statistics
            {
                { "3d views", 7 },
                { "Skipped", null },
                { "Exception", new InvalidOperationException("broken", new DiskFullException("disk full")) }
            };

            manager.ReportActivity(new Activity("Open File", "Files", "Recent"), statistics);

            var ev = Event(wrapper.Requests.Last());
            // The space in the action becomes an underscore: "Open File" is sent as Open_File.
            Assert.Equal("Open_File", ev["en"]);
            Assert.Equal("Files", ev["ep.event_category"]);
            Assert.Equal("Recent", ev["ep.event_label"]);
            // Key "3d views" arrives as key_3dviews: the space is dropped and a key_ prefix added.
            Assert.Equal("7", ev["ep.key_3dviews"]);
            Assert.DoesNotContain("ep.Skipped", ev.AllKeys);
            // Null values are left out, and an Exception value is not sent under its own key but
            // as exception fields instead.
            Assert.DoesNotContain("ep.Exception", ev.AllKeys);
            // Empty because this exception was never thrown, so it has no stack trace.
            Assert.Equal("", ev["ep.description"]);
            // The outer exception's type is in the System namespace, so magnet_error names the
            // inner DiskFullException, the first in the chain whose namespace starts with Magnet.
            Assert.Equal(typeof(DiskFullException).FullName + ": disk full", ev["ep.magnet_error"]);
        }

        [Fact]
        public void ExceptionEventCarriesTypeCutMessageStackTraceFatalAndMagnetError()
        {
            var wrapper = new RecordingHttpClientWrapper();
            var manager = CreateManager(wrapper);
            manager.StartTracking();
            Exception exception;
            try
            {
                // Thrown so the exception gets a stack trace; the 150-character message tests the
                // cut.
                throw new InvalidOperationException(new string('m', 150), new DiskFullException("disk full"));
            }
            catch (Exception e)
            {
                exception = e;
            }

            manager.ReportException(exception, true, new Statistics.Statistics { { "attempt", 2 } });

            var ev = Event(wrapper.Requests.Last());
            Assert.Equal("exception", ev["en"]);
            Assert.Equal("System.InvalidOperationException", ev["ep.event_category"]);
            // Of the 150 m's sent in, the label keeps the first 100, which shows the limit used
            // here is 100.
            Assert.Equal(new string('m', 100), ev["ep.event_label"]);
            Assert.StartsWith("   at ", ev["ep.description"]);
            // A stack trace through this test method runs past 100 characters, so the description
            // is cut to exactly 100.
            Assert.Equal(100, ev["ep.description"].Length);
            // Booleans arrive in .NET's ToString casing, True or False.
            Assert.Equal("True", ev["ep.fatal"]);
            Assert.Equal("2", ev["ep.attempt"]);
            Assert.Equal(typeof(DiskFullException).FullName + ": disk full", ev["ep.magnet_error"]);
        }

        [Fact]
        public void ProductModeIsSentOnlyWhileSet()
        {
            var wrapper = new RecordingHttpClientWrapper();
            var manager = CreateManager(wrapper);
            manager.StartTracking();

            manager.ProductMode = "Viewer";
            manager.ReportException(new InvalidOperationException("broken"), false);
            var ev = Event(wrapper.Requests.Last());
            Assert.Equal("Viewer", ev["ep.product_mode"]);
            Assert.Equal("False", ev["ep.fatal"]);
            // magnet_error is present but empty when no exception in the chain lies in a Magnet
            // namespace, as with this lone InvalidOperationException.
            Assert.Equal("", ev["ep.magnet_error"]);

            // Empty text counts as unset, so the parameter is left out entirely rather than sent
            // empty.
            manager.ProductMode = "";
            manager.ReportScreenView("Home");
            Assert.DoesNotContain("ep.product_mode", Event(wrapper.Requests.Last()).AllKeys);
        }

        [Fact]
        public void MeasurementProtocolTrackerPostsJsonWithSecretInQuery()
        {
            var wrapper = new RecordingHttpClientWrapper();
            // Built directly from the platform values rather than through the manager, so there is
            // no Start event and the wrapper sees exactly one request.
            var tracker = new GoogleAnalytics4MPTracker(new PlatformConfiguration("secret", "G-TEST", "property"), wrapper);
            // Built from the shared configuration, with both trailing arguments null.
            var clientEvent = new AnalyticsClientEventFactory(Configuration).Create(new Activity("Open File", "Files", "Recent"), null, null);

            tracker.SendEvent(clientEvent);

            var request = Assert.Single(wrapper.Requests);
            Assert.Equal("https://www.google-analytics.com/mp/collect", request.RequestUri.GetLeftPart(UriPartial.Path));
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            Assert.Equal("G-TEST", query["measurement_id"]);
            // Unlike a gtag request, this one carries the api secret in the query, and the client
            // and session ids in the JSON body rather than in the URL.
            Assert.Equal("secret", query["api_secret"]);
            var json = JObject.Parse(Body(request));
            Assert.Equal("client-1", (string)json["client_id"]);
            Assert.Equal("session-1", (string)json["session_id"]);
            // Parameters sit under events[0].params without gtag's ep. prefix, but with the same
            // names and the same sanitized event name.
            Assert.Equal("Open_File", (string)json["events"][0]["name"]);
            Assert.Equal("Files", (string)json["events"][0]["params"]["event_category"]);
            Assert.Equal("Product", (string)json["events"][0]["params"]["application_name"]);
        }
    }
}
