using System;
using System.Collections.Generic;

namespace WelvoLia.PCPOS.Belrotor
{
    public enum PcPosOperationMode
    {
        Sync,
        Async,
    }

    public enum PcPosConnectionType
    {
        Serial,
    }

    /// <summary>
    /// Bitel terminals take a frame one byte at a time, TTD ms apart; others take it in one write.
    /// </summary>
    public enum DeviceType
    {
        Bitel,
        Other,
    }

    public enum PcPosStatusCodes
    {
        NotConnected = 0,
        Successful = 1,
        UnsuccessfulTransaction = 5,
    }

    /// <summary>
    /// Sent to the terminal as six digits.
    /// </summary>
    public enum ProcessingCode
    {
        Normal = 0,
        Bill = 1,
        Government = 2,
        Inquired = 3,
        FixedDuty = 4,
        MultiSaleIdGovernment = 5,
    }

    public enum ReportTransactionType
    {
        All = 0,
    }

    /// <summary>
    /// The filters of a search.
    /// </summary>
    public enum SearchParam
    {
        OrderId = 1,
    }

    /// <summary>
    /// Sent as the first digit of the multi-account data.
    /// </summary>
    public enum MultiAccountMode
    {
        PercentOld = 1,
        AmountOld = 2,
        PercentNew = 3,
        AmountNew = 4,
    }

    public enum RowType
    {
        Private = 0,
        Public = 1,
    }

    /// <summary>
    /// Sent as the first digit of the BCD form of the vouchers.
    /// </summary>
    public enum FormatType
    {
        Ascii = 1,
        BcdAscii = 2,
    }

    /// <summary>
    /// A terminal as it announces itself on the network; the announcement's colon-separated
    /// fields come in the order of these properties.
    /// </summary>
    public class PosDevice
    {
        public string Header { get; set; }
        public string IpAddress { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string Port { get; set; }
        public string TerminalId { get; set; }
        public string BrandModel { get; set; }
    }

    public class DiscoveryResult : EventArgs
    {
        public DiscoveryResult(List<PosDevice> devices)
        {
            Devices = devices;
        }

        public List<PosDevice> Devices { get; }
    }

    /// <summary>
    /// The outcome of a transaction.
    /// </summary>
    public class PosResult
    {
        public string ResponseCode { get; set; }
        public string Amount { get; set; }
        public string CardNo { get; set; }
        public string ProcessingCode { get; set; }
        public string TransactionNo { get; set; }
        public string TransactionDate { get; set; }
        public string TransactionTime { get; set; }
        public string Rrn { get; set; }
        public string ApprovalCode { get; set; }
        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
        public string OptionalField { get; set; }
        public string SaleId { get; set; }
        public string OrderId { get; set; }
        public int PcPosStatusCode { get; set; }
    }

    /// <summary>
    /// One transaction of a report or a search.
    /// </summary>
    public class PosReport
    {
        public string TransactionType { get; set; }
        public string Amount { get; set; }
        public string TransactionNo { get; set; }
        public string TransactionDate { get; set; }
        public string TransactionTime { get; set; }
        public string CardNo { get; set; }
        public string Rrn { get; set; }
        public string ResponseCode { get; set; }
        public string OrderId { get; set; }
        public string Pan { get; set; }
        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
    }

    public class PosReportResult
    {
        public PosReportResult(List<PosReport> reports)
        {
            Reports = reports;
        }

        public List<PosReport> Reports { get; }
        public string OrderId { get; set; }
        public int PcPosStatusCode { get; set; }
    }

    public class PosDateTime
    {
        public string Date { get; set; }
        public string Time { get; set; }
    }

    /// <summary>
    /// An account of a multi-account sale.
    /// </summary>
    public interface IMultiAccountProvider
    {
    }

    /// <summary>
    /// An account given by its row number at the acquirer, with its share (percent or amount).
    /// </summary>
    public class MultiAccountPosDivider : IMultiAccountProvider
    {
        public int Index { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An account given by its IBAN, with its share (percent or amount).
    /// </summary>
    public class MultiAccountPosDividerEx : IMultiAccountProvider
    {
        public string Iban { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Asks the web service for the row numbers of IBANs; the names are the JSON names.
    /// </summary>
    public class IbanRowNumberRequest
    {
        public string inp_Acq { get; set; }
        public string inp_TerminalId { get; set; }
        public string[] ibans { get; set; }
    }

    /// <summary>
    /// An account row in <see cref="BelrotorWebResponse.Output"/>.
    /// </summary>
    public class Account
    {
        public int RowNo { get; set; }
    }
}
