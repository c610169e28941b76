using System;

namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Fixed-length numeric, zero-filled on the left to len digits and BCD-packed; pad puts the
    /// spare nibble of an odd length in front.
    /// </summary>
    public class IFB_NUMERIC : ISOFieldPackager
    {
        private readonly bool pad;

        public IFB_NUMERIC(int len, string description, bool pad) : base(len, description)
        {
            this.pad = pad;
        }

        public override byte[] pack(string value)
        {
            if (value.Length > length)
                throw new ArgumentException(description + ": " + value + " is longer than " + length);
            return packBcd(value.PadLeft(length, '0'), pad);
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            value = unpackBcd(b, offset, length, pad);
            return (length + 1) / 2;
        }
    }
}
