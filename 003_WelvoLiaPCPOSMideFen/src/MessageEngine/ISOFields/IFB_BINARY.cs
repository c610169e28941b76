/*
 * Moves a fixed number of raw bytes between the wire and the hex text that messages keep them as,
 * two hex characters for each byte.
 */
using System;

namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Fixed len raw bytes, given and read as hex text.
    /// </summary>
    public class IFB_BINARY : ISOFieldPackager
    {
        public IFB_BINARY(int len, string description) : base(len, description)
        {
        }

        public override byte[] pack(string value)
        {
            // With len 8 the value must be exactly 16 hex characters. A shorter or longer value
            // throws instead of packing to the wrong size.
            if (value.Length != length * 2)
                throw new ArgumentException(description + ": " + value + " is not " + length + " bytes of hex");
            return hexToBytes(value);
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            value = bytesToHex(b, offset, length);
            return length;
        }
    }
}
