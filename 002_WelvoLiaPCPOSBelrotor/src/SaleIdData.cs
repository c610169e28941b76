using System;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Extra information about vouchers in ESNF transactions
    /// </summary>
    public class SaleIdData
    {
        /// <summary>
        /// Sets the row is public or private. Third parties such as customs can not issue
        /// a public bill, only private bill is allowed for third parties.
        /// </summary>
        public RowType RowType { get; set; }
        /// <summary>
        /// Row number from the database
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// <para>
        /// In the case of private bills, the length of the bill number is limited,
        /// but in the public bill the number entered by the user is unexceptional.
        /// Therefore,entered bill number must be less than 254 and entered number
        /// in Unicode format must be numbers between 0-9.
        /// Bill number can not exceed 508 bytes.
        /// </para>
        /// <para>
        /// Example: If a bill number containing 254 characters All are in English, this number equals 508 bytes in Unicode format.But if the number
        /// includes Persian characters, its equivalent in Unicode format
        /// become more than 508 bytes.
        /// </para>
        /// </summary>
        public string SaleId { get => SaleIdTlv.RawData; set => SaleIdTlv = new TLV(value, "D2"); }

        /// <summary>
        /// Bill amount 
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// The information will be sent to the PC-POS in TLV format
        /// </summary>
        internal TLV SaleIdTlv { get; set; }
        /// <summary>
        /// Voucher info. It will be sent to the PC-POS.If the voucher is public
        /// the amount of vouchers will be retrieved from Belrotor. Customs does not have access to receipt of public vouchers.
        /// Therefore, set the amount to zero.
        /// </summary>
        /// <param name="index">Row number from the database</param>
        /// <param name="saleId">Voucher number</param>
        /// <param name="amount">Voucher amount</param>
        /// <param name="rowType">Public - Private</param>
        public SaleIdData(int index, string saleId, decimal amount, RowType rowType = RowType.Private)
        {
            RowType = rowType;
            // Index is written with D4, so 7 becomes "0007" and -7 becomes "-0007". Values above
            // 9999 widen the field instead of failing.
            Index = index;
            // SaleId is held in the TLV, so assigning it later changes what ToString and
            // ToBcdString emit. A null saleId gives an empty Data and ToBcdString part.
            SaleId = saleId;
            // The long cast drops the fraction when serializing, so 1500.75 becomes
            // "000000001500". Sale id "12345" serializes as "0512345", and ids longer than 99
            // chars widen the prefix to three digits.
            Amount = amount;
        }

        /// <summary>
        /// Returns the voucher info as string
        /// </summary>
        /// <returns>Returns the voucher info as string</returns>
        public override string ToString()
        {
            // Required fields
            return string.Format("{0}{1}{2}{3}",
                ((int)RowType).ToString("D2"),
                Index.ToString("D4"),// mandatory length is 4
                SaleIdTlv.Data,
                ((long)Amount).ToString("D12"));
        }

        /// <summary>
        /// <inheritdoc cref="TLV.ToBcdString"/>
        /// </summary>
        /// <returns>Returns the voucher info in BCD format as string</returns>
        public string ToBcdString()
        {
            // Required fields
            return string.Format("{0}{1}{2}{3}",
                ((int)RowType).ToString("D2"),
                Index.ToString("D4"),// mandatory length is 4
                SaleIdTlv.ToBcdString(),
                ((long)Amount).ToString("D12"));
        }
    }
}
