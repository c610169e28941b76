using System;
using System.Collections.Generic;
using WelvoLia.PCPOS.Belrotor;
using Xunit;

namespace Tests.WelvoLia.PCPOS.Belrotor
{
    public class VoucherTests
    {
        [Fact]
        public void VouchersGiveTheirTextAndBcdForms()
        {
            var vouchers = new SaleIdProvider();
            vouchers.SaleIds.Add(new SaleIdData(7, "12345", 1500.75m));
            vouchers.SaleIds.Add(new SaleIdData(12, "987", 0, RowType.Public));

            // row type, index, length-prefixed sale id, amount without its fraction
            const string first = "00" + "0007" + "05" + "12345" + "000000001500";
            const string second = "01" + "0012" + "03" + "987" + "000000000000";
            Assert.Equal(first, vouchers.SaleIds[0].ToString());
            Assert.Equal("02" + first + second, vouchers.ToString());
            Assert.Equal("1" + "02" + first + second, vouchers.ToBcdString());
            // two digits a byte, high nibble first; the odd last digit gets a 0 nibble after it
            Assert.Equal("102" + first + second + "0", Convert.ToHexString(vouchers.ToBcd()));
            Assert.Equal(new byte[] { 0x10, 0x20, 0x00, 0x00, 0x70, 0x51 }, vouchers.ToBcd()[..6]);
        }
    }
}
