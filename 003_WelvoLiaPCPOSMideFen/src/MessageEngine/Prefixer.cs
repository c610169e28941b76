/*
 * Declares how a length is written into and read from bytes at an offset, plus a packed length.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface Prefixer
    {
        int decodeLength(byte[] b, int offset);

        void encodeLength(int Length, byte[] b);

        int getPackedLength();
    }
}
