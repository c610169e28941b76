namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Up to len digits BCD-packed behind a one-byte BCD digit count. pad puts the spare nibble of
    /// an odd count in front; fPadded makes that nibble F instead of 0.
    /// </summary>
    public class IFB_LLNUM : ISOFieldPackager
    {
        private readonly bool pad;
        private readonly bool fPadded;

        public IFB_LLNUM(int len, string description, bool pad) : this(len, description, pad, false)
        {
        }

        public IFB_LLNUM(int len, string description, bool pad, bool fPadded) : base(len, description)
        {
            this.pad = pad;
            this.fPadded = fPadded;
        }

        public override byte[] pack(string value)
        {
            return packWithLength(packBcd(value, pad, fPadded ? 0xF : 0), value.Length, 2);
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            int count = unpackLength(b, offset, 2);
            value = unpackBcd(b, offset + 1, count, pad);
            return 1 + (count + 1) / 2;
        }
    }
}
