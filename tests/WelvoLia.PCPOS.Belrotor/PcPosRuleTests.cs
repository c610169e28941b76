/*
 * Tests that PcPosBusiness refuses bad amounts, order, bill, pay and sale ids, vouchers and
 * multi-account splits before it touches the port, and what happens once a request does reach a
 * port. A refusal is told apart from a port failure by ResponseCode: refusals carry the error code
 * as a number string, while a failed or unanswered port leaves it null. The later tests time the
 * exchange: a port that cannot open ends at once, a silent terminal ends on the timeout path, and
 * Cancel from another thread ends a waiting sale.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelvoLia.PCPOS.Belrotor;
using Xunit;

namespace Tests.WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Shares the settings collection so no test here runs while another test has the settings file
    /// switched.
    /// </summary>
    [Collection(PcPosSettings.Collection)]
    public class PcPosRuleTests
    {
        // A port that cannot be opened: a check that is passed goes on to the port and does not end refused.
        private readonly PcPosBusiness _noPort = new PcPosBusiness(DeviceType.Other, Path.Combine(Path.GetTempPath(), "no-such-pcpos-port"));

        /// <summary>
        /// A refusal sets UnsuccessfulTransaction and puts the numeric value of the enum member, as
        /// text, in ResponseCode.
        /// </summary>
        private static void AssertRefused(BelrotorErrorCodes code, PosResult result)
        {
            Assert.Equal((int)PcPosStatusCodes.UnsuccessfulTransaction, result.PcPosStatusCode);
            Assert.Equal(((int)code).ToString(), result.ResponseCode);
        }

        /// <summary>
        /// Wraps any number of rows, none included, in one SaleIdProvider for the voucher overload
        /// of SaleBySaleId.
        /// </summary>
        private static SaleIdProvider Vouchers(params SaleIdData[] saleIds)
        {
            var vouchers = new SaleIdProvider();
            vouchers.SaleIds.AddRange(saleIds);
            return vouchers;
        }

        [Fact]
        public void AmountOrderIdBillAndSaleIdChecksRefuseBeforeThePortIsOpened()
        {
            // 999 is refused and 1_000_000_000_000 is refused, while 10_000 passes, because the
            // next call with 10_000 is refused for its order id instead.
            AssertRefused(BelrotorErrorCodes.InvalidAmount, _noPort.Sale(999, "ORD"));
            AssertRefused(BelrotorErrorCodes.InvalidAmount, _noPort.Sale(1_000_000_000_000, "ORD"));
            AssertRefused(BelrotorErrorCodes.InvalidOrderId, _noPort.Sale(10_000, ""));
            // An empty bill id and one with a letter are both refused; the pay id gets the same
            // digit check with its own code.
            AssertRefused(BelrotorErrorCodes.InvalidBillId, _noPort.BillPayment(10_000, "ORD", "", "123"));
            AssertRefused(BelrotorErrorCodes.InvalidBillId, _noPort.BillPayment(10_000, "ORD", "12a", "123"));
            AssertRefused(BelrotorErrorCodes.InvalidPayId, _noPort.BillPayment(10_000, "ORD", "123", "12a"));
            // A 41-digit id fails on length and "12-34" fails on its characters, so the length
            // check and the digit check give different codes.
            AssertRefused(BelrotorErrorCodes.SaleOrInquiryIdLengthMaxExceed, _noPort.SaleBySaleId(10_000, "ORD", new string('1', 41), ProcessingCode.Normal));
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD", "12-34", ProcessingCode.Normal));
        }

        [Fact]
        public void VoucherChecksRefuseBeforeThePortIsOpened()
        {
            // An empty list and a list of eleven rows are refused with the same code that a bad id
            // gets.
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD", Vouchers()));
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD",
                Vouchers(Enumerable.Range(1, 11).Select(i => new SaleIdData(i, "1", 1_000)).ToArray())));
            // Each row's own id goes through the same length and digit checks as the single-id
            // overload.
            AssertRefused(BelrotorErrorCodes.SaleOrInquiryIdLengthMaxExceed, _noPort.SaleBySaleId(10_000, "ORD", Vouchers(new SaleIdData(1, new string('1', 41), 1_000))));
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD", Vouchers(new SaleIdData(1, "1x", 1_000))));
            // Row indexes 0 and 10_000 are both refused, while the indexes 1 to 11 above fail only
            // as a whole list.
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD", Vouchers(new SaleIdData(0, "1", 1_000))));
            AssertRefused(BelrotorErrorCodes.InvalidSaleOrInquiryId, _noPort.SaleBySaleId(10_000, "ORD", Vouchers(new SaleIdData(10_000, "1", 1_000))));
        }

        [Fact]
        public void MultiAccountChecksRefuseBeforeThePortIsOpened()
        {
            // Local builders: Rows makes index/value dividers, Ibans makes IBAN/value dividers, so
            // each case fits on one line.
            static List<MultiAccountPosDivider> Rows(params (int Index, string Value)[] rows) =>
                rows.Select(r => new MultiAccountPosDivider { Index = r.Index, Value = r.Value }).ToList();
            static List<MultiAccountPosDividerEx> Ibans(params (string Iban, string Value)[] rows) =>
                rows.Select(r => new MultiAccountPosDividerEx { Iban = r.Iban, Value = r.Value }).ToList();

            // No rows is refused on count.
            AssertRefused(BelrotorErrorCodes.MultiAccountCount, _noPort.MultiAccountSale(10_000, "ORD", Rows(), MultiAccountMode.PercentOld));
            // The percentages add to 90 + 10 × 1 = 100, so only the count of eleven rows is wrong.
            AssertRefused(BelrotorErrorCodes.MultiAccountCount, _noPort.MultiAccountSale(10_000, "ORD",
                Rows(Enumerable.Range(1, 11).Select(i => (i, i == 1 ? "90" : "1")).ToArray()), MultiAccountMode.PercentOld));
            // Row index 0 is refused in PercentNew mode with its own code.
            AssertRefused(BelrotorErrorCodes.UnallowableAccountRowIndex, _noPort.MultiAccountSale(10_000, "ORD", Rows((0, "100")), MultiAccountMode.PercentNew));
            // 60 + 30 = 90 percent falls short of 100, and in AmountOld 6000 + 3000 = 9000 falls
            // short of the 10_000 sale.
            AssertRefused(BelrotorErrorCodes.MultiAccountInvalidData, _noPort.MultiAccountSale(10_000, "ORD", Rows((1, "60"), (2, "30")), MultiAccountMode.PercentOld));
            AssertRefused(BelrotorErrorCodes.MultiAccountInvalidData, _noPort.MultiAccountSale(10_000, "ORD", Rows((1, "6000"), (2, "3000")), MultiAccountMode.AmountOld));
            // An IBAN that does not start with IR and one that is too short are both refused on
            // the IBAN check.
            AssertRefused(BelrotorErrorCodes.InvalidIban, _noPort.MultiAccountSale(10_000, "ORD", Ibans(("DE120170000000111111111111", "100")), MultiAccountMode.PercentOld));
            AssertRefused(BelrotorErrorCodes.InvalidIban, _noPort.MultiAccountSale(10_000, "ORD", Ibans(("IR12017", "100")), MultiAccountMode.PercentOld));
            // The lowercase "ir" IBAN gets past the IBAN check and is refused instead because 9000
            // does not match 10_000.
            AssertRefused(BelrotorErrorCodes.MultiAccountInvalidData, _noPort.MultiAccountSale(10_000, "ORD", Ibans(("ir120170000000111111111111", "9000")), MultiAccountMode.AmountNew));
        }

        [Fact]
        public void PortThatCannotBeOpenedEndsAtOnceUnsuccessful()
        {
            // On Linux every refused open comes as UnauthorizedAccessException, which the modem
            // swallows: nothing is sent, and the exchange ends without waiting for the terminal.
            var watch = Stopwatch.StartNew();
            var sale = _noPort.Sale(10_000, "ORD");
            Assert.Equal((int)PcPosStatusCodes.UnsuccessfulTransaction, sale.PcPosStatusCode);
            // A null ResponseCode shows the sale passed every check and failed at the port rather
            // than being refused.
            Assert.Null(sale.ResponseCode);
            // Report takes the same path to the port and fails the same way.
            Assert.Equal((int)PcPosStatusCodes.UnsuccessfulTransaction, _noPort.Report(5, ReportTransactionType.All).PcPosStatusCode);
            // Both calls together finish within four seconds, so neither waits on a terminal.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 4000);
        }

        [Fact]
        public void TerminalThatDoesNotAnswerGivesTheTimeoutPath()
        {
            // The factory is given pty.A as its port, and nothing in the test answers on the other
            // side.
            using var pty = new PtyPair();
            var watch = Stopwatch.StartNew();
            // The third argument is 1000, yet the elapsed time asserted below starts at 5000 ms.
            var sale = new PcPosBusiness(DeviceType.Other, pty.A, 1000).Sale(10_000, "ORD");

            Assert.Equal((int)PcPosStatusCodes.UnsuccessfulTransaction, sale.PcPosStatusCode);
            // Even without a reply, the result carries the amount as "10000", the order id, and an
            // empty card number.
            Assert.Equal(("10000", "", "ORD"), (sale.Amount, sale.CardNo, sale.OrderId));
            Assert.Null(sale.ResponseCode);
            // the link waits at least five seconds, whatever is asked
            Assert.InRange(watch.ElapsedMilliseconds, 5000, 9000);
        }

        [Fact]
        public async Task CancelEndsASaleThatWaitsForTheTerminal()
        {
            using var pty = new PtyPair();
            // With 60_000 as the third argument, the sale would wait far longer than the test
            // allows unless Cancel ends it.
            var business = new PcPosBusiness(DeviceType.Other, pty.A, 60_000);
            var watch = Stopwatch.StartNew();
            // The sale runs on the thread pool so that this thread can call Cancel while it waits.
            var sale = Task.Run(() => business.Sale(10_000, "ORD"));
            // A one-second delay lets the sale reach its wait on the terminal before Cancel is
            // called.
            await Task.Delay(1000);
            business.Cancel();

            // WaitAsync fails the test if the sale is still running ten seconds on.
            Assert.Equal((int)PcPosStatusCodes.UnsuccessfulTransaction, (await sale.WaitAsync(TimeSpan.FromSeconds(10))).PcPosStatusCode);
            // The elapsed time is bounded below by the one-second delay and above by the
            // ten-second wait, well short of 60_000.
            Assert.InRange(watch.ElapsedMilliseconds, 1000, 10_000);
        }
    }
}
