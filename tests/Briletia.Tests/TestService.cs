using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Briletia.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Briletia.Tests
{
    /// <summary>
    /// The service stand-in on a loopback port chosen once per run (HttpBase reads its address
    /// once), started afresh from the seed for each test.
    /// </summary>
    public sealed class TestService : IDisposable
    {
        const string MethodPath = "/MobileApi/Myservice.asmx/";
        static readonly string Url = PickUrl();
        readonly WebApplication app;

        static string PickUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("BRILETIA_SERVICE_URL", url + MethodPath);
            return url;
        }

        /// <summary>
        /// The seed may be changed first, and a test may give methods replies of its own.
        /// </summary>
        public TestService(Func<string, string> seed = null, Action<WebApplication> replies = null)
        {
            string seedPath = null;
            if (seed != null)
            {
                seedPath = Path.Combine(Path.GetTempPath(), "briletia-seed-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(seedPath, seed(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))));
            }
            app = ServiceHost.Build(new[] { "--urls", Url }, seedPath);
            if (seedPath != null)
                File.Delete(seedPath);
            replies?.Invoke(app);
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The method answers 200 with this body instead of its own reply.
        /// </summary>
        public static Action<WebApplication> Replies(string method, string body, string contentType = "text/xml")
        {
            return app => app.MapPost(MethodPath + method, () => Results.Content(body, contentType));
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
