using System;
using System.Net;
using System.Net.Sockets;
using Briletia.Service;
using Microsoft.AspNetCore.Builder;

namespace Briletia.Tests
{
    /// <summary>
    /// The service stand-in on a loopback port chosen once per run (HttpBase reads its address
    /// once), started afresh from the seed for each test.
    /// </summary>
    public sealed class TestService : IDisposable
    {
        static readonly string Url = PickUrl();
        readonly WebApplication app;

        static string PickUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("BRILETIA_SERVICE_URL", url + "/MobileApi/Myservice.asmx/");
            return url;
        }

        public TestService()
        {
            app = ServiceHost.Build(new[] { "--urls", Url });
            app.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
