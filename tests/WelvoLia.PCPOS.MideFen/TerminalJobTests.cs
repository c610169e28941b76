/*
 * Runs PcPosFactory jobs against MideFenTerminalStub, which answers on a loopback TCP port or on a
 * pseudo-terminal path. Lan points the static Common.SSpPort at the stub, then calls SetLan and
 * Initialization in that order before any job runs. Approved checks the fields every approved
 * reply shares and returns the result for further checks. Jobs chain through the stub's state:
 * balance, report and inquiry see earlier purchases, and a reprint sees the last service payment.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DeviceStubs;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;
using Xunit;

namespace Tests.WelvoLia.PCPOS.MideFen
{
    /// <summary>
    /// Every PcPosFactory job against the stand-in terminal, over LAN unless said. The tests share
    /// Common.SSpPort, so they run one at a time.
    /// </summary>
    [Collection("MideFen terminal")]
    public class TerminalJobTests
    {
        /// <summary>
        /// SSpPort is static, so it has to be set to this stub's port before the factory connects.
        /// Timeout 1 in a later test gives about a second, so the value is in seconds.
        /// </summary>
        private static PcPosFactory Lan(MideFenTerminalStub stub, AsyncType asyncType = AsyncType.Sync, int timeout = 3)
        {
            Common.SSpPort = stub.Port;
            var pos = new PcPosFactory();
            Assert.True(pos.SetLan("127.0.0.1"));
            pos.Initialization(ResponseLanguage.English, timeout, asyncType);
            return pos;
        }

        /// <summary>
        /// The amount is compared as a number so that a zero-padded AffectiveAmount still matches.
        /// </summary>
        private static PosResult Approved(PosResult result, long amount)
        {
            Assert.NotNull(result);
            Assert.Equal(("00", "Transaction approved", MideFenTerminalStub.TerminalId), (result.ResponseCode, result.ResponseDescription, result.TerminalId));
            Assert.Equal(amount, long.Parse(result.AffectiveAmount));
            Assert.Equal(12, result.RRN.Length);
            Assert.Matches("^[0-9]{6}$", result.SerialId);
            Assert.Matches("^[0-9]{6}$", result.TraceNumber);
            Assert.Equal("603799******7012", result.CardNumberMask);
            return result;
        }

        [Fact]
        public void PurchasesStartedOnEitherSideAreApprovedOrDeclined()
        {
            // declineAbove makes any amount over 5000000 come back declined, which the last
            // purchase relies on.
            using var stub = new MideFenTerminalStub(0, declineAbove: 5000000);
            var pos = Lan(stub);

            var plain = Approved(pos.PcStarterPurchase("150000", null, "add", "ref"), 150000);
            // 64 characters is the length of a SHA-256 digest in hex.
            Assert.Equal(64, plain.CardNumberHash_Sha2.Length);
            Approved(pos.PcStarterPurchase("1000", "600,400", "", "", "21004567"), 1000);
            Approved(pos.PcStarterPurchase("2000", null, "", "", null, "PID-77"), 2000);
            // An invalid sixth argument returns null, and the next identical call without it is
            // still approved.
            Assert.Null(pos.PosStarterPurchase("3000", null, "", "", 2, "123456789"));
            var posStarted = Approved(pos.PosStarterPurchase("3000", null, "", "", 2), 3000);
            // The 2 passed as the purchase type comes back keyed as "2".
            Assert.Equal("IBAN", posStarted.PurchaseTypesDictionary["2"]);
            var byQrCode = Approved(pos.PcStarterPurchase_QR("4000", null, "", "", "QRCODE-1"), 4000);
            Approved(pos.PosStarterPurchase_QR("5000", null, "", "", 1, "QRCODE-2"), 5000);

            // PosStarterPurchaseInit must come first; PosWaitForResult then collects the amount
            // entered on the terminal.
            Assert.NotNull(pos.PosStarterPurchaseInit());
            Approved(pos.PosWaitForResult(), MideFenTerminalStub.TerminalAmount);

            // The QR id made by the init call is used for both the purchase and the inquiry, which
            // must agree on RRN.
            var qrId = pos.PosStarterQRPurchaseInit("6000").QRIDText;
            Assert.StartsWith("QR", qrId);
            var byQrId = Approved(pos.PosStarterQR724Purchase(qrId), 6000);
            Assert.Equal(byQrId.RRN, pos.PosStarterQRInqueryInit(qrId).RRN);
            // Inquiry by QR code finds the purchase made with "QRCODE-1", and an unknown code
            // gives 08.
            Assert.Equal(byQrCode.RRN, pos.PcStarterInquery_QR("QRCODE-1").RRN);
            Assert.Equal("08", pos.PcStarterInquery_QR("QRCODE-9").ResponseCode);

            // Declined purchases carry 05 and no AffectiveAmount.
            var declined = pos.PcStarterPurchase("6000000", null, "", "");
            Assert.Equal(("05", null), (declined.ResponseCode, declined.AffectiveAmount));
        }

        [Fact]
        public void PurchaseWithNoSplitGoesOutWhileShebasAreKept()
        {
            using var stub = new MideFenTerminalStub(0);
            Common.SSpPort = stub.Port;
            // SspNetwork is used directly so that ShebaRepository can be filled, and a purchase
            // with no split still goes out.
            var link = new SspNetwork("127.0.0.1");
            link.Initialization(ResponseLanguage.English, 3, AsyncType.Sync);
            link.ShebaRepository[0] = "IR120170000000111111111111";
            Approved(link.PcStarterPurchase("150000", null, "", ""), 150000);
            Approved(link.PcStarterPurchase_QR("4000", "", "", "", "QRCODE-1"), 4000);
            link.Dispose();
        }

        [Fact]
        public void BillsArePricedFromThePaymentIdPaidAndListed()
        {
            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub);

            // Bill ids and payment ids are paired by position in the comma lists. The total 46000
            // is the 12000 paid below plus the 34000 listed for the second bill.
            var properties = pos.GetBillProperties("1111111111111,2222222222222", "1200160,3400170");
            Assert.Equal(("00", "46000"), (properties.ResponseCode, properties.ReqAmount));
            Assert.Equal("34000", properties.PurchaseTypesDictionary["2222222222222"]);
            Approved(pos.BillPayment("1111111111111", "1200160", "", ""), 12000);
            Approved(pos.BillRequest(), 12000);
            var bills = pos.GetGenerateBill();
            // After the two 12000 bill payments above, the generated list holds two entries
            // totalling 24000.
            Assert.Equal(("24000", 2), (bills.ReqAmount, bills.PurchaseTypesDictionary.Count));
        }

        [Fact]
        public void PhoneBillsAreInquiredPaidAndRequested()
        {
            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub);

            // For both kinds of line, FullTime is three times Periodic here: 40000 → 120000 and
            // 55000 → 165000.
            Assert.Equal("40000", pos.MCIBillInquery("09121234567", PhoneBillType.Periodic).ReqAmount);
            Assert.Equal("120000", pos.MCIBillInquery("09121234567", PhoneBillType.FullTime).ReqAmount);
            Approved(pos.MCIBillPayment("09121234567", PhoneBillType.Periodic, "", ""), 40000);
            Approved(pos.MCIBillRequest(), 40000);
            Assert.Equal("55000", pos.TCIBillInquery("02188776655", PhoneBillType.Periodic).ReqAmount);
            Approved(pos.TCIBillPayment("02188776655", PhoneBillType.FullTime, "", ""), 165000);
            // GetTransactionType reports the last job run.
            Assert.Equal(TransactionType.TCIBillPay, pos.GetTransactionType());
            Approved(pos.TCIBillRequest(), 40000);
        }

        [Fact]
        public void ChargesBringBackPinAndSerialOrTopUpTheLine()
        {
            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub);

            // The serial is "CS" plus the RRN and the emergency number wraps the PIN, so both are
            // checked against this same result.
            var charge = Approved(pos.PinCharge("", ""), MideFenTerminalStub.TerminalAmount);
            Assert.Matches("^[0-9]{16}$", charge.ChargePin);
            Assert.Equal("CS" + charge.RRN, charge.ChargeSerial);
            Assert.Equal("*141*" + charge.ChargePin + "#", charge.ChargeEmergencyNumber);
            var topup = Approved(pos.TopupCharge("09121234567", "", ""), MideFenTerminalStub.TerminalAmount);
            // A top-up brings back no PIN.
            Assert.Null(topup.ChargePin);
        }

        [Fact]
        public void BalanceReportOperationsInquiryPaymentServiceAndReprintComeFromTheTerminal()
        {
            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub);

            var bought = pos.PcStarterPurchase("250000", null, "", "");
            // The balance starts at 50000000, so one 250000 purchase leaves 49750000.
            Assert.Equal(50000000 - 250000, long.Parse(pos.Balance().AffectiveAmount));
            pos.PcStarterPurchase("100000", null, "", "");
            // The report totals 250000 + 100000 = 350000 and lists each purchase under its serial
            // id.
            var report = pos.GetReport(ReportAction.Purchase, ReportFilterType.ByDate, "14050101", "14050130", "", "", "", "");
            Assert.Equal("350000", report.ReqAmount);
            Assert.Equal("250000", report.PurchaseTypesDictionary[bought.SerialId]);
            Assert.Equal(bought.SerialId, pos.Inquiry(bought.RRN).SerialId);
            // An RRN the terminal never issued gives 08.
            Assert.Equal("08", pos.Inquiry("000000000000").ResponseCode);

            // PaymentServiceRequest comes before PaymentServiceSendAmount, whose RRN the reprint
            // must later return.
            Approved(pos.PaymentServiceRequest(), MideFenTerminalStub.TerminalAmount);
            var service = Approved(pos.PaymentServiceSendAmount("7000", null, "", ""), 7000);
            // The reprint follows another request, and waits for its own reply, as does the request after it.
            Assert.Null(pos.Balance().RRN);
            Assert.Equal(service.RRN, pos.PrintLastReciept().RRN);
            // Authorized operations are keyed by processing code.
            Assert.Equal("Balance", pos.GetAuthorizedOperations().PurchaseTypesDictionary["110000"]);
        }

        [Fact]
        public void LinkIsSetTestedAndClosedAndGivesNullBeforeItIsSet()
        {
            // Before SetLan or SetCom, jobs return null and no transaction type is set.
            var unset = new PcPosFactory();
            Assert.Null(unset.Balance());
            Assert.Null(unset.PcStarterPurchase("1000", null, "", ""));
            Assert.Equal(TransactionType.None, unset.GetTransactionType());

            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub);
            var echo = pos.ConnectionTest();
            Assert.Equal(("00", "MideFen stand-in 1.0"), (echo.ResponseCode, echo.POS_Version));
            Assert.Equal(MideFenTerminalStub.TerminalId, pos.TerminalID().TerminalId);
            Assert.Equal(TransactionType.getTerminalID, pos.GetTransactionType());

            // Dispose sends a request with code 350000. The loop polls for it for up to 100 × 20
            // ms, since it arrives asynchronously.
            pos.Dispose();
            for (int i = 0; i < 100 && !stub.Requests.Contains("350000"); i++) Thread.Sleep(20);
            Assert.Contains("350000", stub.Requests);
            // After Dispose, the same factory can be set and initialized again.
            Assert.True(pos.SetLan("127.0.0.1"));
            pos.Initialization(ResponseLanguage.English, 3, AsyncType.Sync);
            Assert.Equal("00", pos.ConnectionTest().ResponseCode);
        }

        [Fact]
        public void TerminalThatDoesNotAnswerGivesCode68()
        {
            // The stub ignores code 290000, which ConnectionTest sends, so only the timeout ends
            // it.
            using var stub = new MideFenTerminalStub(0, ignoreCode: "290000");
            var pos = Lan(stub, timeout: 1);
            var watch = Stopwatch.StartNew();
            Assert.Equal("68", pos.ConnectionTest().ResponseCode);
            // With a timeout of 1, the wait lasts at least about a second.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
            // A job after a timeout is still answered, so the link survives the unanswered
            // request.
            Assert.Equal("00", pos.TerminalID().ResponseCode);
        }

        [Fact]
        public void AsyncModeRaisesCardSwipedThenTheResult()
        {
            using var stub = new MideFenTerminalStub(0);
            var pos = Lan(stub, AsyncType.Async);
            var events = new BlockingCollection<(string, PosResult)>();
            // BlockingCollection keeps the events in the order raised, and TryTake waits up to
            // three seconds for each one.
            pos.CardSwiped += r => events.Add(("swiped", r));
            pos.PosResultReceived += r => events.Add(("result", r));

            pos.Balance();
            Assert.True(events.TryTake(out var first, 3000));
            Assert.Equal(("swiped", "603799******7012"), (first.Item1, first.Item2.CardNumberMask));
            Assert.True(events.TryTake(out var second, 3000));
            // AffectiveAmount arrives zero-padded, hence the trim before comparing.
            Assert.Equal(("result", "00", "50000000"), (second.Item1, second.Item2.ResponseCode, second.Item2.AffectiveAmount.TrimStart('0')));
        }

        [Fact]
        public void PurchaseWorksOverTheSerialLink()
        {
            using var pty = new PtyPair();
            // The stub answers on pty.B while the factory opens pty.A.
            using var stub = new MideFenTerminalStub(0, serialPath: pty.B);
            var pos = new PcPosFactory();
            // Here Initialization comes before SetCom, unlike the next test.
            pos.Initialization(ResponseLanguage.English, 3, AsyncType.Sync);
            Assert.True(pos.SetCom(pty.A));
            Approved(pos.PcStarterPurchase("150000", null, "", ""), 150000);
            Assert.Equal(TransactionType.Purchase, pos.GetTransactionType());
            // The invalid fifth argument returns null over serial too.
            Assert.Null(pos.PcStarterPurchase("1000", null, "", "", "123456789"));
            pos.Dispose();
        }

        [Fact]
        public void SerialLinkSetBeforeInitializationRaisesEventsAndIsFreedForTheLan()
        {
            using var pty = new PtyPair();
            using var serial = new MideFenTerminalStub(0, serialPath: pty.B);
            using var lan = new MideFenTerminalStub(0);
            Common.SSpPort = lan.Port;
            var pos = new PcPosFactory();
            // SetCom before Initialization still gives a working link that raises both events in
            // Async mode.
            Assert.True(pos.SetCom(pty.A));
            pos.Initialization(ResponseLanguage.English, 3, AsyncType.Async);
            var events = new BlockingCollection<string>();
            pos.CardSwiped += r => events.Add("swiped");
            pos.PosResultReceived += r => events.Add("result " + r.ResponseCode);
            pos.Balance();
            Assert.True(events.TryTake(out var first, 3000));
            Assert.True(events.TryTake(out var second, 3000));
            Assert.Equal(("swiped", "result 00"), (first, second));

            // Switching to LAN and then calling SetCom on the same path again succeeds, which
            // shows the serial port was let go.
            Assert.True(pos.SetLan("127.0.0.1"));
            pos.Initialization(ResponseLanguage.English, 3, AsyncType.Sync);
            Assert.Equal("00", pos.ConnectionTest().ResponseCode);
            Assert.True(pos.SetCom(pty.A));
            Approved(pos.PcStarterPurchase("150000", null, "", ""), 150000);
            pos.Dispose();
        }
    }
}
