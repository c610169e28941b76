// Stand-in for a Dibal M525 scale (part 004), not the device itself: it takes AGM item records
// over TCP and answers OK, and sends LY sales records to a receiver.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStubs
{
    /// <summary>Field values of one LY sales record; the second article is sent when its code is not 0.</summary>
    public sealed record ScaleSale(int Ticket, int ItemCode, int Weight, long Amount, int Price,
        int Item2Code = 0, int Item2Weight = 0, long Item2Amount = 0, int Item2Price = 0, string DateTime = "2612131530");

    public sealed class ScaleStub : IDisposable
    {
        /// <summary>Length of an AGM record as the scale's item format lays it out.</summary>
        public const int AgmRecordLength = 128;

        private readonly TcpListener _listener;

        public ConcurrentQueue<string> Records { get; } = new ConcurrentQueue<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 (port 0 takes a free one) and answers each AGM record.</summary>
        public ScaleStub(int port)
        {
            _listener = LoopbackServer.Start(port, stream =>
            {
                var line = new StreamReader(stream, Encoding.ASCII, false, 1024, leaveOpen: true).ReadLine() ?? string.Empty;
                var ok = line.StartsWith("AGM") && line.Length == AgmRecordLength;
                if (ok) Records.Enqueue(line);
                return Encoding.ASCII.GetBytes(ok ? "OK" : "ERROR");
            });
        }

        public void Dispose() => _listener.Stop();

        /// <summary>Composes the 130-character LY record of one sale.</summary>
        public static string ComposeLY(ScaleSale s)
        {
            var article2 = s.Item2Code == 0
                ? new string('0', 38)
                : ("0" + $"{s.Item2Code:000000}{s.Item2Weight:000000}{s.Item2Amount:0000000000}{s.Item2Price:0000000}0").PadRight(38, '0');
            return "LY" + "01" + "00" + "0" + $"{s.Ticket:000000}" + "00000" + "01" + "01" + "+" + $"{s.Amount + s.Item2Amount:000000000}"
                + "00001" + "00" + "+" + "00" + "0" + "0" + $"{s.ItemCode:000000}{s.Weight:000000}" + "+" + $"{s.Amount:000000000}{s.Price:0000000}"
                + "0" + "0000" + "00" + "00" + article2 + s.DateTime.PadRight(10).Substring(0, 10);
        }

        /// <summary>Connects to a sales receiver and sends all records in one write.</summary>
        public static void SendSales(string host, int port, IEnumerable<ScaleSale> sales)
        {
            using var client = new TcpClient(host, port);
            var bytes = Encoding.ASCII.GetBytes(string.Concat(sales.Select(ComposeLY)));
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// scale listen &lt;port&gt;: answers AGM records until stopped.
        /// scale send &lt;host&gt; &lt;port&gt; &lt;ticket,item,weight,amount,price&gt;...: sends LY records.
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length == 2 && args[0] == "listen")
            {
                using var stub = new ScaleStub(int.Parse(args[1]));
                Console.WriteLine($"scale stand-in listening on 127.0.0.1:{stub.Port}");
                while (true)
                {
                    Thread.Sleep(200);
                    while (stub.Records.TryDequeue(out var record)) Console.WriteLine("AGM record: " + record);
                }
            }
            if (args.Length >= 4 && args[0] == "send")
            {
                var sales = args.Skip(3).Select(a => a.Split(',').Select(long.Parse).ToArray())
                    .Select(f => new ScaleSale((int)f[0], (int)f[1], (int)f[2], f[3], (int)f[4])).ToList();
                SendSales(args[1], int.Parse(args[2]), sales);
                Console.WriteLine($"sent {sales.Count} LY records");
                return 0;
            }
            Console.Error.WriteLine("usage: scale listen <port> | scale send <host> <port> <ticket,item,weight,amount,price>...");
            return 1;
        }
    }
}
