/*
 * Packs fixed-width text: values are space-filled on the right to len characters before text
 * packing, and unpack always reads and consumes exactly len bytes.
 */
using System;

namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Fixed-length text, space-filled on the right to len characters; with trim, unpack drops
    /// those trailing spaces again.
    /// </summary>
    public class IF_CHAR : ISOFieldPackager
    {
        private readonly bool trim;

        /// <summary>
        /// Without trim the padding stays in unpacked values.
        /// </summary>
        public IF_CHAR(int len, string description) : this(len, description, false)
        {
        }

        public IF_CHAR(int len, string description, bool trim) : base(len, description)
        {
            this.trim = trim;
        }

        public override byte[] pack(string value)
        {
            // An over-long value throws rather than being cut, so the field's width on the wire
            // stays the same.
            if (value.Length > length)
                throw new ArgumentException(description + ": " + value + " is longer than " + length);
            return packText(value.PadRight(length));
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            value = AsciiInterpreter.INSTANCE.uninterpret(b, offset, length);
            // Without trim, "ABC" packed into a len 5 field unpacks as "ABC" followed by two
            // spaces.
            if (trim)
                value = value.TrimEnd(' ');
            return length;
        }
    }
}
