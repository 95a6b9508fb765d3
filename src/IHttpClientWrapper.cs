/*
 * Lets trackers send HTTP requests through any implementation that returns the response task.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Magnet.Analytics.GoogleAnalytics4.Tracker
{
    public interface IHttpClientWrapper
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
