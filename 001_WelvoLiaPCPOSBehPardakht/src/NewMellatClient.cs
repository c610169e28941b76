/*
 * Sends a purchase to the POS as one UTF-8 JSON object over a new TCP connection for each call,
 * then hands the reply text to NewMellatResponse.Parse. The constructor fixes host, port and a
 * timeout that every later read reuses. PurchaseAsync builds the payload, connects through
 * ConnectAsync, writes the bytes, and then calls ReadResponseAsync. That method keeps reading
 * until HoldsWholeJson reports a complete value with nothing more buffered, or until the peer
 * closes. No state is shared between calls except the read-only settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WelvoLia.PCPOS.BehPardakht
{
    public sealed class NewMellatClient
    {
        /// <summary>
        /// Produces compact output; dictionary keys are written as given, for example
        /// {"ServiceCode":"1","Amount":"1500"}.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new()
        {
            PropertyNamingPolicy = null,
            WriteIndented = false
        };

        private readonly string _host;
        private readonly int _port;
        private readonly TimeSpan _timeout;

        public NewMellatClient(string host, int port, TimeSpan? timeout = null)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                throw new ArgumentException("Host cannot be null or whitespace.", nameof(host));
            }

            if (port <= 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(port), port, "Port must be between 1 and 65535.");
            }

            _host = host.Trim();
            _port = port;
            // A null, zero or negative timeout falls back to three minutes, and a value such as 30
            // seconds is kept; it later becomes both the stream timeouts and the limit on each
            // single read.
            _timeout = timeout is { } t && t > TimeSpan.Zero ? t : TimeSpan.FromMinutes(3);
        }

        /// <summary>
        /// Sends a purchase request to the new Mellat POS.
        /// </summary>
        /// <param name="amount">Purchase amount that should be sent to the POS. Fractional values are rounded to a whole number; negative values become zero.</param>
        public async Task<NewMellatResponse> PurchaseAsync(decimal amount, CancellationToken token, string? pcId = null)
        {
            // Rounds half away from zero, so 1500.5 becomes 1501 and -2.5 becomes -3, which the
            // next check then clamps to 0; format "0" with the invariant culture then writes the
            // digits with no decimal point or group separators.
            var normalizedAmount = Math.Round(amount, 0, MidpointRounding.AwayFromZero);
            if (normalizedAmount < 0)
            {
                normalizedAmount = 0;
            }

            var payload = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["ServiceCode"] = "1",
                ["Amount"] = normalizedAmount.ToString("0", CultureInfo.InvariantCulture)
            };

            // PcID is sent only when it is non-blank, and it is trimmed first.
            if (!string.IsNullOrWhiteSpace(pcId))
            {
                payload["PcID"] = pcId.Trim();
            }

            var json = JsonSerializer.Serialize(payload, SerializerOptions);

            // The connection lives only for this call and is closed when the method leaves,
            // whether it returns or throws.
            using var client = new TcpClient();
            await ConnectAsync(client, token).ConfigureAwait(false);

            using var stream = client.GetStream();
            // Three minutes becomes 180000 ms; these properties govern synchronous reads and
            // writes, so the async read below gets its own limit from a cancellation source.
            stream.ReadTimeout = (int)_timeout.TotalMilliseconds;
            stream.WriteTimeout = (int)_timeout.TotalMilliseconds;

            var requestBytes = Encoding.UTF8.GetBytes(json);
            await stream.WriteAsync(requestBytes, 0, requestBytes.Length, token).ConfigureAwait(false);

            var responseBytes = await ReadResponseAsync(stream, token).ConfigureAwait(false);
            // NUL, CR and LF padding is stripped; a reply made only of those characters ends up
            // empty and is rejected next.
            var responseString = Encoding.UTF8.GetString(responseBytes).Trim('\0', '\r', '\n');

            if (string.IsNullOrWhiteSpace(responseString))
            {
                throw new InvalidOperationException("Empty response received from Mellat POS.");
            }

            return NewMellatResponse.Parse(responseString);
        }

        /// <summary>
        /// Task.Delay(-1, token) never finishes on its own, so it wins the race only when the
        /// caller cancels; the wait for the connection itself has no time limit from _timeout.
        /// </summary>
        private async Task ConnectAsync(TcpClient client, CancellationToken token)
        {
            var connectTask = client.ConnectAsync(_host, _port);
            var completedTask = await Task.WhenAny(connectTask, Task.Delay(-1, token)).ConfigureAwait(false);

            if (completedTask != connectTask)
            {
                client.Close();
                throw new OperationCanceledException(token);
            }

            // Awaiting the finished connect task rethrows its failure, for example a refused
            // connection, to the caller.
            await connectTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Reads until a read returns zero, or the bytes so far hold one whole JSON value and no
        /// more are buffered right now, so a reply split across a pause is read whole.
        /// </summary>
        private async Task<byte[]> ReadResponseAsync(NetworkStream stream, CancellationToken token)
        {
            // Each pass reads up to 4096 bytes and appends them to the memory stream until the
            // reply is judged complete.
            var buffer = new byte[4096];

            using var ms = new MemoryStream();
            do
            {
                int bytesRead;
                // The linked source gives every single read its own _timeout while still honouring
                // the caller's token.
                using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    readCts.CancelAfter(_timeout);
                    try
                    {
                        bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, readCts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (!token.IsCancellationRequested)
                    {
                        throw new TimeoutException("Timed out while waiting for Mellat POS response.");
                    }
                }

                // Zero bytes means the POS closed the connection, so whatever has arrived is
                // returned.
                if (bytesRead <= 0)
                {
                    break;
                }

                ms.Write(buffer, 0, bytesRead);
            }
            while (stream.DataAvailable || !HoldsWholeJson(ms));

            // Reached when the peer closed before sending anything.
            if (ms.Length == 0)
            {
                throw new InvalidOperationException("No data was received from Mellat POS.");
            }

            return ms.ToArray();
        }

        /// <summary>
        /// True once the bytes begin with one whole JSON value, or with something that is no JSON
        /// at all (the parse then reports it); bytes after the value are not looked at.
        /// </summary>
        private static bool HoldsWholeJson(MemoryStream ms)
        {
            // GetBuffer avoids a copy but can be longer than the data, so the span is cut to
            // Length; isFinalBlock false makes a truncated value return false instead of throwing.
            var reader = new Utf8JsonReader(ms.GetBuffer().AsSpan(0, (int)ms.Length), isFinalBlock: false, state: default);
            try
            {
                // Read takes the first token and TrySkip moves past the end of an object or array,
                // so both return true only once the closing brace is present; an empty buffer
                // returns false and reading continues.
                return reader.Read() && reader.TrySkip();
            }
            catch (JsonException)
            {
                // Bytes that cannot be JSON end the loop, and the later parse raises the error.
                return true;
            }
        }
    }
}
