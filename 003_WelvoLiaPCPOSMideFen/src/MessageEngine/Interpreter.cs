/*
 * Declares how string data is written into a byte array at an offset and read back, plus the
 * packed length for a count of units.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface Interpreter
    {
        int getPackedLength(int nDataUnits);

        void interpret(string data, byte[] b, int offset);

        string uninterpret(byte[] rawData, int offset, int Length);
    }
}
