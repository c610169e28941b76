using System.IO;
using System.Net.Sockets;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// TCP link to the terminal at ip:port, opened by the first send (or connect). reInitialization
    /// needs no action here: a new channel always opens a new link.
    /// </summary>
    public class NetworkChannel : FramedChannel
    {
        private readonly string ip;
        private readonly int port;
        private TcpClient client;

        public NetworkChannel(bool reInitialization, string ip, int port, ISOPackager packager, System.Timers.Timer timer)
            : base(packager, timer)
        {
            this.ip = ip;
            this.port = port;
        }

        protected override Stream open()
        {
            client = new TcpClient();
            client.Connect(ip, port);
            return client.GetStream();
        }

        protected override void close()
        {
            client?.Close();
            client = null;
        }

        public override bool isConnected()
        {
            return client != null && client.Connected;
        }
    }
}
