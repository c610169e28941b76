// Stand-in for the acquirer's IBAN web service of part 002, not the service itself: HTTP on
// 127.0.0.1 that answers an IbanRowNumberRequest with the row number of each IBAN from its table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace DeviceStubs
{
    public sealed class PcPosIbanServiceStub : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly IReadOnlyDictionary<string, int> _rows;

        public string Url { get; }

        public PcPosIbanServiceStub(int port, IReadOnlyDictionary<string, int> rows)
        {
            _rows = rows;
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var bytes = Encoding.UTF8.GetBytes(Answer(reader.ReadToEnd()));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>A row per IBAN in the order asked; an unknown IBAN (or bad JSON) gets an error answer without rows.</summary>
        private string Answer(string json)
        {
            string[] ibans;
            try { ibans = JsonDocument.Parse(json).RootElement.GetProperty("ibans").EnumerateArray().Select(e => e.GetString() ?? "").ToArray(); }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException) { ibans = new[] { "" }; }
            var unknown = ibans.Where(iban => !_rows.ContainsKey(iban)).ToList();
            return unknown.Count == 0
                ? JsonSerializer.Serialize(new { Output = ibans.Select(iban => new { RowNo = _rows[iban] }), Result = "200", Description = "OK", ErrorCode = 0 })
                : JsonSerializer.Serialize(new { Output = Array.Empty<object>(), Result = "404", Description = "Unknown IBAN " + string.Join(",", unknown), ErrorCode = 404 });
        }

        /// <summary>iban-service &lt;port&gt; &lt;IBAN=row&gt;...: answers until stopped.</summary>
        public static int Run(string[] args)
        {
            var rows = args.Skip(1).Select(a => a.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => int.Parse(p[1]));
            if (args.Length < 2 || rows.Count != args.Length - 1)
            {
                Console.Error.WriteLine("usage: iban-service <port> <IBAN=row>...");
                return 1;
            }
            using var stub = new PcPosIbanServiceStub(int.Parse(args[0]), rows);
            Console.WriteLine($"IBAN web service stand-in at {stub.Url} with {rows.Count} IBANs");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
