using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.WelvoLia.PCPOS.BehPardakht
{
    /// <summary>A terminal for one connection on 127.0.0.1 that answers as the test says.</summary>
    internal static class OneShotTerminal
    {
        /// <summary>Accepts one connection, hands its stream to answer, then closes it; returns the port.</summary>
        public static int Start(Action<NetworkStream> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                try
                {
                    using var client = listener.AcceptTcpClient();
                    answer(client.GetStream());
                }
                catch (IOException) { }
                finally { listener.Stop(); }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// A terminal that never answers: reads until the client gives up and closes, so the client's
        /// own timeout decides the outcome however slow the machine (at most ten seconds).
        /// </summary>
        public static void Silent(NetworkStream stream)
        {
            stream.ReadTimeout = 10000;
            stream.CopyTo(Stream.Null);
        }

        /// <summary>Reads one request frame whole, by the length in its first four digits.</summary>
        public static void ReadFrame(Stream stream)
        {
            var header = new byte[4];
            stream.ReadExactly(header);
            stream.ReadExactly(new byte[int.Parse(Encoding.ASCII.GetString(header)) - 4]);
        }
    }
}
