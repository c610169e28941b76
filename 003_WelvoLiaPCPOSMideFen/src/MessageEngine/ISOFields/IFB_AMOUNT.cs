namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// A sign character ('C' or 'D') as one text byte, then the other len - 1 digits as IFB_NUMERIC.
    /// </summary>
    public class IFB_AMOUNT : IFB_NUMERIC
    {
        public IFB_AMOUNT(int len, string description, bool pad) : base(len - 1, description, pad)
        {
        }

        public override byte[] pack(string value)
        {
            byte[] digits = base.pack(value.Substring(1));
            byte[] b = new byte[1 + digits.Length];
            packText(value.Substring(0, 1)).CopyTo(b, 0);
            digits.CopyTo(b, 1);
            return b;
        }

        public override int unpack(byte[] b, int offset, out string value)
        {
            int read = base.unpack(b, offset + 1, out string digits);
            value = AsciiInterpreter.INSTANCE.uninterpret(b, offset, 1) + digits;
            return 1 + read;
        }
    }
}
