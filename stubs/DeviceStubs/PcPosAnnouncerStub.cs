// Stand-in for Belrotor card terminals announcing themselves on the network (part 002), not the
// devices themselves: it sends each device's colon-separated announcement over UDP to 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStubs
{
    /// <summary>Field values of one terminal, in the order of its announcement.</summary>
    public sealed record PcPosAnnouncement(string Header, string IpAddress, string MerchantId, string MerchantName,
        string Port, string TerminalId, string BrandModel)
    {
        public string Text => string.Join(":", Header, IpAddress, MerchantId, MerchantName, Port, TerminalId, BrandModel);
    }

    public sealed class PcPosAnnouncerStub : IDisposable
    {
        private readonly UdpClient _client = new UdpClient();
        private readonly ManualResetEventSlim _stop = new ManualResetEventSlim();

        /// <summary>Sends every announcement to 127.0.0.1:port, again every intervalMs, until disposed.</summary>
        public PcPosAnnouncerStub(int port, IReadOnlyList<PcPosAnnouncement> devices, int intervalMs)
        {
            var target = new IPEndPoint(IPAddress.Loopback, port);
            var datagrams = devices.Select(d => Encoding.UTF8.GetBytes(d.Text)).ToList();
            // Its own thread, not a timer: a busy thread pool would hold the announcements back.
            new Thread(() =>
            {
                do
                {
                    foreach (var datagram in datagrams) _client.Send(datagram, datagram.Length, target);
                } while (!_stop.Wait(intervalMs));
                _client.Dispose();
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _stop.Set();

        /// <summary>pcpos-announce &lt;port&gt; &lt;header,ip,merchantId,merchantName,port,terminalId,brandModel&gt;...: announces once a second.</summary>
        public static int Run(string[] args)
        {
            var devices = args.Skip(1).Select(a => a.Split(',')).Where(f => f.Length == 7)
                .Select(f => new PcPosAnnouncement(f[0], f[1], f[2], f[3], f[4], f[5], f[6])).ToList();
            if (args.Length < 2 || devices.Count != args.Length - 1)
            {
                Console.Error.WriteLine("usage: pcpos-announce <port> <header,ip,merchantId,merchantName,port,terminalId,brandModel>...");
                return 1;
            }
            using var stub = new PcPosAnnouncerStub(int.Parse(args[0]), devices, 1000);
            devices.ForEach(d => Console.WriteLine("announcing " + d.Text));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
