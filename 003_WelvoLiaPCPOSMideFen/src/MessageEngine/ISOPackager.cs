/*
 * Declares a LogSource that turns ISOComponent messages into bytes and reads them back from a byte
 * array or a Stream, using field packagers and field descriptions.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface ISOPackager : LogSource
    {
        PcPosMsg createISOMsg();
        string getFieldDescription(ISOComponent m, int fldNumber);
        ISOFieldPackager[] getFieldPackager();
        byte[] pack(ISOComponent m);
        int unpack(ISOComponent m, byte[] b);
        void unpack(ISOComponent m, System.IO.Stream input);
    }
}
