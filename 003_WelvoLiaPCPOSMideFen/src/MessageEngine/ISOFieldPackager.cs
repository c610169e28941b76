using System;
using System.Text;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Packs one field's text into its wire bytes and back. Numeric digits go two to a byte (BCD),
    /// text goes through AsciiInterpreter, and LL/LLL lengths are BCD-packed ahead of the data.
    /// </summary>
    public abstract class ISOFieldPackager
    {
        private const string Nibbles = "0123456789ABCDEF";

        protected int length;
        protected string description;

        protected ISOFieldPackager(int len, string description)
        {
            length = len;
            this.description = description;
        }

        public int getLength()
        {
            return length;
        }

        public string getDescription()
        {
            return description;
        }

        public abstract byte[] pack(string value);

        /// <summary>
        /// Reads the field at offset into value and returns the number of bytes it took.
        /// </summary>
        public abstract int unpack(byte[] b, int offset, out string value);

        /// <summary>
        /// Two digits to a byte; an odd count gets one pad nibble in front (leftPad) or behind.
        /// </summary>
        protected static byte[] packBcd(string digits, bool leftPad, int padNibble = 0)
        {
            byte[] b = new byte[(digits.Length + 1) / 2];
            int start = digits.Length % 2 == 1 && leftPad ? 1 : 0;
            for (int p = 0; p < b.Length * 2; p++)
            {
                int i = p - start;
                int nibble = i >= 0 && i < digits.Length ? Nibbles.IndexOf(char.ToUpperInvariant(digits[i])) : padNibble;
                if (nibble < 0)
                    throw new ArgumentException("'" + digits + "' is not numeric");
                b[p / 2] |= (byte)(p % 2 == 0 ? nibble << 4 : nibble);
            }
            return b;
        }

        protected static string unpackBcd(byte[] b, int offset, int digits, bool leftPad)
        {
            int start = digits % 2 == 1 && leftPad ? 1 : 0;
            char[] c = new char[digits];
            for (int i = 0; i < digits; i++)
            {
                int p = start + i;
                c[i] = Nibbles[(b[offset + p / 2] >> (p % 2 == 0 ? 4 : 0)) & 0x0F];
            }
            return new string(c);
        }

        protected static byte[] packText(string text)
        {
            byte[] b = new byte[AsciiInterpreter.INSTANCE.getPackedLength(text.Length)];
            AsciiInterpreter.INSTANCE.interpret(text, b, 0);
            return b;
        }

        /// <summary>
        /// The data behind a BCD count of prefixDigits digits (LL: one byte, LLL: two).
        /// </summary>
        protected byte[] packWithLength(byte[] data, int count, int prefixDigits)
        {
            if (count > length)
                throw new ArgumentException(description + ": " + count + " is longer than " + length);
            byte[] prefix = packBcd(count.ToString().PadLeft(prefixDigits, '0'), true);
            byte[] b = new byte[prefix.Length + data.Length];
            prefix.CopyTo(b, 0);
            data.CopyTo(b, prefix.Length);
            return b;
        }

        protected static int unpackLength(byte[] b, int offset, int prefixDigits)
        {
            return int.Parse(unpackBcd(b, offset, prefixDigits, true));
        }

        internal static byte[] hexToBytes(string hex)
        {
            byte[] text = Encoding.ASCII.GetBytes(hex.ToUpperInvariant());
            return AsciiHexInterpreter.INSTANCE.uninterpret(text, 0, text.Length / 2);
        }

        internal static string bytesToHex(byte[] b, int offset, int count)
        {
            byte[] text = new byte[AsciiHexInterpreter.INSTANCE.getPackedLength(count)];
            AsciiHexInterpreter.INSTANCE.interpret(b.AsSpan(offset, count).ToArray(), text, 0);
            return Encoding.ASCII.GetString(text);
        }
    }
}
