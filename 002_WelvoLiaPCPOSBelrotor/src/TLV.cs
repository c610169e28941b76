namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Represents the format of voucher information
    /// </summary>
    internal class TLV
    {
        /// <summary>
        /// Length counts UTF-16 chars, not bytes.
        /// </summary>
        public string RawData { get; private set; }
        /// <summary>
        /// Returns the length of the raw data
        /// </summary>
        public int Length { get => RawData == null ? 0 : RawData.Length; }
        /// <summary>
        /// This is the length prefix in LengthFormat followed by the raw text. "12345" gives
        /// "0512345" under D2 and "000512345" under D4, and 120 chars under D2 widen the prefix to
        /// "120".
        /// </summary>
        public string Data { get => RawData == null ? "" : string.Format("{0}{1}", Length.ToString(LengthFormat), RawData); }
        public string LengthFormat { get; private set; } = "D4";
        /// <summary>
        /// Sets the TLV D4 is for 100 lines, D2 is for 10 lines etc.
        /// </summary>
        /// <param name="rawData">Raw data</param>
        /// <param name="lengthFormat">First 4 digits is seen as length</param>
        public TLV(string rawData, string lengthFormat = "D4")
        {
            RawData = rawData;
            LengthFormat = lengthFormat;
        }
        /// <summary>
        /// Returns the SaleId info as string
        /// </summary>
        public override string ToString()
        {
            return RawData == null ? "" : string.Format("{0}{1}", Length.ToString(LengthFormat), RawData);
        }

        /// <summary>
        /// Converts the stream data to the Bcd string
        /// </summary>
        /// <returns></returns>
        public string ToBcdString()
        {
            // Like Data and ToString, this returns "" for a null RawData.
            if (RawData == null)
                return "";
            var len = RawData.Length;
            return string.Format("{0}{1}",
                len.ToString(LengthFormat),
                RawData);
        }
    }

}
