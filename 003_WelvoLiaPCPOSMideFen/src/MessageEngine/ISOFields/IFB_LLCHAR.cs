/*
 * Packs text of varying length behind a BCD count of its characters. IFB_LLLCHAR reuses it with a
 * three-digit count.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Up to len characters of text behind a BCD character count of two digits (one byte).
    /// </summary>
    public class IFB_LLCHAR : ISOFieldPackager
    {
        private readonly int prefixDigits;

        public IFB_LLCHAR(int len, string description) : this(len, description, 2)
        {
        }

        protected IFB_LLCHAR(int len, string description, int prefixDigits) : base(len, description)
        {
            this.prefixDigits = prefixDigits;
        }

        public override byte[] pack(string value)
        {
            // packWithLength throws when the character count exceeds len, and puts the count,
            // zero-filled to prefixDigits digits, ahead of the text.
            return packWithLength(packText(value), value.Length, prefixDigits);
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            // The prefix takes half the digit count, rounded up: two digits take one byte, three
            // take two.
            int prefix = (prefixDigits + 1) / 2;
            // For a three-digit count the odd pad nibble is in front, so the bytes 0x01 0x23 read
            // as 123.
            int count = unpackLength(b, offset, prefixDigits);
            value = AsciiInterpreter.INSTANCE.uninterpret(b, offset + prefix, count);
            return prefix + count;
        }
    }
}
