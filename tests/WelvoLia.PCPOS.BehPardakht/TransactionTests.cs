/*
 * Tests Transaction.Purchase, which sends a length-prefixed TLV frame and decodes the reply. The
 * full path runs against TlvTerminalStub. PurchaseAnswered instead uses a one-connection terminal
 * that reads the request frame and writes back a reply built with Frame, so that each check on the
 * reply can be hit on its own. Input validation, socket failures, the mapping from status to
 * return code, field decoding, SimpleLogger output and two text helpers are covered as well.
 */
using System;
using System.IO;
using System.Text;
using DeviceStubs;
using WelvoLia.PCPOS.BehPardakht;
using Xunit;
using static DeviceStubs.TlvTerminalStub;

namespace Tests.WelvoLia.PCPOS.BehPardakht
{
    // One class: Purchase shares one static socket, and the logger is one file.
    public class TransactionTests
    {
        /// <summary>
        /// Tag C0 carrying ASCII "00" is the status of an approved reply.
        /// </summary>
        private static readonly (byte, byte[]) Approved = (0xC0, Encoding.ASCII.GetBytes("00"));
        /// <summary>
        /// Tag A2 carrying BCD "00" is the processing code a purchase reply must echo; "01" is
        /// rejected further down.
        /// </summary>
        private static readonly (byte, byte[]) PurchaseCode = (0xA2, Bcd("00"));

        /// <summary>Makes a purchase at a terminal that reads the request and answers reply.</summary>
        private static Result PurchaseAnswered(byte[] reply)
        {
            var port = OneShotTerminal.Start(stream =>
            {
                OneShotTerminal.ReadFrame(stream);
                stream.Write(reply);
            });
            // A purchase of 15000 with PcId "PC7" and a 3000 receive timeout.
            return new Transaction().Purchase("127.0.0.1", port, 15000, "PC7", 3000);
        }

        [Fact]
        public void FramedPurchaseIsApprovedUpToTheLimitAndDeclinedAbove()
        {
            using var terminal = new TlvTerminalStub(0, 1_000_000);

            var approved = new Transaction().Purchase("127.0.0.1", terminal.Port, 125000, "PC7", 3000);
            Assert.Equal((int)Result.return_codes.RET_OK, approved.ReturnCode);
            // On approval ReasonCode is empty and the PAN comes back masked.
            Assert.Equal(("125000", "125000", "PC7", "111122***4444", "12345", "123456789", ""),
                (approved.Amount, approved.TotalAmount, approved.PcID, approved.PAN, approved.TerminalNo, approved.AccountNo, approved.ReasonCode));
            Assert.NotEqual("0", approved.SerialTransaction);
            Assert.Matches(@"^\d{4}/\d\d/\d\d$", approved.TransactionDate);

            var declined = new Transaction().Purchase("127.0.0.1", terminal.Port, 1_000_001, "PC7", 3000);
            Assert.Equal((int)Result.return_codes.ERR_POS_FAILED_TRANSACTION, declined.ReturnCode);
            // A declined reply still echoes the requested amount and carries the stub's decline
            // code as ReasonCode.
            Assert.Equal((DeclineCode, "1000001"), (declined.ReasonCode, declined.Amount));
        }

        [Fact]
        public void PurchaseRejectsBadInputAndReportsTransportFailures()
        {
            var transaction = new Transaction();
            // Each call breaks exactly one input (amount 0, port 65536, timeout -1, a
            // 256-character PcId), and each gets its own code.
            Assert.Equal((int)Result.return_codes.ERR_PC_INVALID_AMOUNT, transaction.Purchase("127.0.0.1", 5000, 0, "PC7", 3000).ReturnCode);
            Assert.Equal((int)Result.return_codes.ERR_PC_INVALID_INPUT_TCP_SOCKET_PORT, transaction.Purchase("127.0.0.1", 65536, 100, "PC7", 3000).ReturnCode);
            Assert.Equal((int)Result.return_codes.ERR_PC_INVALID_INPUT_TCP_SOCKET_RECEIVED_TIMEOUT, transaction.Purchase("127.0.0.1", 5000, 100, "PC7", -1).ReturnCode);
            Assert.Equal((int)Result.return_codes.ERR_PC_PREPARE_TLV_MSG_FAILED, transaction.Purchase("127.0.0.1", 5000, 100, new string('P', 256), 3000).ReturnCode);

            Assert.Equal((int)Result.return_codes.ERR_PC_TCP_SOCKET_FAILED,
                transaction.Purchase("127.0.0.1", TestPorts.FreePort(), 100, "PC7", 3000).ReturnCode);
            // This terminal reads the whole request and then closes without a reply, which counts
            // as a receive failure, not a socket failure.
            var closes = OneShotTerminal.Start(OneShotTerminal.ReadFrame);
            Assert.Equal((int)Result.return_codes.ERR_PC_TCP_SOCKET_RECEIVED_MSG_FAILED,
                transaction.Purchase("127.0.0.1", closes, 100, "PC7", 3000).ReturnCode);
            var silent = OneShotTerminal.Start(OneShotTerminal.Silent);
            // A silent terminal with a 300 ms timeout gives the same receive-failure code as the
            // closed connection.
            Assert.Equal((int)Result.return_codes.ERR_PC_TCP_SOCKET_RECEIVED_MSG_FAILED,
                transaction.Purchase("127.0.0.1", silent, 100, "PC7", 300).ReturnCode);
        }

        [Fact]
        public void ReplyFailingItsFrameChecksIsRejected()
        {
            var longer = Frame(Approved, PurchaseCode);
            // The four-digit length header is rewritten to claim two bytes more than the frame
            // holds.
            Encoding.ASCII.GetBytes((longer.Length + 2).ToString("0000")).CopyTo(longer, 0);
            Assert.Equal((int)Result.return_codes.ERR_INVALID_RECIVE_DATA_LENGTH, PurchaseAnswered(longer).ReturnCode);

            var badCrc = Frame(Approved, PurchaseCode);
            // Flipping the low bit of the second-to-last byte is caught by the CRC check.
            badCrc[^2] ^= 0x01;
            Assert.Equal((int)Result.return_codes.ERR_BUY_CRCERROR, PurchaseAnswered(badCrc).ReturnCode);

            Assert.Equal((int)Result.return_codes.ERR_TRANSRESULT_INVALID_PSRVCODE,
                PurchaseAnswered(Frame(Approved, (0xA2, Bcd("01")))).ReturnCode);
            Assert.Equal((int)Result.return_codes.ERR_POS_INVALID_VERSION,
                PurchaseAnswered(Frame(PurchaseCode)).ReturnCode);
        }

        [Theory]
        [InlineData("00", Result.return_codes.RET_OK, "")]
        [InlineData("OK", Result.return_codes.RET_OK, "")]
        [InlineData("FB", Result.return_codes.ERR_POS_INVALID_INPUT_AMOUNT, "")]
        [InlineData("FU", Result.return_codes.ERR_POS_USER_ABORT, "")]
        [InlineData("BB", Result.return_codes.RET_POS_Busy, "")]
        [InlineData("51", Result.return_codes.ERR_POS_FAILED_TRANSACTION, "51")]
        [InlineData("X1", Result.return_codes.ERR_POS_PC_OTHER, "")]
        public void ReplyStatusGivesItsReturnCode(string status, Result.return_codes expected, string reason)
        {
            // Only the numeric decline status "51" is copied into ReasonCode; "00" and "OK" both
            // approve, and an unknown status gives ERR_POS_PC_OTHER.
            var result = PurchaseAnswered(Frame((0xC0, Encoding.ASCII.GetBytes(status)), PurchaseCode));
            Assert.Equal(((int)expected, reason), (result.ReturnCode, result.ReasonCode));
        }

        [Fact]
        public void ReplyFieldsAreDecoded()
        {
            var result = PurchaseAnswered(Frame(Approved, PurchaseCode,
                (0xB0, Bcd("000000015000")), (0xC1, Bcd("000042")), (0xC2, Bcd("000000001234")),
                (0xC6, Bcd("012345")), (0xC8, Bcd("00000000000012")), (0xC9, new byte[] { 0xAB, 0x01, 0xFF })));

            // C9 is not BCD: its raw bytes come out as upper-case hex, so AB,01,FF becomes
            // "AB01FF".
            Assert.Equal((int)Result.return_codes.RET_OK, result.ReturnCode);
            // BCD numbers lose their leading zeros; the PAN keeps them, with a zero tail when C5 is absent.
            Assert.Equal(("15000", "42", "1234", "12", "012345***0000", "AB01FF"),
                (result.Amount, result.SerialTransaction, result.TraceNumber, result.AccountNo, result.PAN, result.HashCard));
        }

        [Fact]
        public void ActiveLoggerWritesInfoAndErrorLines()
        {
            var logger = SimpleLogger.Instance;
            try
            {
                // The logger is a shared singleton, so the finally block turns it off again even
                // if a call throws.
                logger.SetActive(true);
                logger.Info("purchase started");
                logger.Error("terminal busy");
            }
            finally
            {
                logger.SetActive(false);
            }

            var lines = File.ReadAllLines(Path.Combine(Directory.GetCurrentDirectory(), "log", "pcpos.log"));
            // The two entries must be the second and third lines of exactly three, with the level
            // padded to a fixed width before the message.
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(" [INFO]    purchase started", lines[1]);
            Assert.EndsWith(" [ERROR]   terminal busy", lines[2]);
        }

        [Fact]
        public void TextChecksFindPunctuationAndPersian()
        {
            // A hyphen counts as punctuation.
            Assert.True(Transaction.ContainsPunctuation("PC-7"));
            Assert.False(Transaction.ContainsPunctuation("PC7"));
            Assert.True(Transaction.isPersian("پرداخت"));
            Assert.False(Transaction.isPersian("pay"));
        }
    }
}
