using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DibalM525
{
    /// <summary>
    /// Listens for connections from scales and raises OnSaleReceived once for each LY record read.
    /// </summary>
    public class DibalSalesReceiver
    {
        private TcpListener? _listener;
        private CancellationTokenSource? _cts;

        // Callback to process received sales
        public event Action<Register_LY>? OnSaleReceived;

        /// <summary>
        /// Starts listening for connections from the balance
        /// </summary>
        /// <param name="port">Port on which to listen (must match RX in settings)</param>
        public void Start(string serverIp, int port)
        {
            _cts = new CancellationTokenSource();
            _listener = new TcpListener(IPAddress.Parse(serverIp), port);
            _listener.Start();
            // Not awaited, so Start returns at once while accepting goes on in the background.
            AcceptLoop();
        }

        public void Stop()
        {
            _cts?.Cancel();
            _listener?.Stop();
        }

        private async Task AcceptLoop()
        {
            // Accept errors are swallowed and the loop tries again. Stop ends the loop through the
            // token, or by stopping the listener so the pending accept fails.
            var cancelTask = Task.Delay(Timeout.Infinite, _cts!.Token);
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // Correct way to cancel TcpListener in NETStandard 2.0:
                    var acceptTask = _listener.AcceptTcpClientAsync();
                    var completed = await Task.WhenAny(acceptTask, cancelTask);
                    if (completed == cancelTask)
                        break;

                    var client = acceptTask.Result;
                    // Not awaited, so several scales can be served at once. Exceptions from a
                    // connection, including parse errors and handler exceptions, are not observed.
                    HandleClient(client);
                }
                catch
                {
                }
            }
        }

        private async Task HandleClient(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // Buffer to accommodate multiple LY records (if the scale sends 100 at once)
                // LY = 130 chars. 100 items = 13,000 bytes.
                byte[] buffer = new byte[13000];
                // Reads until the scale closes the connection; bytes short of a full record wait
                // at the front of the buffer for the rest of it.
                int bytesRead, kept = 0;

                while ((bytesRead = await stream.ReadAsync(buffer, kept, buffer.Length - kept)) > 0)
                {
                    bytesRead += kept;
                    // We need to determine the number of sub-records. assuming all have the same size (130)
                    int recordSize = 130;
                    // Trailing bytes short of a full 130-character record are kept for the next
                    // read; 275 bytes gives two records and 15 bytes kept.
                    int count = bytesRead / recordSize;

                    for (int i = 0; i < count; i++)
                    {
                        string rawRecord = Encoding.ASCII.GetString(buffer, (i * recordSize), recordSize);

                        // Clean null characters if necessary
                        rawRecord = rawRecord.Replace('\0', ' ');

                        if (!string.IsNullOrWhiteSpace(rawRecord))
                        {
                            // Parse and trigger event
                            var registro = DibalRecordParser.ParseLY(rawRecord);
                            // Handlers run on the connection's continuation thread, not a UI
                            // thread.
                            OnSaleReceived?.Invoke(registro);
                        }
                    }
                    kept = bytesRead - count * recordSize;
                    Array.Copy(buffer, count * recordSize, buffer, 0, kept);
                }
            }
        }
    }
}
