// Stand-in for the card terminal of part 001 that speaks JSON over TCP (NewMellatClient), not the
// device itself: per connection it reads one JSON purchase request and answers one JSON reply built
// from it, then closes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace DeviceStubs
{
    public sealed class JsonTerminalStub : IDisposable
    {
        /// <summary>ReturnCode of an approved purchase, and of one declined for its amount.</summary>
        public const int Approved = 100, Declined = 109;

        private readonly TcpListener _listener;
        private readonly decimal _limit;
        private int _serial;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 (port 0 takes a free one); amounts above limit are declined.</summary>
        public JsonTerminalStub(int port, decimal limit)
        {
            _limit = limit;
            _listener = LoopbackServer.Start(port, stream => JsonSerializer.SerializeToUtf8Bytes(Answer(ReadRequest(stream))));
        }

        public void Dispose() => _listener.Stop();

        /// <summary>Reads until the bytes so far make one whole JSON value (the client does not close its side).</summary>
        private static JsonElement ReadRequest(Stream stream)
        {
            var received = new MemoryStream();
            var buffer = new byte[1024];
            while (true)
            {
                var count = stream.Read(buffer, 0, buffer.Length);
                if (count == 0)
                    throw new EndOfStreamException();
                received.Write(buffer, 0, count);
                try
                {
                    using var json = JsonDocument.Parse(received.ToArray());
                    return json.RootElement.Clone();
                }
                catch (JsonException) { }
            }
        }

        /// <summary>Approves ServiceCode 1 up to the limit, echoing Amount and PcID; anything else is declined.</summary>
        private Dictionary<string, object> Answer(JsonElement request)
        {
            string? Text(string name) => request.ValueKind == JsonValueKind.Object && request.TryGetProperty(name, out var v) ? v.ToString() : null;
            var amount = Text("Amount");
            var approved = Text("ServiceCode") == "1"
                && decimal.TryParse(amount, NumberStyles.None, CultureInfo.InvariantCulture, out var value) && value <= _limit;
            var n = Interlocked.Increment(ref _serial);
            var now = DateTime.Now;
            var reply = new Dictionary<string, object>
            {
                ["ReturnCode"] = approved ? Approved : Declined,
                ["ReasonCode"] = approved ? "00" : TlvTerminalStub.DeclineCode,
                ["PAN"] = TlvTerminalStub.Card.Substring(0, 6) + "******" + TlvTerminalStub.Card.Substring(12),
                ["AccountNo"] = TlvTerminalStub.AccountNo,
                ["SerialTransaction"] = $"{n:000000}",
                ["TraceNumber"] = TlvTerminalStub.TerminalNo + $"{n % 10000:0000}",
                ["TerminalNo"] = TlvTerminalStub.TerminalNo,
                ["TransactionDate"] = TlvTerminalStub.PersianDate(now),
                ["TransactionTime"] = now.ToString("HH:mm:ss"),
                ["Amount"] = amount ?? "",
                ["RequestId"] = $"{n}",
            };
            if (Text("PcID") is { } pcId)
                reply["PcID"] = pcId;
            return reply;
        }

        /// <summary>json-terminal listen &lt;port&gt; [limit]: answers purchases until stopped.</summary>
        public static int Run(string[] args)
        {
            if (args.Length is 2 or 3 && args[0] == "listen")
            {
                using var stub = new JsonTerminalStub(int.Parse(args[1]), args.Length == 3 ? decimal.Parse(args[2], CultureInfo.InvariantCulture) : 10_000_000);
                Console.WriteLine($"JSON terminal stand-in listening on 127.0.0.1:{stub.Port}, approving up to {stub._limit}");
                Thread.Sleep(Timeout.Infinite);
            }
            Console.Error.WriteLine("usage: json-terminal listen <port> [limit]");
            return 1;
        }
    }
}
