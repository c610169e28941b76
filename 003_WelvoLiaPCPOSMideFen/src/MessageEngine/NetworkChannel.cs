using System.IO;
using System.Net.Sockets;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// TCP link to the terminal at ip:port. With reInitialization the link is opened at once;
    /// otherwise the first send opens it.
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
            if (reInitialization)
                connect();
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
