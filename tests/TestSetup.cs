using System.Net;
using System.Net.Sockets;
using Xunit;

// The tests touch the registry, environment variables, ports and static state: none runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginInstaller.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// A free port on loopback.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
