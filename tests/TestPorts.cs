/*
 * Binds a loopback listener to port 0, so the OS assigns a port, reads the number and stops the
 * listener, leaving that port without a listener.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    internal static class TestPorts
    {
        /// <summary>A TCP port on 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
