/*
 * Tests NewMellatClient, which sends a purchase as JSON over TCP and parses a JSON reply.
 * JsonTerminalStub approves amounts up to its limit and declines above it, while OneShotTerminal
 * serves single hand-written replies. The cases cover rounding and trimming of the request, a
 * reply arriving in two parts, parsing of non-object and broken JSON, and the errors raised for an
 * empty reply or for silence.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DeviceStubs;
using WelvoLia.PCPOS.BehPardakht;
using Xunit;

namespace Tests.WelvoLia.PCPOS.BehPardakht
{
    public class NewMellatTests
    {
        [Fact]
        public async Task PurchaseSendsTheRoundedAmountAndPcIdOnlyWhenGiven()
        {
            // Amounts above 1,000,000 are declined by this stub.
            using var terminal = new JsonTerminalStub(0, 1_000_000);
            var client = new NewMellatClient("127.0.0.1", terminal.Port, TimeSpan.FromSeconds(3));

            // 1234.5 is sent as "1235", so a midpoint is not rounded to even; " PC7 " is sent
            // trimmed.
            var approved = await client.PurchaseAsync(1234.5m, CancellationToken.None, " PC7 ");
            Assert.Equal((100, "1235", "PC7", "111122******4444", "00012345"),
                (approved.ReturnCode, approved.Amount, approved.PcId, approved.Pan, approved.TerminalNumber));
            Assert.Contains("\"Amount\":\"1235\"", approved.Raw);

            // A negative amount is sent as "0", and a PcId that is only blanks is left out, so
            // PcId comes back null.
            var clamped = await client.PurchaseAsync(-0.5m, CancellationToken.None, "  ");
            Assert.Equal(("0", null), (clamped.Amount, clamped.PcId));

            var declined = await client.PurchaseAsync(1_000_001m, CancellationToken.None);
            Assert.Equal((JsonTerminalStub.Declined, TlvTerminalStub.DeclineCode), (declined.ReturnCode, declined.ReasonCode));
        }

        [Fact]
        public async Task PurchaseReadsAReplySplitAcrossAPause()
        {
            var split = OneShotTerminal.Start(stream =>
            {
                if (stream.Read(new byte[1024]) == 0)
                    return;
                // The split falls inside the number 100, so ReturnCode is only 100 if the client
                // joins both writes.
                stream.Write(Encoding.UTF8.GetBytes("{\"ReturnCode\":10"));
                Thread.Sleep(300);
                stream.Write(Encoding.UTF8.GetBytes("0,\"Amount\":\"100\"}"));
                // The connection stays open after the reply, so the client has to finish on the
                // joined object rather than on the socket closing.
                OneShotTerminal.Silent(stream);
            });
            var reply = await new NewMellatClient("127.0.0.1", split, TimeSpan.FromSeconds(3)).PurchaseAsync(100, CancellationToken.None);
            Assert.Equal((100, "100"), (reply.ReturnCode, reply.Amount));
        }

        [Fact]
        public void ParseKeepsOnlyRawOfANonObjectAndRejectsMalformedJson()
        {
            var array = NewMellatResponse.Parse("[100]");
            // A reply that is valid JSON but not an object keeps only Raw; every parsed field
            // stays null.
            Assert.Equal(("[100]", null), (array.Raw, array.ReturnCode));

            var error = Assert.Throws<InvalidOperationException>(() => NewMellatResponse.Parse("{\"ReturnCode\":"));
            // Truncated JSON is reported as InvalidOperationException, with the JsonException kept
            // as InnerException.
            Assert.IsAssignableFrom<JsonException>(error.InnerException);
        }

        [Fact]
        public async Task BlankReplyAndSilenceFail()
        {
            var blank = OneShotTerminal.Start(stream =>
            {
                if (stream.Read(new byte[1024]) > 0)
                    stream.Write(Encoding.ASCII.GetBytes("\r\n\0"));
            });
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                new NewMellatClient("127.0.0.1", blank, TimeSpan.FromSeconds(3)).PurchaseAsync(100, CancellationToken.None));
            Assert.StartsWith("Empty response", error.Message);

            var silent = OneShotTerminal.Start(OneShotTerminal.Silent);
            // With a 300 ms timeout and no answer, the client throws TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() =>
                new NewMellatClient("127.0.0.1", silent, TimeSpan.FromMilliseconds(300)).PurchaseAsync(100, CancellationToken.None));
        }
    }
}
