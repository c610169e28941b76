namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// The bitmap as hex text: 8 bytes, or 16 when its first bit says a second bitmap follows
    /// (len is the largest size allowed).
    /// </summary>
    public class IFB_BITMAP : ISOFieldPackager
    {
        public IFB_BITMAP(int len, string description) : base(len, description)
        {
        }

        public override byte[] pack(string value)
        {
            return hexToBytes(value);
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            int count = (b[offset] & 0x80) != 0 && length >= 16 ? 16 : 8;
            value = bytesToHex(b, offset, count);
            return count;
        }
    }
}
