// Stand-in for the app's web service, the host that HttpBase.BaseURL names. An ASP.NET Core
// minimal API bound to the loopback address given with --urls: it answers POST {base}{Method}
// with the form body HttpBase sends, replying 200 with the JSON (or plain text) wrapped in the
// XML element that ResposeXML reads, and 404 for a method it does not know or 500 on a failure.
using System;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Briletia.Service
{
    public static class ServiceHost
    {
        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            app.MapPost("/{**path}", async (HttpContext context, string path) =>
            {
                var method = path.Split('/').Last();
                var values = context.Request.HasFormContentType
                    ? (await context.Request.ReadFormAsync()).ToDictionary(p => p.Key, p => p.Value.ToString())
                    : new System.Collections.Generic.Dictionary<string, string>();
                string reply;
                try
                {
                    reply = store.Call(method, values);
                }
                catch (Exception)
                {
                    return Results.StatusCode(StatusCodes.Status500InternalServerError);
                }
                if (reply == null)
                    return Results.NotFound();
                return Results.Text("<string xmlns=\"https://webservice.example/\">" + SecurityElement.Escape(reply) + "</string>", "text/xml");
            });
            return app;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost.Build(args).Run();
        }
    }
}
