/*
 * Builds fixed-width AGM item commands and sends them to scales over TCP. BuildAgmRegister turns a
 * DibalItemModel into one text line. SendAgmRegisterAsync opens a new connection, writes that line
 * with a newline and waits for one reply; only "OK" counts as success. SendItemsAsRegistersAsync
 * repeats this for every item on every scale in turn and folds the outcomes into one result per
 * scale. Null arguments throw, but failures during a send come back as failed results rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DibalM525
{
    public static class DibalProtocol
    {
        public const int DefaultTimeoutMs = 10_000;

        /// <summary>
        /// Builds an AGM command for the Dibal register.
        /// </summary>
        public static string BuildAgmRegister(DibalItemModel item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Commas, including the Arabic comma, and parentheses become spaces, and the text is
            // then padded or cut to exactly 20 characters: "Beef (1kg)" becomes "Beef  1kg "
            // followed by ten more spaces.
            var descAr = (item.Description ?? string.Empty).Replace(",", " ").Replace("،", " ").Replace(")", " ").Replace("(", " ");
            descAr = (descAr + new string(' ', 20)).Substring(0, 20);
            // The English description field is always sent as 20 spaces.
            var descEn = new string(' ', 20);

            int unidadPesa = item.Weighed ? 0 : 1;
            int precio = item.Price;
            int flagForzarImporte = 0;
            // An item whose price must be entered at sale time is sent with price 0 and the flag
            // near the end of the line set to 1.
            if (item.PriceMustBeEntered) { flagForzarImporte = 1; precio = 0; }

            // Group is 1 for weighed and 2 for other items, or 3 and 4 when the price must be
            // entered. Section is CategoryId, except 98 for weighed and 99 for other items when
            // the price must be entered.
            int grupo = GetRegisterItemCodeGroup(item.PriceMustBeEntered, item.Weighed);
            int seccion = GetRegisterSection(item.CategoryId, item.PriceMustBeEntered, item.Weighed);

            // The barcode is padded with '0' on the right and cut to 13 characters, so "123"
            // becomes "1230000000000".
            var barcode = (item.Barcode ?? string.Empty).PadRight(13, '0');
            if (barcode.Length > 13) barcode = barcode.Substring(0, 13);

            var sb = new StringBuilder();
            // Fields are joined with no separator, so each must keep its width. The numeric
            // formats add zeros but never cut, so Code must stay within 0–999999, DirectKey within
            // 0–999 and the price within 0–9999999, or every later field shifts.
            sb.Append($"AGM{item.Code:000000}");        // codigo
            sb.Append($"{item.DirectKey:000}");         // tecla directa
            sb.Append($"{precio:0000000}");             // precio
            sb.Append(descAr);                          // descripcion AR
            sb.Append(descEn);                          // descripcion EN
            sb.Append($"{unidadPesa}");                 // unidad pesa
            sb.Append($"{seccion:0000}");               // seccion
            sb.Append("00");                            // IVA
            sb.Append($"{grupo:00}");                   // grupo
            sb.Append("00000000000000000000000000");    // reservado
            sb.Append(barcode);                         // barcode
            sb.Append("00000");                         // etiqueta diferente I/P
            sb.Append($"{flagForzarImporte}");          // flag forzar importe
            sb.Append("000000000000000");               // reservado libre

            return sb.ToString();
        }

        public static async Task<DibalSendResult> SendAgmRegisterAsync(DibalScaleEndpoint scale, string registerLine, int timeoutMs = DefaultTimeoutMs, CancellationToken cancellationToken = default)
        {
            if (scale == null) throw new ArgumentNullException(nameof(scale));
            if (registerLine == null) throw new ArgumentNullException(nameof(registerLine));

            try
            {
                using var client = new TcpClient();
                await ConnectWithTimeout(client, scale.IpAddress, scale.TxPort, timeoutMs, cancellationToken);

                using var stream = client.GetStream();
                stream.ReadTimeout = timeoutMs;
                stream.WriteTimeout = timeoutMs;

                // The reply is taken from a single read of up to 1024 bytes, so only the part of a
                // reply that arrives in that first read is seen.
                var payload = registerLine + "\n";
                var bytes = WireEncoding.GetBytes(payload);
                await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                await stream.FlushAsync(cancellationToken);

                var buffer = new byte[1024];
                var readTask = stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                var timeoutTask = Task.Delay(timeoutMs, cancellationToken);

                var completed = await Task.WhenAny(readTask, timeoutTask);
                // If the token is cancelled, the delay task ends first, so cancellation also shows
                // up here as a TimeoutException and is returned as a failure.
                if (completed == timeoutTask)
                {
                    throw new TimeoutException("Timeout while waiting for Dibal response.");
                }

                int read = await readTask;
                // A closed connection (0 bytes read) gives an empty reply. The reply is trimmed
                // and compared ignoring case, so "ok\r\n" counts as success.
                string response = read > 0 ? WireEncoding.GetString(buffer, 0, read).Trim() : string.Empty;
                bool ok = string.Equals(response, "OK", StringComparison.OrdinalIgnoreCase);

                return new DibalSendResult(scale, ok, response);
            }
            catch (Exception ex)
            {
                // Errors from connecting, writing, reading or timing out all become a failed
                // result with an empty reply; the client and stream are still disposed.
                return new DibalSendResult(scale, false, string.Empty, ex);
            }
        }

        public static async Task<IReadOnlyList<DibalSendResult>> SendItemsAsRegistersAsync(IEnumerable<DibalScaleEndpoint> scales, IEnumerable<DibalItemModel> items, int timeoutMs = DefaultTimeoutMs, CancellationToken cancellationToken = default)
        {
            if (scales == null) throw new ArgumentNullException(nameof(scales));
            if (items == null) throw new ArgumentNullException(nameof(items));

            // Both inputs are read once into lists so that the same items can be replayed for
            // every scale.
            var scaleList = scales.ToList();
            var itemList = items.ToList();
            var results = new List<DibalSendResult>();

            foreach (var scale in scaleList)
            {
                var response = string.Empty;
                Exception? exception = null;
                bool allOk = true;

                // Items are sent one at a time, each over its own connection. A failed item does
                // not stop later ones, and a cancelled token only makes each remaining send fail.
                foreach (var item in itemList)
                {
                    var register = BuildAgmRegister(item);
                    var result = await SendAgmRegisterAsync(scale, register, timeoutMs, cancellationToken).ConfigureAwait(false);
                    // Response and Exception keep only the last item's values, so a later success
                    // replaces an earlier item's exception. Success is true only when every item
                    // got OK, and also true, with an empty response, when there are no items.
                    response = result.Response;
                    exception = result.Exception;
                    if (!result.Success) allOk = false;
                }

                results.Add(new DibalSendResult(scale, allOk, response, exception));
            }

            return results;
        }

        private static int GetRegisterSection(int section, bool priceMustBeEntered, bool weighed)
        {
            if (priceMustBeEntered) return weighed ? 98 : 99;
            return section;
        }

        private static int GetRegisterItemCodeGroup(bool priceMustBeEntered, bool weighed)
        {
            if (priceMustBeEntered) return weighed ? 3 : 4;
            return weighed ? 1 : 2;
        }

        private static async Task ConnectWithTimeout(TcpClient client, string host, int port, int timeoutMs, CancellationToken token)
        {
            // The timeout only ends the wait. Awaiting connectTask after WhenAny rethrows its
            // connection error.
            Task connectTask = client.ConnectAsync(host, port);
            Task timeoutTask = Task.Delay(timeoutMs, token);

            var completed = await Task.WhenAny(connectTask, timeoutTask);
            if (completed == timeoutTask)
            {
                throw new TimeoutException("Timeout while connecting to Dibal scale.");
            }
            await connectTask;
        }

        /// <summary>
        /// Shared by every send, for both the request and the reply. With the default ASCII
        /// encoding, non-ASCII characters, such as Arabic text, are sent as '?'.
        /// </summary>
        public static Encoding WireEncoding { get; set; } = Encoding.ASCII;
    }
}
