// Stand-in for Google Analytics' collect server, for local runs only. It takes the posts the
// library sends to /g/collect (gtag) and /mp/collect (Measurement Protocol), prints each event on
// a line of its own and answers 204; it stores and forwards nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GoogleAnalyticsCollector
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "5080") + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Print("collecting on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                context.Response.StatusCode = Handle(context.Request) ? 204 : 404;
                context.Response.Close();
            }
        }

        private static bool Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod != "POST" || (path != "/g/collect" && path != "/mp/collect"))
            {
                return false;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                body = reader.ReadToEnd();
            }

            var query = request.QueryString;
            Print("User-Agent: " + request.UserAgent);
            if (path == "/g/collect")
            {
                var identifiers = $"gtag tid={query["tid"]} cid={query["cid"]} sid={query["sid"]}";
                foreach (var line in body.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    var ev = HttpUtility.ParseQueryString(line);
                    var parameters = ev.AllKeys
                        .Where(key => key != null && key.StartsWith("ep."))
                        .Select(key => key.Substring(3) + "=" + ev[key]);
                    Print(identifiers, ev["en"], parameters);
                }
            }
            else
            {
                var json = JObject.Parse(body);
                // The api_secret the tracker puts in the query is neither read nor checked here,
                // whereas Google's Measurement Protocol endpoint records no events from a request
                // without a valid secret.
                var identifiers = $"mp measurement_id={query["measurement_id"]} client_id={json["client_id"]} session_id={json["session_id"]}";
                foreach (var ev in json["events"])
                {
                    var parameters = ((JObject)ev["params"]).Properties().Select(p => p.Name + "=" + p.Value);
                    Print(identifiers, (string)ev["name"], parameters);
                }
            }

            return true;
        }

        private static void Print(string identifiers, string eventName, IEnumerable<string> parameters)
        {
            // A stack trace may hold line breaks; they are shown escaped to keep one line an event.
            var text = identifiers + " en=" + eventName + " " + string.Join(" ", parameters);
            Print(text.Replace("\r", "\\r").Replace("\n", "\\n"));
        }

        private static void Print(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
