// Stand-in for the card terminal of part 003 (WelvoLia.PCPOS.MideFen), not the device itself: it reads the
// requests in the layout written at the top of the part's PcPosBuilders.cs, each behind a 2-byte length,
// over TCP or on one end of a pty pair, and answers each with replies computed from the request and from
// its own state (balance, transactions, bills, QR ids, charge PINs).
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace DeviceStubs
{
    public sealed class MideFenTerminalStub : IDisposable
    {
        public const string TerminalId = "21004567";
        public const string CardNumber = "6037991234567012";
        /// <summary>Amount entered at the terminal when the PC sends none (purchase init, top-up, payment service).</summary>
        public const long TerminalAmount = 120000;
        public const string PurchaseTypes = "1:Personal;2:IBAN;3:Account;4:Other";
        private const string Dispose_ = "350000";

        /// <summary>Processing codes served, with their names; the starred flows begin with a card swipe.</summary>
        private static readonly Dictionary<string, string> Operations = new Dictionary<string, string>
        {
            { "000003", "Purchase" }, { "010003", "QR purchase" }, { "020003", "POS purchase" }, { "030003", "POS QR purchase" },
            { "040003", "Purchase init*" }, { "050003", "QR 724 purchase" }, { "110000", "Balance*" }, { "120000", "Bill payment" },
            { "130000", "Bill request*" }, { "140000", "Bill properties" }, { "150000", "Generate bill" }, { "160000", "MCI bill inquiry" },
            { "170000", "MCI bill payment" }, { "180000", "MCI bill request*" }, { "190000", "TCI bill inquiry" }, { "200000", "TCI bill payment" },
            { "210000", "TCI bill request*" }, { "220000", "PIN charge*" }, { "230000", "Top-up*" }, { "240000", "Payment service*" },
            { "250000", "Payment service amount" }, { "260000", "Report" }, { "270000", "Authorized operations" }, { "280000", "Inquiry" },
            { "290000", "Connection test" }, { "300000", "Terminal id" }, { "310000", "QR purchase init" }, { "320000", "QR inquiry" },
            { "330000", "QR inquiry" }, { "340000", "Last receipt" },
        };

        private readonly HypercomPackager _pack = new HypercomPackager();
        private readonly long _declineAbove;
        private readonly string _ignoreCode;
        private readonly TcpListener _listener;
        private readonly SerialPort _serial;
        private readonly object _sync = new object();
        private readonly List<(PcPosMsg Reply, string Qr)> _done = new List<(PcPosMsg, string)>();
        private readonly Dictionary<string, long> _qrIds = new Dictionary<string, long>();
        private readonly List<string> _bills = new List<string>();
        private long _balance = 50000000;
        private int _serialNo;

        /// <summary>Processing code of every request read, in order.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one), or with serialPath serves that end of a pty pair.
        /// Amounts above declineAbove are declined; requests with ignoreCode get no answer.
        /// </summary>
        public MideFenTerminalStub(int port, long declineAbove = 10000000, string ignoreCode = null, string serialPath = null)
        {
            _declineAbove = declineAbove;
            _ignoreCode = ignoreCode;
            if (serialPath != null)
            {
                _serial = new SerialPort(serialPath, 19200);
                _serial.Open();
                new Thread(() => Serve(_serial.BaseStream, false)) { IsBackground = true }.Start();
                return;
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => { using (client) Serve(client.GetStream(), true); }) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            _listener?.Stop();
            _serial?.Close();
        }

        /// <summary>Reads framed requests until the link ends; on TCP the PC's closing message ends the session.</summary>
        private void Serve(Stream stream, bool closeOnDispose)
        {
            try
            {
                byte[] head = new byte[2];
                while (true)
                {
                    stream.ReadExactly(head);
                    byte[] body = new byte[head[0] << 8 | head[1]];
                    stream.ReadExactly(body);
                    PcPosMsg request = new PcPosMsg();
                    _pack.unpack(request, body);
                    string code = request.getString(3);
                    Requests.Enqueue(code);
                    if (code == Dispose_ && closeOnDispose)
                        return;
                    foreach (PcPosMsg reply in Answer(request))
                    {
                        byte[] packed = _pack.pack(reply);
                        stream.Write(new[] { (byte)(packed.Length >> 8), (byte)packed.Length }.Concat(packed).ToArray());
                        stream.Flush();
                    }
                }
            }
            catch (Exception)
            {
                // The link closed, or a request could not be read: the session ends.
            }
        }

        private IEnumerable<PcPosMsg> Answer(PcPosMsg request)
        {
            string code = request.getString(3);
            if (code == _ignoreCode || code == Dispose_)
                yield break;
            if (code == null || !Operations.TryGetValue(code, out string name))
            {
                yield return Message(Common.SSPMti, Common.SSPNack);
                yield break;
            }
            if (name.EndsWith("*"))
            {
                // The customer swipes the card, then takes a moment for the PIN.
                PcPosMsg swipe = Message("0220", code);
                swipe.set(62, CardNumber.Substring(0, 6) + "******" + CardNumber.Substring(12));
                swipe.set(63, Hash(SHA1.HashData, CardNumber));
                yield return swipe;
                Thread.Sleep(200);
            }
            PcPosMsg result;
            lock (_sync)
                result = Result(request, code);
            yield return result;
        }

        private PcPosMsg Result(PcPosMsg request, string code)
        {
            PcPosMsg reply = Message(Common.SSPMti, code);
            reply.set(39, Common.SSPAckRes);
            reply.set(41, TerminalId);
            reply.set(46, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            string amount = request.getString(4);
            switch (code)
            {
                case "110000":
                    reply.set(6, _balance.ToString());
                    return reply;
                case "040003": case "020003": case "030003":
                    reply.set(57, PurchaseTypes);
                    return Approve(request, reply, amount ?? TerminalAmount.ToString());
                case "000003": case "010003": case "250000":
                    return Approve(request, reply, amount);
                case "240000": case "230000":
                    return Approve(request, reply, TerminalAmount.ToString());
                case "310000":
                    string qrId = "QR" + (++_serialNo).ToString("000000");
                    _qrIds[qrId] = long.Parse(amount);
                    reply.set(57, qrId);
                    reply.set(54, amount);
                    return reply;
                case "050003":
                    string id = request.getString(62) ?? string.Empty;
                    if (!_qrIds.Remove(id, out long qrAmount))
                        return NotFound(reply);
                    return Approve(request, reply, qrAmount.ToString());
                case "220000":
                    PcPosMsg charge = Approve(request, reply, TerminalAmount.ToString());
                    string pin = new string(SHA256.HashData(Encoding.ASCII.GetBytes(charge.getString(11))).Take(16).Select(b => (char)('0' + b % 10)).ToArray());
                    charge.set(58, pin);
                    charge.set(59, "CS" + charge.getString(37));
                    charge.set(60, "*141*" + pin + "#");
                    return charge;
                case "120000": case "130000":
                    string billId = request.getString(105) ?? "1234567890123";
                    string paymentId = request.getString(106) ?? "1200160";
                    PcPosMsg paid = Approve(request, reply, BillAmount(paymentId).ToString());
                    if (paid.getString(39) == Common.SSPAckRes)
                        _bills.Add(billId + ":" + paymentId);
                    return paid;
                case "140000":
                    long[] dues = (request.getString(106) ?? string.Empty).Split(',').Select(BillAmount).ToArray();
                    reply.set(54, dues.Sum().ToString());
                    reply.set(57, string.Join(";", (request.getString(105) ?? string.Empty).Split(',').Zip(dues, (b, a) => b + ":" + a)));
                    return reply;
                case "150000":
                    reply.set(54, _bills.Sum(b => BillAmount(b.Substring(b.IndexOf(':') + 1))).ToString());
                    reply.set(57, string.Join(";", _bills));
                    return reply;
                case "160000": case "190000":
                    reply.set(54, PhoneDebt(request).ToString());
                    return reply;
                case "170000": case "200000": case "180000": case "210000":
                    return Approve(request, reply, PhoneDebt(request).ToString());
                case "260000":
                    string[] criteria = (request.getString(109) ?? "5").Split(';');
                    List<PcPosMsg> listed = _done.Select(t => t.Reply).Where(t => criteria[0] == "5" || ReportAction(t.getString(3)) == criteria[0]).ToList();
                    reply.set(54, listed.Sum(t => long.Parse(t.getString(6))).ToString());
                    reply.set(57, string.Join(";", listed.Select(t => t.getString(11) + ":" + long.Parse(t.getString(6)))));
                    return reply;
                case "270000":
                    reply.set(57, string.Join(";", Operations.Select(o => o.Key + ":" + o.Value.TrimEnd('*'))));
                    return reply;
                case "280000":
                    return Copy(_done.LastOrDefault(t => t.Reply.getString(37) == request.getString(37)).Reply, reply);
                case "320000": case "330000":
                    return Copy(_done.LastOrDefault(t => t.Qr != null && t.Qr == request.getString(62)).Reply, reply);
                case "340000":
                    return Copy(_done.LastOrDefault().Reply, reply);
                case "290000":
                    reply.set(47, "MideFen stand-in 1.0");
                    return reply;
                default:
                    return reply;
            }
        }

        /// <summary>Approves the amount, or declines it above the limit or the balance, and records approved ones.</summary>
        private PcPosMsg Approve(PcPosMsg request, PcPosMsg reply, string amount)
        {
            long value = long.Parse(amount);
            reply.set(11, (++_serialNo).ToString("000000"));
            reply.set(37, DateTime.Now.ToString("yyMMdd") + _serialNo.ToString("000000"));
            reply.set(38, (_serialNo + 500000).ToString("000000"));
            reply.set(54, value.ToString());
            if (value > _declineAbove || value > _balance)
            {
                reply.set(39, Common.SSPNackRes);
                return reply;
            }
            _balance -= value;
            reply.set(6, value.ToString());
            reply.set(62, CardNumber.Substring(0, 6) + "******" + CardNumber.Substring(12));
            reply.set(63, Hash(SHA1.HashData, CardNumber));
            if (reply.getString(3).EndsWith("0003"))
                reply.set(60, Hash(SHA256.HashData, CardNumber));
            _done.Add((reply, request.getString(62)));
            return reply;
        }

        private static PcPosMsg Copy(PcPosMsg found, PcPosMsg reply)
        {
            if (found == null)
                return NotFound(reply);
            foreach (int fldno in new[] { 6, 11, 37, 38, 46, 54, 60, 62, 63 }.Where(found.hasField))
                reply.set(fldno, found.getString(fldno));
            return reply;
        }

        private static PcPosMsg NotFound(PcPosMsg reply)
        {
            reply.set(39, Common.SSPNoTransactionRes);
            return reply;
        }

        private static PcPosMsg Message(string mti, string code)
        {
            PcPosMsg msg = new PcPosMsg(mti);
            msg.set(3, code);
            return msg;
        }

        /// <summary>A payment id holds the amount in thousands of rials ahead of its last five digits.</summary>
        private static long BillAmount(string paymentId) =>
            paymentId.Length > 5 && long.TryParse(paymentId.Substring(0, paymentId.Length - 5), out long k) ? k * 1000 : 0;

        /// <summary>The debt of a phone line: its digit sum in thousands, three times that for the full-time bill.</summary>
        private static long PhoneDebt(PcPosMsg request) =>
            (request.getString(102) ?? "09121234567").Where(char.IsAsciiDigit).Sum(c => c - '0') * 1000L * (request.getString(107) == "2" ? 3 : 1);

        private static string ReportAction(string code) => code switch
        {
            "120000" or "130000" or "170000" or "180000" or "200000" or "210000" => "2",
            "220000" => "3",
            "230000" => "4",
            "240000" or "250000" => "7",
            _ => "1",
        };

        private static string Hash(Func<byte[], byte[]> hash, string text) => Convert.ToHexString(hash(Encoding.ASCII.GetBytes(text)));

        /// <summary>
        /// midefen &lt;port&gt; [declineAbove] [ignoreCode]: answers on 127.0.0.1 until stopped.
        /// midefen serial &lt;pty path&gt; [declineAbove] [ignoreCode]: answers on one end of a pty pair.
        /// </summary>
        public static int Run(string[] args)
        {
            bool serial = args.Length > 1 && args[0] == "serial";
            string[] rest = serial ? args[2..] : args.Length > 0 ? args[1..] : args;
            if ((!serial && (args.Length == 0 || !int.TryParse(args[0], out _))) || rest.Length > 2)
            {
                Console.Error.WriteLine("usage: midefen <port> [declineAbove] [ignoreCode] | midefen serial <pty path> [declineAbove] [ignoreCode]");
                return 1;
            }
            long limit = rest.Length > 0 ? long.Parse(rest[0]) : 10000000;
            using var stub = serial ? new MideFenTerminalStub(0, limit, rest.ElementAtOrDefault(1), args[1])
                                    : new MideFenTerminalStub(int.Parse(args[0]), limit, rest.ElementAtOrDefault(1));
            Console.WriteLine(serial ? $"MideFen terminal stand-in on {args[1]}" : $"MideFen terminal stand-in listening on 127.0.0.1:{stub.Port}");
            while (true)
            {
                Thread.Sleep(200);
                while (stub.Requests.TryDequeue(out string code))
                    Console.WriteLine("request " + code + " " + (code == Dispose_ ? "PC side closing" : Operations.TryGetValue(code ?? string.Empty, out string n) ? n.TrimEnd('*') : "(unknown)"));
            }
        }
    }
}
