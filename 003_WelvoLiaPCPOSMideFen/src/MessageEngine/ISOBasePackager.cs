using System;
using System.IO;
using WelvoLia.PCPOS.MideFen.RenvolioLogger;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Packs a message as its MTI (field 0), the bitmap (field 1) and then every field present in
    /// ascending order, each through the field packager of its number.
    /// </summary>
    public class ISOBasePackager : ISOPackager
    {
        private ISOFieldPackager[] fieldPackagers;
        private Logger logger;
        private string realm;

        protected void setFieldPackager(ISOFieldPackager[] fld)
        {
            fieldPackagers = fld;
        }

        public ISOFieldPackager[] getFieldPackager()
        {
            return fieldPackagers;
        }

        public PcPosMsg createISOMsg()
        {
            return new PcPosMsg();
        }

        public string getFieldDescription(ISOComponent m, int fldNumber)
        {
            return fieldPackagers[fldNumber].getDescription();
        }

        /// <summary>
        /// The bitmap takes 16 bytes, first bit set, when a field above 64 is present, else 8.
        /// </summary>
        public byte[] pack(ISOComponent m)
        {
            int max = 0;
            foreach (int n in m.getFieldNumbers())
            {
                if (n >= fieldPackagers.Length)
                    throw new ArgumentException("field " + n + " is not in the packager's table");
                max = Math.Max(max, n);
            }
            byte[] bitmap = new byte[max > 64 ? 16 : 8];
            if (max > 64)
                bitmap[0] |= 0x80;
            foreach (int n in m.getFieldNumbers())
            {
                if (n > 1)
                    bitmap[(n - 1) / 8] |= (byte)(0x80 >> ((n - 1) % 8));
            }
            MemoryStream output = new MemoryStream();
            output.Write(fieldPackagers[0].pack(m.getString(0)));
            output.Write(fieldPackagers[1].pack(ISOFieldPackager.bytesToHex(bitmap, 0, bitmap.Length)));
            foreach (int n in m.getFieldNumbers())
            {
                if (n > 1)
                    output.Write(fieldPackagers[n].pack(m.getString(n)));
            }
            return output.ToArray();
        }

        /// <summary>
        /// Returns the number of bytes read. A bit set for a field past the table throws, since
        /// the field's size is unknown.
        /// </summary>
        public int unpack(ISOComponent m, byte[] b)
        {
            int offset = fieldPackagers[0].unpack(b, 0, out string mti);
            m.set(0, mti);
            offset += fieldPackagers[1].unpack(b, offset, out string map);
            byte[] bitmap = ISOFieldPackager.hexToBytes(map);
            for (int n = 2; n <= bitmap.Length * 8; n++)
            {
                if ((bitmap[(n - 1) / 8] & (0x80 >> ((n - 1) % 8))) == 0)
                    continue;
                if (n >= fieldPackagers.Length)
                    throw new InvalidDataException("field " + n + " is not in the packager's table");
                offset += fieldPackagers[n].unpack(b, offset, out string value);
                m.set(n, value);
            }
            return offset;
        }

        public void unpack(ISOComponent m, Stream input)
        {
            MemoryStream buffer = new MemoryStream();
            input.CopyTo(buffer);
            unpack(m, buffer.ToArray());
        }

        public Logger getLogger()
        {
            return logger;
        }

        public string getRealm()
        {
            return realm;
        }

        public void setLogger(Logger logger, string realm)
        {
            this.logger = logger;
            this.realm = realm;
        }
    }
}
