// Stand-in for the card terminal of part 001 that speaks the framed protocol, not the device itself:
// over TCP it takes one request frame per connection (four ASCII digits of the whole frame length, a
// tag-length-value body, the body's CRC-16/ARC low byte first) and answers a reply frame built from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStubs
{
    public sealed class TlvTerminalStub : IDisposable
    {
        /// <summary>Bank reason code answered for an amount above the limit (exceeds amount limit).</summary>
        public const string DeclineCode = "61";
        public const string Card = "1111222233334444";
        public const string TerminalNo = "00012345";
        public const string AccountNo = "00000123456789";

        private readonly TcpListener _listener;
        private readonly long _limit;
        private int _serial;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 (port 0 takes a free one); amounts above limit are declined.</summary>
        public TlvTerminalStub(int port, long limit)
        {
            _limit = limit;
            _listener = LoopbackServer.Start(port, stream => Answer(ReadFrame(stream)));
        }

        public void Dispose() => _listener.Stop();

        /// <summary>Reads the length digits, then the rest of the frame they declare.</summary>
        private static byte[] ReadFrame(Stream stream)
        {
            var header = new byte[4];
            stream.ReadExactly(header);
            if (!int.TryParse(Encoding.ASCII.GetString(header), NumberStyles.None, CultureInfo.InvariantCulture, out var length) || length < 6)
                return header;
            var frame = new byte[length];
            header.CopyTo(frame, 0);
            stream.ReadExactly(frame, 4, length - 4);
            return frame;
        }

        /// <summary>
        /// Approves ("00") or declines an amount above the limit; a request whose length, CRC or
        /// items do not check out gets "FE" (invalid data) alone.
        /// </summary>
        private byte[] Answer(byte[] request)
        {
            var items = ParseRequest(request);
            if (items == null || !items.TryGetValue(0xA2, out var pcode) || !items.TryGetValue(0xB0, out var amount)
                || !long.TryParse(Convert.ToHexString(amount), NumberStyles.None, CultureInfo.InvariantCulture, out var value))
                return Frame((0xC0, Encoding.ASCII.GetBytes("FE")));

            var n = Interlocked.Increment(ref _serial);
            var now = DateTime.Now;
            var status = value > _limit ? DeclineCode : "00";
            return Frame(
                (0xC0, Encoding.ASCII.GetBytes(status)),
                (0xA2, pcode),
                (0xB0, amount),
                (0xC1, Bcd($"{n % 1000000:000000}")),
                (0xC2, Bcd(TerminalNo + $"{n % 10000:0000}")),
                (0xC3, Encoding.ASCII.GetBytes(PersianDate(now))),
                (0xC4, Encoding.ASCII.GetBytes(now.ToString("HH:mm"))),
                (0xC5, Bcd(Card.Substring(12))),
                (0xC6, Bcd(Card.Substring(0, 6))),
                (0xC7, Bcd(TerminalNo)),
                (0xC8, Bcd(AccountNo)),
                (0xA4, items.TryGetValue(0xA4, out var pcId) ? pcId : Array.Empty<byte>()));
        }

        /// <summary>The body's items by tag, or null when the length, CRC or an item does not fit.</summary>
        private static Dictionary<byte, byte[]>? ParseRequest(byte[] frame)
        {
            if (frame.Length < 6 || Encoding.ASCII.GetString(frame, 0, 4) != frame.Length.ToString("0000"))
                return null;
            var body = frame.AsSpan(4, frame.Length - 6);
            if (Crc16(body) != (frame[^2] | frame[^1] << 8))
                return null;
            var items = new Dictionary<byte, byte[]>();
            for (var i = 0; i < body.Length; i += 2 + body[i + 1])
            {
                if (i + 2 > body.Length || i + 2 + body[i + 1] > body.Length)
                    return null;
                items[body[i]] = body.Slice(i + 2, body[i + 1]).ToArray();
            }
            return items;
        }

        /// <summary>Frames tag-length-value items: length digits, body, CRC low byte first.</summary>
        public static byte[] Frame(params (byte Tag, byte[] Value)[] items)
        {
            var body = new List<byte>();
            foreach (var (tag, value) in items)
            {
                body.Add(tag);
                body.Add((byte)value.Length);
                body.AddRange(value);
            }
            var crc = Crc16(body.ToArray());
            var frame = new List<byte>(Encoding.ASCII.GetBytes((body.Count + 6).ToString("0000")));
            frame.AddRange(body);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        /// <summary>CRC-16/ARC, bit by bit: polynomial 0x8005 reflected, initial value 0.</summary>
        public static ushort Crc16(ReadOnlySpan<byte> data)
        {
            ushort crc = 0;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>A date as the terminal gives it: Persian calendar, yyyy/MM/dd.</summary>
        internal static string PersianDate(DateTime day)
        {
            var calendar = new PersianCalendar();
            return $"{calendar.GetYear(day):0000}/{calendar.GetMonth(day):00}/{calendar.GetDayOfMonth(day):00}";
        }

        /// <summary>Packs an even number of digits two to a byte.</summary>
        public static byte[] Bcd(string digits) => Convert.FromHexString(digits);

        /// <summary>tlv-terminal listen &lt;port&gt; [limit]: answers purchases until stopped.</summary>
        public static int Run(string[] args)
        {
            if (args.Length is 2 or 3 && args[0] == "listen")
            {
                using var stub = new TlvTerminalStub(int.Parse(args[1]), args.Length == 3 ? long.Parse(args[2]) : 10_000_000);
                Console.WriteLine($"framed terminal stand-in listening on 127.0.0.1:{stub.Port}, approving up to {stub._limit}");
                Thread.Sleep(Timeout.Infinite);
            }
            Console.Error.WriteLine("usage: tlv-terminal listen <port> [limit]");
            return 1;
        }
    }
}
