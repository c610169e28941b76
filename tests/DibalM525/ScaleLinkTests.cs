/*
 * Tests the Dibal M525 link in both directions over loopback TCP. DibalProtocol sends one
 * fixed-width AGM register string per item to a ScaleStub, which records each string and answers
 * OK or ERROR. DibalSalesReceiver parses LY sale records pushed to it and raises OnSaleReceived.
 * Receive starts the receiver on a free port and runs the sender. It then polls for up to 100 × 50
 * ms for two sales and stops the receiver before returning what arrived.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceStubs;
using DibalM525;
using Xunit;

namespace Tests.DibalM525
{
    public class ScaleLinkTests
    {
        [Fact]
        public async Task SendsOneAgmRecordPerItemAndSucceedsOnOk()
        {
            using var stub = new ScaleStub(0);
            var items = new[]
            {
                new DibalItemModel { Code = 7, DirectKey = 1, Price = 1500, Description = "Apple (red)", Weighed = true, Barcode = "123", CategoryId = 5 },
                new DibalItemModel { Code = 8, Price = 900, Description = "Bread", PriceMustBeEntered = true },
            };

            var results = await DibalProtocol.SendItemsAsRegistersAsync(new[] { new DibalScaleEndpoint("127.0.0.1", stub.Port) }, items, 5000);

            // One endpoint gives exactly one result, and it carries the scale's reply text.
            Assert.True(Assert.Single(results).Success);
            Assert.Equal("OK", results[0].Response);
            var records = stub.Records.ToArray();
            Assert.Equal(2, records.Length);
            // The records sent must be exactly what BuildAgmRegister produces, one per item and in
            // item order.
            Assert.Equal(DibalProtocol.BuildAgmRegister(items[0]), records[0]);
            // Code 7 is padded to six digits, direct key 1 to three and price 1500 to seven. The
            // description is padded to 20 characters, with its brackets turned into spaces.
            Assert.StartsWith("AGM000007001" + "0001500" + "Apple  red          ", records[0]);
            // Barcode "123" sits at index 94, zero-filled to 13 characters.
            Assert.Equal("1230000000000", records[0].Substring(94, 13));
            // Price entered at the scale: price sent as zero, section 99, group 4, force flag set.
            Assert.Equal("0000000", records[1].Substring(12, 7));
            Assert.Equal("0099" + "00" + "04", records[1].Substring(60, 8));
            Assert.Equal('1', records[1][112]);
        }

        [Fact]
        public async Task ScaleAnsweringOtherThanOkOrNotListeningIsAFailure()
        {
            using var stub = new ScaleStub(0);
            var scale = new DibalScaleEndpoint("127.0.0.1", stub.Port);
            var refused = await DibalProtocol.SendAgmRegisterAsync(scale, "AGM-too-short", 5000);
            Assert.False(refused.Success);
            // The stub rejected the short register and answered ERROR; Exception stays null
            // because the transport itself worked.
            Assert.Equal("ERROR", refused.Response);
            Assert.Null(refused.Exception);

            // No one listens on a free port, so the connection fails and the failure is reported
            // through Exception, not Response.
            var down = await DibalProtocol.SendAgmRegisterAsync(new DibalScaleEndpoint("127.0.0.1", TestPorts.FreePort()), "AGM", 2000);
            Assert.False(down.Success);
            Assert.NotNull(down.Exception);
        }

        /// <summary>Runs a receiver on a free port while send writes to it, and returns the sales raised.</summary>
        private static Register_LY[] Receive(Action<int> send)
        {
            var port = TestPorts.FreePort();
            var receiver = new DibalSalesReceiver();
            var sales = new System.Collections.Concurrent.ConcurrentQueue<Register_LY>();
            // A concurrent queue, because the event is raised on the receiver's own thread while
            // the test thread polls Count.
            receiver.OnSaleReceived += sales.Enqueue;
            receiver.Start("127.0.0.1", port);
            try
            {
                send(port);
                for (var i = 0; i < 100 && sales.Count < 2; i++) Thread.Sleep(50);
            }
            finally
            {
                // Stopped in finally, so a send that throws still releases the port.
                receiver.Stop();
            }
            return sales.ToArray();
        }

        [Fact]
        public void ReceiverRaisesOneSalePerRecordAndParsesEveryField()
        {
            // Sale fields map as ticket 42 to "000042", code 1001 to "001001", weight 1250 to
            // "001250", amount 156250 to "000156250" and price 125000 to "0125000".
            var received = Receive(port => ScaleStub.SendSales("127.0.0.1", port, new[]
            {
                new ScaleSale(42, 1001, 1250, 156250, 125000),
                new ScaleSale(43, 1002, 0, 45000, 45000, Item2Code: 1003, Item2Weight: 500, Item2Amount: 10000, Item2Price: 20000),
            }));

            Assert.Equal(2, received.Length);
            var first = received.Single(s => s.TicketNumber == "000042");
            Assert.Equal(("LY", "01", "000156250", "001001", "001250", "000156250", "0125000", "2612131530"),
                (first.Initializer, first.NumberOfSection, first.TotalAmount, first.ItemCode, first.Weight, first.Amount, first.Price, first.DateTimeString));
            // A record with a single article leaves Article2 null.
            Assert.Null(first.Article2);
            var second = received.Single(s => s.TicketNumber == "000043");
            // The total covers both articles: 45000 + 10000 = 55000.
            Assert.Equal("000055000", second.TotalAmount);
            // The second article's amount is ten digits wide, one more than the record total.
            Assert.Equal(("001003", "000500", "0000010000", "0020000", "0"),
                (second.Article2!.ItemCode, second.Article2.Weight, second.Article2.Amount, second.Article2.Price, second.Article2.OperationKind));
        }

        [Fact]
        public void ReceiverJoinsRecordsSplitAcrossReads()
        {
            var bytes = Encoding.ASCII.GetBytes(ScaleStub.ComposeLY(new ScaleSale(44, 1001, 1250, 156250, 125000))
                + ScaleStub.ComposeLY(new ScaleSale(45, 1002, 0, 45000, 45000)));
            var received = Receive(port =>
            {
                using var client = new TcpClient("127.0.0.1", port);
                // A record and a half, then the rest, as two TCP segments.
                client.GetStream().Write(bytes, 0, 200);
                // The pause makes the second part arrive as a separate read, so the receiver must
                // keep the partial record until the rest comes.
                Thread.Sleep(300);
                client.GetStream().Write(bytes, 200, bytes.Length - 200);
            });

            // Both tickets come out once and in the order they were sent.
            Assert.Equal(new[] { "000044", "000045" }, received.Select(s => s.TicketNumber).ToArray());
        }
    }
}
