namespace WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields
{
    /// <summary>
    /// Up to len characters of text behind a BCD character count of three digits (two bytes).
    /// </summary>
    public class IFB_LLLCHAR : IFB_LLCHAR
    {
        public IFB_LLLCHAR(int len, string description) : base(len, description, 3)
        {
        }
    }
}
