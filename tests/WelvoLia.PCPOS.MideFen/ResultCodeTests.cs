/*
 * Tests result codes that need no terminal reply. ConvertValidatedPosResult turns the timeout,
 * nack and no-transaction markers into codes 68, 72 and 08. Purchases that fail the factory's own
 * checks give their codes in one of two ways: checks made before the transaction starts return the
 * code at once, while later checks return null and, in Async mode, raise the code through
 * PosResultReceived.
 */
using System.Collections.Generic;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;
using Xunit;

namespace Tests.WelvoLia.PCPOS.MideFen
{
    [Collection("MideFen terminal")]
    public class ResultCodeTests
    {
        [Fact]
        public void TimeoutNackAndNoTransactionRepliesBecome68And72And08()
        {
            var pack = new HypercomPackager();
            // Builds a reply with the SSP MTI and one field set, the form
            // ConvertValidatedPosResult reads.
            PcPosMsg Reply(int fldno, string value)
            {
                var msg = new PcPosMsg(Common.SSPMti);
                msg.set(fldno, value);
                return msg;
            }

            // A timeout or nack marker in field 3 gives 68 or 72, and the no-transaction marker in
            // field 39 gives 08 with the same text that GetResponseMessage gives for "08".
            Assert.Equal("68", pack.ConvertValidatedPosResult(Reply(3, Common.SSPTimeout), ResponseLanguage.English).ResponseCode);
            Assert.Equal("72", pack.ConvertValidatedPosResult(Reply(3, Common.SSPNack), ResponseLanguage.English).ResponseCode);
            var none = pack.ConvertValidatedPosResult(Reply(39, Common.SSPNoTransactionRes), ResponseLanguage.English);
            Assert.Equal(("08", Common.GetResponseMessage(ResponseLanguage.English, "08")), (none.ResponseCode, none.ResponseDescription));
        }

        [Fact]
        public void PurchasesFailingTheirOwnChecksGiveTheirCodesWithoutATerminal()
        {
            // The LAN is set to loopback only so that the factory is ready, since every call here
            // is refused by a check.
            var factory = new PcPosFactory();
            factory.SetLan("127.0.0.1");
            factory.Initialization(ResponseLanguage.English, 2, AsyncType.Sync);
            // "999" is refused with 02. A split of 600 + 300 = 900 against 1000 gives 04, and so
            // does a split part that is not a number.
            Assert.Equal("02", factory.PcStarterPurchase("999", null, "", "").ResponseCode);
            Assert.Equal("04", factory.PcStarterPurchase("1000", "600,300", "", "").ResponseCode);
            Assert.Equal("04", factory.PosStarterPurchase("1000", "600,4x0", "", "", 1).ResponseCode);
            // A 31-character value in the sixth argument gives 12, but with ";;8" appended the
            // code becomes 04.
            Assert.Equal("12", factory.PcStarterPurchase("1000", null, "", "", null, new string('7', 31)).ResponseCode);
            Assert.Equal("04", factory.PcStarterPurchase("1000", null, "", "", null, new string('7', 31) + ";;8").ResponseCode);

            // The checks made after the transaction starts hand back null; Async mode raises their codes.
            var codes = new List<string>();
            // The handler collects codes in the order they are raised, so the assertion at the end
            // pairs each code with a call below.
            factory.PosResultReceived += r => codes.Add(r.ResponseCode);
            factory.Initialization(ResponseLanguage.English, 2, AsyncType.Async);
            const string iban = "IR30062960000000100324200001";
            // In order, the calls give: "12AB" → 71, "123456789" → 71, a 5 in the eighth argument
            // → -1, an IBAN with IR31 check digits → 74, and an IBAN split of 600 + 300 against
            // 1000 → 75.
            Assert.Null(factory.PcStarterPurchase("1000", null, "", "", "12AB"));
            Assert.Null(factory.PcStarterPurchase("1000", null, "", "", "123456789"));
            Assert.Null(factory.PcStarterPurchase("1000", null, "", "", null, null, null, 5));
            Assert.Null(factory.PcStarterPurchase("1000", null, "", "", null, null, null, -1, "IR31062960000000100324200001;1000", 1000));
            Assert.Null(factory.PcStarterPurchase("1000", null, "", "", null, null, null, -1, iban + ";600;" + iban + ";300", 1000));
            Assert.Equal(new[] { "71", "71", "-1", "74", "75" }, codes);
        }
    }
}
