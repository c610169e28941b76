/*
 * Round-trips messages through HypercomPackager: fields set on a PcPosMsg are packed into MTI,
 * bitmap and encoded fields, compared byte by byte, then unpacked back. A second test covers the
 * secondary bitmap for fields above 64 and the refusal of field 128 in both directions.
 */
using System;
using System.IO;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using Xunit;

namespace Tests.WelvoLia.PCPOS.MideFen
{
    public class PackagerTests
    {
        [Fact]
        public void PacksMtiBitmapNumericLlAndLllFieldsAndUnpacksThemBack()
        {
            var packager = new HypercomPackager();
            var msg = new PcPosMsg("0200");
            msg.set(2, "60379912345");   // IFB_LLNUM, odd digit count, pad nibble in front
            msg.set(4, "1500");          // IFB_NUMERIC (12), zero-filled
            msg.set(57, "سلام, 123456"); // IFB_LLLCHAR, code page 1256

            byte[] packed = packager.pack(msg);

            // Bitmap byte 0x50 sets bits 2 and 4, and 0x80 in the eighth byte sets bit 7 × 8 + 1 =
            // 57. Field 2 gets length 0x11 and then its digits after a leading 0 nibble. Field 4
            // is 12 BCD digits in six bytes. Field 57 gets a two-byte length of 0x0012, then one
            // byte for each of its 12 characters.
            byte[] expected =
            {
                0x02, 0x00,                                     // MTI
                0x50, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x80, // bits 2, 4 and 57
                0x11, 0x06, 0x03, 0x79, 0x91, 0x23, 0x45,       // field 2: 11 digits
                0x00, 0x00, 0x00, 0x00, 0x15, 0x00,             // field 4
                0x00, 0x12, 0xD3, 0xE1, 0xC7, 0xE3, 0x2C, 0x20, // field 57: 12 characters
                0x31, 0x32, 0x33, 0x34, 0x35, 0x36,
            };
            Assert.Equal(expected, packed);

            var back = new PcPosMsg();
            // unpack returns how many bytes it consumed, here the whole packed message.
            Assert.Equal(packed.Length, packager.unpack(back, packed));
            Assert.Equal("0200", back.getMTI());
            Assert.Equal("60379912345", back.getString(2));
            // Field 4 comes back in its zero-filled 12-digit form, not as the "1500" that was set.
            Assert.Equal("000000001500", back.getString(4));
            Assert.Equal("سلام, 123456", back.getString(57));
        }

        [Fact]
        public void FieldsPast64UseASecondBitmapAndFieldsPastTheTableAreRefused()
        {
            var packager = new HypercomPackager();
            var msg = new PcPosMsg("0210");
            msg.set(70, "301");

            byte[] packed = packager.pack(msg);

            // The leading 0x80 sets bit 1, which marks a second bitmap. In that bitmap, 0x04 in
            // its first byte is bit 64 + 6 = 70. Then "301" is packed with a leading 0 nibble as
            // 0301.
            Assert.Equal("0210" + "80000000000000000400000000000000" + "0301", Convert.ToHexString(packed));
            var back = new PcPosMsg();
            packager.unpack(back, packed);
            Assert.Equal("301", back.getString(70));

            // Field 128 is refused on pack with ArgumentException, and a message whose last bitmap
            // bit (0x01) announces it is refused on unpack with InvalidDataException.
            msg.set(128, "00");
            Assert.Throws<ArgumentException>(() => packager.pack(msg));
            byte[] withField128 = Convert.FromHexString("0210" + "80000000000000000000000000000001" + "00");
            Assert.Throws<InvalidDataException>(() => packager.unpack(new PcPosMsg(), withField128));
        }
    }
}
