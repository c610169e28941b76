namespace WelvoLia.PCPOS.BehPardakht
{
    /// <summary>
    /// 16-bit CRC of a frame body. The files do not name the variant, so this is the common CRC-16
    /// (ARC): polynomial 0x8005 reflected (0xA001), initial value 0, no final XOR.
    /// </summary>
    public class CRCTool
    {
        public enum CRCCode
        {
            CRC16,
        }

        private readonly ushort[] crcTable = new ushort[256];

        /// <summary>
        /// Fills the lookup table of the chosen variant; CRC16 is the only one.
        /// </summary>
        public void Init(CRCCode code)
        {
            for (int i = 0; i < 256; i++)
            {
                ushort value = (ushort)i;
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 1) != 0 ? (ushort)((value >> 1) ^ 0xA001) : (ushort)(value >> 1);
                crcTable[i] = value;
            }
        }

        /// <summary>
        /// Table-driven CRC of the whole array; Init must have been called.
        /// </summary>
        public ulong crctablefast(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
                crc = (ushort)((crc >> 8) ^ crcTable[(crc ^ b) & 0xFF]);
            return crc;
        }
    }
}
