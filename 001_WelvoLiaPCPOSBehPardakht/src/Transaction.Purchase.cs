using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace WelvoLia.PCPOS.BehPardakht
{
    public partial class Transaction
    {
        // Processing code of a purchase; the terminal echoes it in A2.
        private const string PurchaseProcessingCode = "00";

        private static readonly SimpleLogger _logger = SimpleLogger.Instance;

        // The ASCII punctuation characters (those C's ispunct accepts).
        private static readonly char[] Punctuation = "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~".ToCharArray();

        /// <summary>
        /// Buys amount at the terminal listening on ip:port over the framed protocol and returns the
        /// parsed reply. The request carries A2 (processing code, BCD), B0 (amount, 12 BCD digits) and
        /// A4 (pcId as ASCII). timeout is in milliseconds for each send and receive; 0 waits without
        /// limit. Input, connection, send and receive failures come back as ReturnCode.
        /// </summary>
        public Result Purchase(string ip, int port, long amount, string pcId, int timeout)
        {
            if (amount <= 0)
                return Failed(Result.return_codes.ERR_PC_INVALID_AMOUNT);
            if (port <= 0 || port > 65535)
                return Failed(Result.return_codes.ERR_PC_INVALID_INPUT_TCP_SOCKET_PORT);
            if (timeout < 0)
                return Failed(Result.return_codes.ERR_PC_INVALID_INPUT_TCP_SOCKET_RECEIVED_TIMEOUT);

            byte[] request;
            try
            {
                request = BuildFrame(
                    Tlv(0xA2, String2BCD(PurchaseProcessingCode)),
                    Tlv(0xB0, String2BCD(amount.ToString("000000000000"))),
                    Tlv(0xA4, Encoding.ASCII.GetBytes(pcId ?? "")));
            }
            catch (Exception err)
            {
                return Failed(Result.return_codes.ERR_PC_PREPARE_TLV_MSG_FAILED, err);
            }

            try
            {
                synchronousClient.StartClient(ip, port, timeout, timeout);
            }
            catch (Exception err)
            {
                return Failed(Result.return_codes.ERR_PC_TCP_SOCKET_FAILED, err);
            }

            byte[] reply;
            try
            {
                try
                {
                    synchronousClient.SendClient(request);
                }
                catch (Exception err)
                {
                    return Failed(Result.return_codes.ERR_PC_TCP_SOCKET_SEND_MSG_FAILED, err);
                }

                try
                {
                    reply = ReceiveFrame();
                }
                catch (Exception err)
                {
                    return Failed(Result.return_codes.ERR_PC_TCP_SOCKET_RECEIVED_MSG_FAILED, err);
                }
            }
            finally
            {
                try
                {
                    synchronousClient.ShutDown();
                }
                catch (Exception)
                {
                }
            }

            return ExtractReceiveBytes(reply, PurchaseProcessingCode, amount.ToString());
        }

        /// <summary>
        /// Reads until the length in the first four digits has arrived and returns exactly that many
        /// bytes. A terminal that closes early leaves a short frame, which the parser rejects by its
        /// length; one that closes before sending anything is a receive failure.
        /// </summary>
        private static byte[] ReceiveFrame()
        {
            byte[] buffer = new byte[256];
            MemoryStream received = new MemoryStream();
            long declared = long.MaxValue;
            while (received.Length < declared)
            {
                int count = synchronousClient.GetClient(buffer);
                if (count == 0)
                {
                    if (received.Length == 0)
                        throw new IOException("The terminal closed the connection without a reply.");
                    break;
                }
                received.Write(buffer, 0, count);
                // Length digits that do not parse leave the frame as received, for the parser to reject.
                if (declared == long.MaxValue && received.Length >= 4)
                    declared = int.TryParse(Encoding.ASCII.GetString(received.GetBuffer(), 0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out int length) ? length : received.Length;
            }
            if (received.Length > declared)
                received.SetLength(declared);
            return received.ToArray();
        }

        /// <summary>
        /// Frames a body: four ASCII digits of the whole frame length, the body, then its CRC16 low
        /// byte first, as ExtractReceiveBytes reads a reply.
        /// </summary>
        private static byte[] BuildFrame(params byte[][] items)
        {
            MemoryStream body = new MemoryStream();
            foreach (byte[] item in items)
                body.Write(item, 0, item.Length);
            byte[] bodyBytes = body.ToArray();

            CRCTool crc = new CRCTool();
            crc.Init(CRCTool.CRCCode.CRC16);
            byte[] crcBytes = BitConverter.GetBytes((ushort)crc.crctablefast(bodyBytes));

            MemoryStream frame = new MemoryStream();
            byte[] header = Encoding.ASCII.GetBytes((bodyBytes.Length + 6).ToString("0000"));
            frame.Write(header, 0, header.Length);
            frame.Write(bodyBytes, 0, bodyBytes.Length);
            frame.Write(crcBytes, 0, 2);
            return frame.ToArray();
        }

        /// <summary>
        /// One tag-length-value item; the length is one byte, so a longer value throws.
        /// </summary>
        private static byte[] Tlv(byte tag, byte[] value)
        {
            if (value.Length > 255)
                throw new ArgumentException("A value holds at most 255 bytes.", nameof(value));
            byte[] item = new byte[value.Length + 2];
            item[0] = tag;
            item[1] = (byte)value.Length;
            Array.Copy(value, 0, item, 2, value.Length);
            return item;
        }

        /// <summary>
        /// Packs an even number of decimal digits two to a byte, high nibble first.
        /// </summary>
        private static byte[] String2BCD(string digits)
        {
            byte[] bcd = new byte[digits.Length / 2];
            for (int i = 0; i < bcd.Length; i++)
                bcd[i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
            return bcd;
        }

        /// <summary>
        /// Unpacks packed BCD into one byte per digit, high nibble first.
        /// </summary>
        private static byte[] BCD2ByteArray(byte[] bcd)
        {
            byte[] digits = new byte[bcd.Length * 2];
            for (int i = 0; i < bcd.Length; i++)
            {
                digits[2 * i] = (byte)(bcd[i] >> 4);
                digits[2 * i + 1] = (byte)(bcd[i] & 0x0F);
            }
            return digits;
        }

        /// <summary>
        /// Upper-case hex text of the bytes; empty for an empty array.
        /// </summary>
        private static string ToHex(byte[] data)
        {
            return Convert.ToHexString(data);
        }

        private static Result Failed(Result.return_codes code, Exception? err = null)
        {
            if (err != null)
                _logger.Error("Purchase : " + err.Message + " ");
            Result failed = new Result();
            failed.ReturnCode = (int)code;
            return failed;
        }
    }
}
