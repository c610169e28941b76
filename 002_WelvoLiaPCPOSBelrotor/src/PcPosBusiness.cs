using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The entry of the SDK: each call opens the serial link to the terminal, runs one exchange
    /// and closes the link.
    /// </summary>
    public class PcPosBusiness
    {
        private static readonly string DllVersion = typeof(PcPosBusiness).Assembly.GetName().Version.ToString();

        private readonly DeviceType _deviceType;
        private readonly string _portName;
        private readonly int? _timeout;
        private volatile Action _cancelRunning;

        public PcPosBusiness(DeviceType deviceType, string portName, int? timeout = 5000)
        {
            _deviceType = deviceType;
            _portName = portName;
            _timeout = timeout;
        }

        /// <summary>
        /// The web service that gives the row numbers of IBANs.
        /// </summary>
        public static string URL { get; set; }

        /// <summary>
        /// A sale; the advertisement pairs are printed on the receipt.
        /// </summary>
        public PosResult Sale(decimal amount, string orderId, string cardInfo = null, List<KeyValuePair<string, string>> advertisement = null)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetCardInfo(cardInfo).SetAdvertisement(advertisement));
        }

        public PosResult SaleBySaleId(decimal amount, string orderId, string saleId, ProcessingCode processingCode)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetSaleId(saleId, processingCode));
        }

        /// <summary>
        /// A government payment of several vouchers.
        /// </summary>
        public PosResult SaleBySaleId(decimal amount, string orderId, SaleIdProvider saleIds)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetSaleId(saleIds));
        }

        public PosResult FixedDutySale(decimal amount, string orderId, int providerId, int serviceCode, int count)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetFixedDuty(providerId, serviceCode, count));
        }

        /// <summary>
        /// A sale shared between accounts given by row number (<see cref="MultiAccountPosDivider"/>)
        /// or by IBAN (<see cref="MultiAccountPosDividerEx"/>). It goes out with the Inquired code,
        /// with the inquired sale id if there is one.
        /// </summary>
        public PosResult MultiAccountSale<T>(decimal amount, string orderId, List<T> accounts, MultiAccountMode mode, string saleId = null) where T : IMultiAccountProvider
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetSaleId(saleId, ProcessingCode.Inquired).SetMultiAccount(accounts, mode));
        }

        /// <summary>
        /// As the other overload, but the terminal gets the row numbers that the web service at
        /// <see cref="URL"/> gives for the IBANs of the terminal and merchant.
        /// </summary>
        public PosResult MultiAccountSale(decimal amount, string orderId, string terminalId, string merchantId, List<MultiAccountPosDividerEx> accounts, MultiAccountMode mode, string saleId = null)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetSaleId(saleId, ProcessingCode.Inquired).SetMultiAccount(terminalId, merchantId, accounts, mode));
        }

        public PosResult BillPayment(decimal amount, string orderId, string billId, string payId)
        {
            return Run(t => t.SetAmount(amount).SetOrderId(orderId).SetBillInfo(billId, payId));
        }

        /// <summary>
        /// The last count transactions of the terminal's log; the order id comes back on the result.
        /// </summary>
        public PosReportResult Report(int count, ReportTransactionType transactionType, string orderId = null)
        {
            return Start(new ReportV2(NewModem()).SetReportParam(count, transactionType).SetOrderId(orderId));
        }

        /// <summary>
        /// The transactions of the terminal's log that match every filter.
        /// </summary>
        public PosReportResult Search(Dictionary<SearchParam, string> filters)
        {
            var searchData = filters.ToDictionary(filter => filter.Key, filter => new TLV(filter.Value, "D2"));
            return Start(new Search(NewModem()).SetSearchData(searchData));
        }

        /// <summary>
        /// Cancels the exchange running now, from another thread: its call returns at once,
        /// unsuccessful.
        /// </summary>
        public void Cancel()
        {
            _cancelRunning?.Invoke();
        }

        private PosResult Run(Func<Transaction, Transaction> setUp)
        {
            return Start(setUp(new Transaction(NewModem(), DllVersion)));
        }

        private T Start<T>(PcPosActivity<T> activity)
        {
            _cancelRunning = activity.Cancel;
            return activity.Start(NewSerialNo());
        }

        private SerialModem NewModem()
        {
            return new SerialModem(_deviceType, _portName, _timeout);
        }

        private static string NewSerialNo()
        {
            return DateTime.Now.ToString("yyMMddHHmmssfff");
        }
    }
}
