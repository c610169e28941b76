/*
 * One byte per character in both directions, so packed and unpacked lengths match; the static
 * constructor builds the shared INSTANCE.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Writes each character as one byte (its low 8 bits) and reads each byte back as one character.
    /// </summary>
    public class LiteralInterpreter : Interpreter
    {
        public static LiteralInterpreter INSTANCE;

        static LiteralInterpreter()
        {
            INSTANCE = new LiteralInterpreter();
        }

        public LiteralInterpreter()
        {
        }

        /// <summary>
        /// With one byte per character, the byte count equals the character count.
        /// </summary>
        public int getPackedLength(int nDataUnits)
        {
            return nDataUnits;
        }

        public void interpret(string data, byte[] b, int offset)
        {
            for (int i = data.Length - 1; i >= 0; i--)
            {
                // The caller must supply room for data.Length bytes from offset; a character above
                // 0xFF keeps only its low byte, e.g. 0x141 becomes 0x41.
                b[offset + i] = (byte)data[i];
            }
        }

        public string uninterpret(byte[] rawData, int offset, int length)
        {
            // A length of zero yields an empty string.
            char[] dData = new char[length];
            for (int i = 0; i < length; i++)
            {
                dData[i] = (char)rawData[offset + i];
            }
            return new string(dData);
        }
    }
}
