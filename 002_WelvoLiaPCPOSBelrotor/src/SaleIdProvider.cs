using System.Collections.Generic;
using System.Text;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Vouchers info
    /// </summary>
    public class SaleIdProvider
    {
        /// <summary>
        /// List of vouchers
        /// </summary>
        public List<SaleIdData> SaleIds { get; set; } = new List<SaleIdData>();
        /// <summary>
        /// Fromat type serializing data. Defaults is <see cref="FormatType.Ascii"/>
        /// Attention: Serializer.Deserialize() do not decodes raw data if you set <code>FormatType</code> to
        /// <code>FormatType.BcdAscii</code>.
        /// Also this is not obligation for POS devices. POS devices find automatically the <c>FormatType</c> type
        /// </summary>
        internal FormatType FormatType { get; set; }
        /// <summary>
        /// Count provider at the run time.
        /// </summary>
        internal int Count
        {
            get
            {
                // A null list counts as zero.
                if (SaleIds == null)
                {
                    return 0;
                }
                else
                {
                    return SaleIds.Count;
                }
            }
        }
        /// <summary>
        /// Sets the default behaviour
        /// </summary>
        public SaleIdProvider()
        {
            // Only this constructor sets Ascii. The list overload leaves FormatType at the enum's
            // default value.
            FormatType = FormatType.Ascii;
        }
        /// <summary>
        /// Gets list of vouchers
        /// </summary>
        /// <param name="saleIds"><see cref="SaleIds"/></param>
        public SaleIdProvider(List<SaleIdData> saleIds)
        {
            // The list is kept by reference, so later changes to it appear in the next
            // serialization.
            SaleIds = saleIds;
        }
        /// <summary>
        /// Return the as string
        /// </summary>
        /// <returns>Return the provider as string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            SaleIds.ForEach(s =>
            {
                sb.Append(s.ToString());
            });

            // The output is a two-digit count followed by the records back to back. For example,
            // two vouchers give "02" + record1 + record2, and 100 or more widens the count to
            // three digits.
            return string.Format("{0}{1}",
                Count.ToString("D2"),
                sb.ToString()
                );
        }
        /// <summary>
        /// Return the provider as BCD string format
        /// </summary>
        /// <returns></returns>
        public string ToBcdString()
        {
            var sb = new StringBuilder();
            SaleIds.ForEach(s =>
            {
                sb.Append(s.ToBcdString());
            });
            // The layout matches ToString, but it is prefixed by the FormatType number and each
            // record uses the TLV BCD form.
            return string.Format("{0}{1}{2}",
                ((int)FormatType).ToString(),
                Count.ToString("D2"),
                sb.ToString()
                );
        }
        /// <summary>
        /// Return the provider as BCD byte array
        /// </summary>
        /// <returns></returns>
        public byte[] ToBcd()
        {
            // The input is the full ToBcdString output, so the format prefix and count are
            // converted along with the records.
            return Utility.ConvertToBinaryCodedDecimal(false, ToBcdString());
        }
    }
}
