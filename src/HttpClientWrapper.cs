/*
 * Sends requests through one HttpClient per wrapper, whose default User-Agent header names the
 * operating system, and can redirect each request to a host taken from an environment variable.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    internal class HttpClientWrapper : IHttpClientWrapper
    {
        private readonly HttpClient _httpClient;
        // GA4_COLLECT_HOST, e.g. http://127.0.0.1:5080, sends every request to that host instead,
        // keeping its path and query.
        private readonly string _collectHost = Environment.GetEnvironmentVariable("GA4_COLLECT_HOST");

        public HttpClientWrapper()
        {
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "GarvaRel/1.0 (" + GetUserAgentString() +")");
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            if (!string.IsNullOrEmpty(_collectHost))
            {
                // The variable is read once, at construction. RequestUri is replaced on the
                // request object itself, and a value that is not an absolute URI makes new Uri
                // throw UriFormatException on every send.
                request.RequestUri = new Uri(new Uri(_collectHost), request.RequestUri.PathAndQuery);
            }
            return _httpClient.SendAsync(request);
        }

        private string GetUserAgentString()
        {
            string agent = Environment.OSVersion.VersionString;
            // Windows builds from 22000 up are Windows 11 yet report a 10.x version, so the text
            // before the first digit is kept and the version rewritten: Name NT 10.0.22631.0
            // becomes Name NT 11.0.22631.
            if (agent.Contains("windows", StringComparison.OrdinalIgnoreCase) && Environment.OSVersion.Version.Build >= 22000)
            {
                var osName = GetOsNameFromVersionString();
                agent = $"{osName} 11.{Environment.OSVersion.Version.Minor}.{Environment.OSVersion.Version.Build}";
            }
            return agent;
        }

        private string GetOsNameFromVersionString()
        {
            return new string(Environment.OSVersion.VersionString.TakeWhile(c => !char.IsDigit(c)).ToArray()).Trim();
        }
    }
}
