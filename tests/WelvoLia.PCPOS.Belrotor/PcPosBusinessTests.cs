/*
 * Drives PcPosBusiness against a terminal stub over a pseudo-terminal pair, together with an IBAN
 * web service stub. TerminalFixture is built once for the class. The business object talks to pty
 * end A, and PcPosTerminalStub on end B answers and records each request as a field dictionary,
 * which LastRequest returns. Sales above DeclineAbove are answered with "51". The IBAN service
 * maps two IBANs to rows 7 and 12 for multi-account sales. The shared collection keeps these tests
 * from running at the same time as others that change the static PcPosSettings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using DeviceStubs;
using WelvoLia.PCPOS.Belrotor;
using WelvoLia.PCPOS.Belrotor.MessageEngine;
using WelvoLia.PCPOS.Belrotor.Models.Configurations;
using Xunit;

namespace Tests.WelvoLia.PCPOS.Belrotor
{
    /// <summary>The terminal stand-in on one end of a pty pair, and the IBAN web service.</summary>
    public sealed class TerminalFixture : IDisposable
    {
        public const long DeclineAbove = 50_000_000;
        public const string Iban1 = "IR120170000000111111111111", Iban2 = "IR340170000000222222222222";

        public PtyPair Pty { get; } = new PtyPair();
        public PcPosTerminalStub Terminal { get; }
        public PcPosIbanServiceStub IbanService { get; }

        public TerminalFixture()
        {
            Terminal = new PcPosTerminalStub(Pty.B, DeclineAbove);
            // Each IBAN maps to the row number that the multi-account field sends in its place.
            IbanService = new PcPosIbanServiceStub(TestPorts.FreePort(), new Dictionary<string, int> { [Iban1] = 7, [Iban2] = 12 });
        }

        public void Dispose()
        {
            // The stubs are disposed before the pty pair, whose Dispose kills socat and deletes
            // the link folder.
            Terminal.Dispose();
            IbanService.Dispose();
            Pty.Dispose();
        }
    }

    [Collection(PcPosSettings.Collection)]
    public class PcPosBusinessTests : IClassFixture<TerminalFixture>
    {
        private readonly TerminalFixture _fixture;
        private readonly PcPosBusiness _business;

        public PcPosBusinessTests(TerminalFixture fixture)
        {
            _fixture = fixture;
            // A new business object per test, all on the same end A of the shared pty.
            _business = new PcPosBusiness(DeviceType.Other, fixture.Pty.A);
            // URL is static, so it is set again for each test instance.
            PcPosBusiness.URL = fixture.IbanService.Url;
        }

        /// <summary>
        /// Last throws if the stub has recorded no request yet.
        /// </summary>
        private Dictionary<string, string> LastRequest => _fixture.Terminal.Requests.Last();

        private static void AssertApproved(PosResult result, string amount, string processingCode)
        {
            Assert.Equal((int)PcPosStatusCodes.Successful, result.PcPosStatusCode);
            Assert.Equal(("00", amount, processingCode), (result.ResponseCode, result.Amount, result.ProcessingCode));
        }

        [Fact]
        public void SaleIsApprovedWithTheTerminalsAnswer()
        {
            var result = _business.Sale(120_000, "ORD-1", advertisement: new List<KeyValuePair<string, string>> { new("shop", "hello") });

            AssertApproved(result, "120000", "000000");
            // The card number comes back masked, keeping the first six and last four digits.
            Assert.Equal(("ORD-1", "603799******7890", "12345678", "000000012345678"), (result.OrderId, result.CardNo, result.TerminalId, result.MerchantId));
            Assert.Matches("^[0-9]{6}$", result.ApprovalCode);
            Assert.Equal(12, result.Rrn.Length);
            var persian = new PersianCalendar();
            // The transaction date is today's date in the Persian calendar, in yyyy/MM/dd form.
            Assert.Equal($"{persian.GetYear(DateTime.Now):0000}/{persian.GetMonth(DateTime.Now):00}/{persian.GetDayOfMonth(DateTime.Now):00}", result.TransactionDate);
            Assert.Matches("^[0-9]{2}:[0-9]{2}:[0-9]{2}$", result.TransactionTime);
            // pair count, then each key and each value after its length
            Assert.Equal("1" + "4shop" + "5hello", LastRequest["Advertisement"]);
            Assert.Equal('2', _fixture.Terminal.Closings.Last());
        }

        [Fact]
        public void SaleAboveTheTerminalsLimitIsDeclined()
        {
            var result = _business.Sale(TerminalFixture.DeclineAbove + 1, "ORD-2");

            // The exchange succeeded, so the status is Successful; the decline shows only in
            // ResponseCode "51" and an empty ApprovalCode.
            Assert.Equal((int)PcPosStatusCodes.Successful, result.PcPosStatusCode);
            Assert.Equal("51", result.ResponseCode);
            Assert.Equal("", result.ApprovalCode);
        }

        [Fact]
        public void SaleIdAndVouchersReachTheTerminal()
        {
            var single = _business.SaleBySaleId(20_000, "ORD-3", "123456789", ProcessingCode.Normal);
            AssertApproved(single, "20000", "000000");
            Assert.Equal("123456789", single.SaleId);
            Assert.Equal("123456789", LastRequest["SaleId"]);

            var vouchers = new SaleIdProvider();
            vouchers.SaleIds.Add(new SaleIdData(1, "1111", 5_000));
            vouchers.SaleIds.Add(new SaleIdData(2, "2222", 7_000));
            // The vouchers add up to the sale (5000 + 7000 = 12000), which goes out with
            // processing code 000005.
            var many = _business.SaleBySaleId(12_000, "ORD-4", vouchers);
            AssertApproved(many, "12000", "000005");
            // The result lists the voucher ids joined by commas, while the request carries the
            // provider's own string form.
            Assert.Equal("1111,2222", many.SaleId);
            Assert.Equal(vouchers.ToString(), LastRequest["MultiSaleId"]);
        }

        [Fact]
        public void GovernmentPaymentTakesOneSaleIdWhenTheSettingsSaySo()
        {
            // With IsMultiSaleId off for the Government scenario, one numeric sale id is accepted.
            PcPosSettings.With(TransactionScenario.Government, ConfigValueName.IsMultiSaleId, false, () =>
            {
                AssertApproved(_business.SaleBySaleId(250_000, "G-1", "123456", ProcessingCode.Government), "250000", "000002");
                Assert.Equal("123456", LastRequest["SaleId"]);
                var refused = _business.SaleBySaleId(250_000, "G-2", "12a456", ProcessingCode.Government);
                // A sale id with a letter is refused, and the error code number is put into
                // ResponseCode.
                Assert.Equal(((int)BelrotorErrorCodes.InvalidSaleOrInquiryId).ToString(), refused.ResponseCode);
            });
        }

        [Fact]
        public void FixedDutySaleSendsItsFields()
        {
            AssertApproved(_business.FixedDutySale(30_000, "ORD-5", 12, 345, 2), "30000", "000004");
            // Widths are 3, 4 and 3 digits: 12 becomes 012, 345 becomes 0345 and 2 becomes 002.
            Assert.Equal("012" + "0345" + "002", LastRequest["FixedDuty"]);
        }

        [Fact]
        public void MultiAccountSaleByIndexAndByIban()
        {
            var byIndex = new List<MultiAccountPosDivider> { new() { Index = 5, Value = "60" }, new() { Index = 9, Value = "40" } };
            AssertApproved(_business.MultiAccountSale(100_000, "ORD-6", byIndex, MultiAccountMode.PercentOld), "100000", "000003");
            // PercentOld gives mode "1", then a two-digit count, then each two-digit index
            // followed by its two-digit value: 05 60 and 09 40.
            Assert.Equal("1" + "02" + "0560" + "0940", LastRequest["MultiAccount"]);

            var byIban = new List<MultiAccountPosDividerEx> { new() { Iban = TerminalFixture.Iban1, Value = "60000" }, new() { Iban = TerminalFixture.Iban2, Value = "40000" } };
            AssertApproved(_business.MultiAccountSale(100_000, "ORD-7", "12345678", "000000012345678", byIban, MultiAccountMode.AmountNew), "100000", "000003");
            // the rows the web service gives for the IBANs, in the new form: "1", four-digit row, 12-digit amount
            Assert.Equal("4" + "02" + "1" + "0007" + "000000060000" + "1" + "0012" + "000000040000", LastRequest["MultiAccount"]);

            // An IBAN the service does not know gets no row, and the sale is refused before the terminal.
            byIban[1].Iban = "IR990170000000999999999999";
            var unknown = _business.MultiAccountSale(100_000, "ORD-8", "12345678", "000000012345678", byIban, MultiAccountMode.AmountNew);
            // One unknown IBAN leaves one row for two dividers, and the sale fails with
            // MultiAccountCount.
            Assert.Equal(((int)BelrotorErrorCodes.MultiAccountCount).ToString(), unknown.ResponseCode);
        }

        [Fact]
        public void BillPaymentSendsBillAndPayId()
        {
            AssertApproved(_business.BillPayment(45_000, "ORD-9", "1234567890123", "45000123"), "45000", "000001");
            // Bill id and pay id are joined by a comma.
            Assert.Equal("1234567890123,45000123", LastRequest["BillInfo"]);
        }

        [Fact]
        public void ReportAndSearchAnswerFromTheSalesDone()
        {
            _business.Sale(15_000, "REP-1");
            // The second sale is over the limit, so the report also holds a declined "51" entry.
            _business.Sale(TerminalFixture.DeclineAbove + 5, "REP-2");

            var report = _business.Report(2, ReportTransactionType.All, "REP-3");
            Assert.Equal(((int)PcPosStatusCodes.Successful, "REP-3"), (report.PcPosStatusCode, report.OrderId));
            // Report entries keep the order of the sales, with amounts zero-padded to twelve
            // digits.
            Assert.Equal(new[] { ("REP-1", "000000015000", "00"), ("REP-2", (TerminalFixture.DeclineAbove + 5).ToString("000000000000"), "51") },
                report.Reports.Select(r => (r.OrderId, r.Amount, r.ResponseCode)));
            // The report masks the card differently from the sale result: 603799**7890, not
            // 603799******7890.
            Assert.Equal("603799**7890", report.Reports[0].CardNo);
            // Report dates are Gregorian yyyyMMdd, unlike the Persian date on a sale result.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), report.Reports[0].TransactionDate);

            var found = _business.Search(new Dictionary<SearchParam, string> { [SearchParam.OrderId] = "REP-1" });
            Assert.Equal("REP-1", found.OrderId);
            var sale = Assert.Single(found.Reports);
            Assert.Equal(("000000015000", "6037991234567890", "12345678", "000000012345678"), (sale.Amount, sale.Pan, sale.TerminalId, sale.MerchantId));
            // The order id is sent after its two-digit length, so REP-1 becomes 05REP-1.
            Assert.Equal("05REP-1", LastRequest["SearchOrderId"]);
        }

        [Fact]
        public void ReportReplyCountingOneRecordGivesThatRecord()
        {
            // The header counts the bytes after itself: the reply is 74 characters, so it reads
            // 0070. Then come the record count 001 and one record, which ends with the two-digit
            // length 05 and the order id REP-9.
            var reply = "0070" + "001" + "00" + "000000015000" + "000001" + "20250101" + "120000" + "603799**7890" + "250101000001" + "00" + "05" + "REP-9";
            // Only Deserialize is used here, so the constructor gets null.
            var report = new ReportV2(null!).Deserialize(Encoding.ASCII.GetBytes(reply));
            Assert.Equal(("REP-9", "000000015000"), (Assert.Single(report.Reports).OrderId, report.Reports[0].Amount));
        }

        [Fact]
        public void ModemTakesEachReplyOnce()
        {
            // A second connection to end A, used to check how SerialModem hands out replies.
            var modem = new SerialModem(DeviceType.Other, _fixture.Pty.A);
            modem.Connect();
            try
            {
                var report = new NonTransactionMessage();
                report.SetPacketType(PacketType.Request);
                report.SetFunctionCode("0013");
                modem.Send(report);
                // The terminal answers the 0013 request with "21".
                Assert.Equal("21", Encoding.ASCII.GetString(modem.Receive()));
                // The report's answer comes and is left uncollected; the Ack closing it gets no answer.
                Thread.Sleep(500);
                var closing = new NonTransactionMessage();
                closing.SetPacketType(PacketType.Ack);
                modem.Send(closing);
                // The report's answer was never collected, yet this Receive does not get it; it
                // waits 1000 and returns nothing.
                Assert.Empty(modem.Receive(1000));
                var inm = new NonTransactionMessage();
                inm.SetPacketType(PacketType.Inm);
                modem.Send(inm);
                // The Inm request gets its own "21", not the older uncollected answer.
                Assert.Equal("21", Encoding.ASCII.GetString(modem.Receive()));
            }
            finally
            {
                // Disconnect wakes Receive, with nothing new to give.
                modem.Disconnect();
            }
            // After Disconnect, Receive returns at once with nothing.
            Assert.Empty(modem.Receive());
        }
    }
}
