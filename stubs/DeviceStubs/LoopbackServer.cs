// Shared by the TCP stand-ins: a listener on 127.0.0.1 that answers one request per connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStubs
{
    internal static class LoopbackServer
    {
        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and, on a background thread, answers each
        /// connection with the bytes answer makes from its stream, until the listener stops.
        /// </summary>
        public static TcpListener Start(int port, Func<Stream, byte[]> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => Serve(listener, answer)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(TcpListener listener, Func<Stream, byte[]> answer)
        {
            try
            {
                while (true)
                {
                    using var client = listener.AcceptTcpClient();
                    try
                    {
                        var stream = client.GetStream();
                        var reply = answer(stream);
                        stream.Write(reply, 0, reply.Length);
                    }
                    catch (IOException) { }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            // Stopped before this thread first reached AcceptTcpClient.
            catch (InvalidOperationException) { }
        }
    }
}
