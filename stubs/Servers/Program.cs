// Stand-in for the four web services the phone code calls (the calendar service, the weather service,
// the marketing service and the image upload service): one program on loopback. The hosts in the phone
// code stay as written; the phone's proxy setting (http_proxy, or WebRequest.DefaultWebProxy in tests)
// points at this program, which receives absolute URIs and tells the services apart by the request's host.
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            WebApplication app = Start(port);
            Console.WriteLine("stand-in servers on 127.0.0.1:" + port + "; set http_proxy=http://127.0.0.1:" + port);
            app.WaitForShutdown();
        }

        /// <summary>Starts the services on 127.0.0.1:port and returns once they listen.</summary>
        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            WebApplication app = builder.Build();
            app.Run(Dispatch);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static Task Dispatch(HttpContext context)
        {
            switch (context.Request.Host.Host)
            {
                case CalendarService.Host:
                    return CalendarService.Handle(context);
                case WeatherService.Host:
                    return WeatherService.Handle(context);
                case MarketingService.Host:
                    return MarketingService.Handle(context);
                case UploadService.Host:
                    return UploadService.Handle(context);
            }
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}
