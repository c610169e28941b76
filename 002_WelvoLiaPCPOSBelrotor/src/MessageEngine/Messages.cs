/*
 * Builds and reads the ASCII frames exchanged with the terminal. A message collects named string
 * fields through setters that drop empty values. Build writes those fields as UTF-8 JSON, encodes
 * the JSON in hexadecimal, puts the packet type and version digits in front and ends the frame
 * with LF. TryParse reverses this for an incoming frame: it checks the type digit and decodes the
 * hex body, but does not read the version digit or the JSON. The two message subclasses differ
 * only in which fields they set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace WelvoLia.PCPOS.Belrotor.MessageEngine
{
    public enum PacketType
    {
        Inm = 1,
        Ack = 2,
        Nack = 3,
        Request = 4,
        Response = 5,
        Eot = 6,
    }

    public enum FrameVersion
    {
        Belrotor = 1,
        BelrotorV2 = 2,
    }

    /// <summary>
    /// A frame is ASCII: the packet type digit, the version digit, the body in hexadecimal, then
    /// LF. A request's body is the UTF-8 JSON of its fields; a frame without fields has no body.
    /// </summary>
    internal abstract class PcPosBaseMessage
    {
        public PacketType PacketType { get; private set; }
        public FrameVersion Version { get; private set; }
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        internal void SetPacketType(PacketType packetType)
        {
            PacketType = packetType;
        }

        internal void SetVersion(FrameVersion version)
        {
            Version = version;
        }

        internal void SetSerialNo(string serialNo)
        {
            SetField("SerialNo", serialNo);
        }

        /// <summary>
        /// Empty values are left out.
        /// </summary>
        protected void SetField(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                Fields[name] = value;
        }

        internal byte[] Build()
        {
            // Convert.ToHexString gives two upper-case characters per byte. A Request of version 2
            // with no fields builds just "42\n".
            string body = Fields.Count == 0 ? "" : Convert.ToHexString(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Fields)));
            return Encoding.ASCII.GetBytes(string.Format("{0}{1}{2}\n", (int)PacketType, (int)Version, body));
        }

        /// <summary>
        /// Reads a frame without its LF; false when it is not one.
        /// </summary>
        internal static bool TryParse(byte[] frame, out PacketType packetType, out byte[] body)
        {
            packetType = 0;
            body = null;
            // Two digits plus an even number of hex characters means any valid frame has an even
            // length of at least two.
            if (frame == null || frame.Length < 2 || frame.Length % 2 != 0)
                return false;
            // A non-digit first byte gives a value outside the enum, so IsDefined rejects it. The
            // digits '0', '7', '8' and '9' are rejected too.
            packetType = (PacketType)(frame[0] - '0');
            if (!Enum.IsDefined(packetType))
                return false;
            try
            {
                // A two-byte frame decodes to an empty body. A non-hex character throws
                // FormatException, which is caught and returned as false.
                body = Convert.FromHexString(Encoding.ASCII.GetString(frame, 2, frame.Length - 2));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    internal class TransactionMessage : PcPosBaseMessage
    {
        internal void SetMessageType(string messageType) => SetField("MessageType", messageType);
        internal void SetProcessingCode(string processingCode) => SetField("ProcessingCode", processingCode);
        internal void SetDllVersion(string dllVersion) => SetField("DllVersion", dllVersion);
        /// <summary>
        /// The fraction is dropped, not rounded: 1500.75 is sent as "1500".
        /// </summary>
        internal void SetAmount(decimal amount) => SetField("Amount", decimal.Truncate(amount).ToString());
        internal void SetSaleId(string saleId) => SetField("SaleId", saleId);
        /// <summary>
        /// A null provider gives a null value, so SetField leaves MultiSaleId out.
        /// </summary>
        internal void SetSaleId(SaleIdProvider saleIds) => SetField("MultiSaleId", saleIds?.ToString());
        /// <summary>
        /// providerId 12, serviceCode 345 and count 2 give "0120345002". A value wider than its pad
        /// keeps all its digits and lengthens the field.
        /// </summary>
        internal void SetFixedDuty(int providerId, int serviceCode, int count) => SetField("FixedDuty", string.Format("{0:000}{1:0000}{2:000}", providerId, serviceCode, count));
        internal void SetOrderId(string orderId) => SetField("OrderId", orderId);
        internal void SetMultiAccount(string multiAccount) => SetField("MultiAccount", multiAccount);
        internal void SetCardInfo(string cardInfo) => SetField("CardInfo", cardInfo);
        internal void SetBillInfo(string billInfo) => SetField("BillInfo", billInfo);
        internal void SetAdvertisement(string advertisement) => SetField("Advertisement", advertisement);
    }

    internal class NonTransactionMessage : PcPosBaseMessage
    {
        internal void SetFunctionCode(string functionCode) => SetField("FunctionCode", functionCode);

        internal void SetReportData(ReportParam reportParam)
        {
            SetField("ReportCount", reportParam.Count.ToString());
            // The report type goes out as its number, so All is sent as "0".
            SetField("ReportType", ((int)reportParam.ReportTransactionType).ToString());
        }

        /// <summary>
        /// Each filter goes out as "Search" plus its name, holding the TLV's length-prefixed data.
        /// </summary>
        internal void SetSearchParam(Dictionary<SearchParam, TLV> searchParams)
        {
            // The key's enum name is appended, so OrderId becomes "SearchOrderId". A null TLV or
            // empty Data leaves that filter out.
            foreach (var item in searchParams)
                SetField("Search" + item.Key, item.Value?.Data);
        }
    }
}
