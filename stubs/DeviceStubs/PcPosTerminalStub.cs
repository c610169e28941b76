// Stand-in for a Belrotor card terminal (part 002), not the device itself: it sits on the far end
// of a serial link (a pseudo-terminal pair made with socat), acks the PC's Inm and request frames
// and answers sales, reports and searches from the sales done since it started.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace DeviceStubs
{
    /// <summary>One sale as the terminal logs it.</summary>
    public sealed record PcPosSale(int TransactionNo, long Amount, string ProcessingCode, string ResponseCode, string Rrn, string OrderId, DateTime Time);

    public sealed class PcPosTerminalStub : IDisposable
    {
        // Frames: packet type digit, version digit, body in hexadecimal, LF.
        private const char Inm = '1', Ack = '2', Nack = '3', Request = '4', Response = '5';

        private readonly SerialPort _port;
        private readonly Thread _thread;
        private readonly long _declineAbove;
        private volatile bool _stopped;

        public string TerminalId { get; }
        public string MerchantId { get; }
        public string CardNo { get; }
        /// <summary>The fields of each request, in order.</summary>
        public ConcurrentQueue<Dictionary<string, string>> Requests { get; } = new();
        /// <summary>The packet types the PC closed exchanges with (Ack or Nack).</summary>
        public ConcurrentQueue<char> Closings { get; } = new();
        public List<PcPosSale> Sales { get; } = new();

        /// <summary>Opens the serial port; sales above declineAbove are declined with code 51.</summary>
        public PcPosTerminalStub(string portName, long declineAbove, string terminalId = "12345678",
            string merchantId = "000000012345678", string cardNo = "6037991234567890")
        {
            _declineAbove = declineAbove;
            (TerminalId, MerchantId, CardNo) = (terminalId, merchantId, cardNo);
            _port = new SerialPort(portName, 115200) { ReadTimeout = 200 };
            _port.Open();
            _thread = new Thread(ReadLoop) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _stopped = true;
            _thread.Join(1000);
            _port.Dispose();
        }

        private void ReadLoop()
        {
            var frame = new List<byte>();
            while (!_stopped)
            {
                int b;
                try { b = _port.ReadByte(); }
                catch (TimeoutException) { continue; }
                catch (Exception e) when (e is IOException || e is InvalidOperationException) { return; }
                if (b != '\n') { frame.Add((byte)b); continue; }
                Handle(Encoding.ASCII.GetString(frame.ToArray()));
                frame.Clear();
            }
        }

        private void Handle(string frame)
        {
            if (frame.Length < 2) return;
            switch (frame[0])
            {
                case Inm:
                    Send(Ack, '1', Array.Empty<byte>());
                    break;
                case Request:
                    var fields = frame.Length == 2 ? new Dictionary<string, string>()
                        : JsonSerializer.Deserialize<Dictionary<string, string>>(Convert.FromHexString(frame[2..]))!;
                    Requests.Enqueue(fields);
                    Send(Ack, '1', Array.Empty<byte>());
                    // A real terminal answers once the card is read; the pause also keeps the
                    // answer apart from the ack.
                    Thread.Sleep(150);
                    fields.TryGetValue("FunctionCode", out var function);
                    if (function == "0013") Send(Response, '2', Encoding.ASCII.GetBytes(Report(fields)));
                    else if (function == "0015") Send(Response, '2', Encoding.ASCII.GetBytes(Search(fields)));
                    else Send(Response, '1', Sale(fields));
                    break;
                case Ack:
                case Nack:
                    Closings.Enqueue(frame[0]);
                    break;
            }
        }

        private void Send(char type, char version, byte[] body)
        {
            var bytes = Encoding.ASCII.GetBytes(type.ToString() + version + Convert.ToHexString(body) + "\n");
            _port.Write(bytes, 0, bytes.Length);
        }

        private static string Field(string value, int width) => (value ?? "").PadRight(width, '\0')[..width];

        /// <summary>The sale answer in UTF-16: fixed-width fields padded with NUL, the date as eight words.</summary>
        private byte[] Sale(Dictionary<string, string> fields)
        {
            var now = DateTime.Now;
            var amount = long.Parse(fields.GetValueOrDefault("Amount", "0"));
            var code = amount > _declineAbove ? "51" : "00";
            PcPosSale sale;
            lock (Sales)
            {
                sale = new PcPosSale(Sales.Count + 1, amount, fields.GetValueOrDefault("ProcessingCode", "000000"), code,
                    $"{now:yyMMdd}{Sales.Count + 1:000000}", fields.GetValueOrDefault("OrderId", ""), now);
                Sales.Add(sale);
            }
            var date = new[] { now.Year, now.Month, (int)now.DayOfWeek, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond };
            var text = Field(code, 4) + Field(amount.ToString(), 13) + Field(CardNo[..6] + "******" + CardNo[^4..], 17)
                + Field(sale.ProcessingCode, 7) + Field(sale.TransactionNo.ToString("000000"), 7) + Field("", 6)
                + new string(date.Select(w => (char)w).ToArray()) + Field(sale.Rrn, 13)
                + Field(code == "00" ? Random.Shared.Next(1000000).ToString("000000") : "", 7)
                + Field(TerminalId, 9) + Field(MerchantId, 16) + Field("", 30);
            return Encoding.Unicode.GetBytes(text);
        }

        private string Record(PcPosSale s) => s.ProcessingCode[^2..] + s.Amount.ToString("000000000000") + s.TransactionNo.ToString("000000")
            + s.Time.ToString("yyyyMMddHHmmss") + CardNo[..6] + "**" + CardNo[^4..] + s.Rrn + s.ResponseCode + s.OrderId.Length.ToString("00") + s.OrderId;

        /// <summary>
        /// Data length, the length of the details (3 digits, so at most 999), then the details; when
        /// they do not fit, the newest records are kept.
        /// </summary>
        private static string Details(IEnumerable<string> records)
        {
            var details = "";
            foreach (var record in records.Reverse().TakeWhile(r => details.Length + r.Length <= 999)) details = record + details;
            return (details.Length + 3).ToString("0000") + details.Length.ToString("000") + details;
        }

        private string Report(Dictionary<string, string> fields)
        {
            lock (Sales) return Details(Sales.TakeLast(int.Parse(fields.GetValueOrDefault("ReportCount", "0"))).Select(Record));
        }

        /// <summary>Matches each "Search..." filter (length-prefixed) against the sales; adds PAN, terminal and merchant id.</summary>
        private string Search(Dictionary<string, string> fields)
        {
            var orderId = fields.TryGetValue("SearchOrderId", out var tlv) ? tlv[2..] : null;
            lock (Sales)
                return Details(Sales.Where(s => orderId == null || s.OrderId == orderId)
                    .Select(s => Record(s) + CardNo + Field(TerminalId, 8) + Field(MerchantId, 15)));
        }

        /// <summary>pcpos-terminal &lt;port&gt; &lt;decline above&gt; [terminalId merchantId]: answers until stopped.</summary>
        public static int Run(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("usage: pcpos-terminal <serial port> <decline above> [terminalId merchantId]");
                return 1;
            }
            using var stub = args.Length == 4 ? new PcPosTerminalStub(args[0], long.Parse(args[1]), args[2], args[3])
                : new PcPosTerminalStub(args[0], long.Parse(args[1]));
            Console.WriteLine($"terminal stand-in on {args[0]}, terminal {stub.TerminalId}, merchant {stub.MerchantId}");
            var shown = 0;
            while (true)
            {
                Thread.Sleep(200);
                lock (stub.Sales)
                    foreach (var s in stub.Sales.Skip(shown)) Console.WriteLine($"sale {s.TransactionNo}: {s.Amount} code {s.ResponseCode} order {s.OrderId}");
                shown = stub.Sales.Count;
            }
        }
    }
}
