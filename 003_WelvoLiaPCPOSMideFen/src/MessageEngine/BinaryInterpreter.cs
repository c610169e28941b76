namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Converts raw bytes to their packed form at an offset, and back again.
    /// </summary>
    public interface BinaryInterpreter
    {
        int getPackedLength(int nBytes);

        void interpret(byte[] data, byte[] b, int offset);

        byte[] uninterpret(byte[] rawData, int offset, int length);
    }
}
