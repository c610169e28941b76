/*
 * Converts between in-memory values and their byte form in a caller-supplied buffer at a given
 * offset. AsciiHexInterpreter writes each byte as two character bytes and parses such pairs back
 * into bytes. AsciiInterpreter writes strings one byte per character using Windows code page 1256
 * and decodes them the same way. The getPackedLength methods give how many buffer bytes a value of
 * a given size takes.
 */
using System;
using System.Text;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public class AsciiHexInterpreter : BinaryInterpreter
    {
        public static AsciiHexInterpreter INSTANCE = new AsciiHexInterpreter();

        public AsciiHexInterpreter()
        {
        }
        /// <summary>
        /// Indexed by a nibble value 0–15 to get the character byte written for that nibble.
        /// </summary>
        private static byte[] HEX_ASCII =
        {
            0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x41,
            0x42, 0x43, 0x44, 0x45, 0x46
        };
        public int getPackedLength(int nBytes)
        {
            return nBytes * 2;
        }

        public void interpret(byte[] data, byte[] b, int offset)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // The high nibble goes first, so a data byte 0x3A writes table entries 3 then 10
                // at positions offset+2i and offset+2i+1.
                b[offset + i * 2] = HEX_ASCII[(data[i] & 0xf0) >> 4];
                b[offset + i * 2 + 1] = HEX_ASCII[data[i] & 0x0f];
            }
        }

        /// <summary>
        /// The length argument counts decoded bytes, so 2*length raw bytes are read from offset.
        /// </summary>
        public byte[] uninterpret(byte[] rawData, int offset, int length)
        {
            byte[] binaryData = new byte[length];

            for (int i = 0; i < length; i++)
            {
                int b1 = rawData[offset + i * 2];
                int b2 = rawData[offset + i * 2 + 1];
                // Character codes above 64 count as letters starting at 10 for 65; others count as
                // digits from 48. For example, the pair 52,66 gives 4 and 11, which combine into
                // the byte 0x4B.
                int b1Int = (b1 > 64 ? 10 + b1 - 65 : b1 - 48);
                binaryData[i] = (byte)(b1Int << 4 | (b2 > 64 ? 10 + b2 - 65 : b2 - 48));
            }
            return binaryData;
        }
    }

    public class AsciiInterpreter : Interpreter
    {
        public static AsciiInterpreter INSTANCE = new AsciiInterpreter();

        static AsciiInterpreter()
        {
            // Code page 1256 comes from the code-pages provider, which .NET does not register itself.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public AsciiInterpreter()
        {
        }

        public int getPackedLength(int nDataUnits)
        {
            return nDataUnits;
        }

        /// <summary>
        /// The loop assumes code page 1256 yields exactly one byte per character, so the bytes and
        /// the string share the same indices.
        /// </summary>
        public void interpret(String data, byte[] b, int offset)
        {
            byte[] bytes = Encoding.GetEncoding(1256).GetBytes(data);

            for (int i = 0; i < bytes.Length; i++)
            {
                // The encoder writes 63 for a character it cannot map. When that happens and the
                // original character is not 63, the character's code cut to its low 8 bits is
                // written instead.
                if (bytes[i] == data[i] || bytes[i] != 63)
                {
                    b[offset + i] = bytes[i];
                }
                else
                {
                    b[offset + i] = (byte)data[i];
                }
            }
        }


        /// <summary>
        /// Copies length bytes starting at offset and decodes them with code page 1256. If decoding
        /// throws, the method returns null.
        /// </summary>
        public string uninterpret(byte[] rawData, int offset, int length)
        {
            byte[] bytes = new byte[length];

            for (int i = 0; i < length; i++)
            {
                bytes[i] = rawData[offset + i];
            }

            string value = null;

            try
            {
                value = Encoding.GetEncoding(1256).GetString(bytes);
            }
            catch (Exception unsupportedEncodingException)
            {
            }
            return value;
        }
    }
}
