using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

namespace ECalendar.Tests
{
    /// <summary>The stand-in servers, started in the test run on a free loopback port and made the phone's proxy.</summary>
    public class StandInServers : IDisposable
    {
        readonly WebApplication app;

        public StandInServers()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            app = Servers.Program.Start(port);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
